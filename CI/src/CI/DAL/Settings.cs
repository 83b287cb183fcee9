/*
 * Keeps the global settings as an append-only history in SettingsHistories, with all database work
 * run through Shared.Database.Call on the given connection or on a new one. GetLast reads the row
 * with the highest HistoryId back into a Settings object, and Save inserts a new row stamped with
 * the current UTC time.
 */
using System;
using System.Data;
using System.Linq;

namespace CI.DAL
{
	/// <summary>
	/// The global settings. Every Save adds a row; the newest row is in force, and with none the
	/// defaults are.
	/// </summary>
	public class Settings
	{
		public bool AbortOnSubProjectError { get; set; }

		public bool FailOnSubProjectError { get; set; }

		public bool IntegrationEnabled { get; set; }

		/// <summary>
		/// In seconds; 0 keeps artifacts for ever.
		/// </summary>
		public int DeleteArtifactsOlderThan { get; set; }

		public string Email { get; set; }

		public static Settings Default
		{
			get
			{
				// A new object is built on each call, so a caller that changes it does not change
				// later defaults.
				return new Settings { AbortOnSubProjectError = true, FailOnSubProjectError = true, IntegrationEnabled = true, DeleteArtifactsOlderThan = 0, Email = string.Empty };
			}
		}

		public static Settings GetLast(IDbConnection conn = null)
		{
			// Ordering, projection and FirstOrDefault form one query that reads at most the top
			// row. An empty table gives null, which ?? replaces with Default.
			return Shared.Database.Call(db => db.SettingsHistories
				.OrderByDescending(s => s.HistoryId)
				.Select(s => new Settings {
					AbortOnSubProjectError = s.AbortOnSubProjectError,
					FailOnSubProjectError = s.FailOnSubProjectError,
					IntegrationEnabled = s.IntegrationEnabled,
					DeleteArtifactsOlderThan = s.DeleteArtifactsOlderThan,
					Email = s.Email })
				.FirstOrDefault(), conn) ?? Default;
		}

		public static void Save(Settings settings, IDbConnection conn = null)
		{
			Shared.Database.Call(db => {
				// Time holds UTC seconds, but GetLast orders by HistoryId, not by Time.
				db.SettingsHistories.InsertOnSubmit(new Entities.SettingsHistory {
					AbortOnSubProjectError = settings.AbortOnSubProjectError,
					FailOnSubProjectError = settings.FailOnSubProjectError,
					IntegrationEnabled = settings.IntegrationEnabled,
					DeleteArtifactsOlderThan = settings.DeleteArtifactsOlderThan,
					Email = settings.Email,
					Time = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow) });
				// Without this submit the insert would never reach the database before Call
				// disposes the context.
				db.SubmitChanges();
			}, conn);
		}
	}
}
