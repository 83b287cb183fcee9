/*
 * Reads and writes rows of the notes table through Database.Call, copying each entity into a Note
 * with UserName and Text trimmed. GetList returns a project's undeleted notes and Get returns one
 * note by ID. Add stamps the time and inserts a row. Delete hides a note by setting its IsDeleted
 * flag rather than removing the row. SubProjectHistory is a plain record with no data access of
 * its own.
 */
using System;
using CI.Shared;
using System.Data;
using System.Linq;
using CI.DAL.Entities;

namespace CI.DAL
{
	/// <summary>
	/// Data access methods for Note objects.
	/// </summary>
	public class Note
	{
		public int NoteId { get; set; }
		public int ProjectId { get; set; }
		public int UserId { get; set; }
		public String UserName { get; set; }
		/// <summary>
		/// Seconds from UnixDateTime.DateTimeToSeconds, so GetList's descending order puts the
		/// newest note first.
		/// </summary>
		public int Time { get; set; }
		public bool IsDeleted { get; set; }
		public String Text { get; set; }

		/// <summary>
		/// Returns a list of all notes for a specified project.
		/// </summary>
		public static System.Collections.Generic.List<Note> GetList(Project project, IDbConnection conn)
		{
			return Database.Call(
				delegate(CIContext db)
				{
					// Deleted notes are filtered out here but not in Get.
					return (from n in db.Notes
							where n.ProjectId == project.ProjectId
							&& n.IsDeleted == false
							orderby n.Time descending
							select new Note
							{
								NoteId = n.NoteId,
								ProjectId = n.ProjectId,
								UserId = n.UserId,
								UserName = n.UserName.Trim(),
								Time = n.Time,
								IsDeleted = n.IsDeleted,
								Text = n.Text.Trim()
							}).ToList();
				},
				conn);
		}

		/// <summary>
		/// Returns a note by ID.
		/// </summary>
		public static Note Get(int noteId, IDbConnection conn)
		{
			return Database.Call(
				delegate(CIContext db)
				{
					// SingleOrDefault gives null when no row matches, and a note marked deleted is
					// still returned.
					return (from n in db.Notes
							where n.NoteId == noteId
							select new Note
							{
								NoteId = n.NoteId,
								ProjectId = n.ProjectId,
								UserId = n.UserId,
								UserName = n.UserName.Trim(),
								Time = n.Time,
								IsDeleted = n.IsDeleted,
								Text = n.Text.Trim()
							}).SingleOrDefault();
				},
				conn);
		}

		/// <summary>
		/// Adds a note. The NoteId property will be set on success.
		/// </summary>
		public static void Add(Note note, IDbConnection conn)
		{
			Database.Call(
				delegate(CIContext db)
				{
					// The caller's Time is ignored in favour of the current UTC time, and that
					// stored time is not copied back onto the note.
					Entities.Note n = new Entities.Note
					{
						NoteId = note.NoteId,
						ProjectId = note.ProjectId,
						UserId = note.UserId,
						UserName = note.UserName,
						Time = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow),
						IsDeleted = note.IsDeleted,
						Text = note.Text
					};
					db.Notes.InsertOnSubmit(n);
					db.SubmitChanges();
					// The generated key is only available after SubmitChanges, so it is read back
					// here.
					note.NoteId = n.NoteId;
				}, conn);
		}

		/// <summary>
		/// Deletes a note.
		/// </summary>
		public static void Delete(Note note, IDbConnection conn)
		{
			Database.Call(
				delegate(CIContext db)
				{
					// This changes the caller's object before the submit, so it stays marked
					// deleted even if the submit fails.
					note.IsDeleted = true;
					Entities.Note n = new Entities.Note
					{
						NoteId = note.NoteId,
						ProjectId = note.ProjectId,
						UserId = note.UserId,
						UserName = note.UserName,
						Time = note.Time,
						IsDeleted = note.IsDeleted,
						Text = note.Text
					};
					// Attaching as modified writes every column from the caller's note, so every
					// field must hold current values or the stored row is overwritten.
					db.Notes.Attach(n, true);
					db.SubmitChanges();
				}, conn);
		}
	}

	/// <summary>
	/// History record of a sub project.
	/// </summary>
	public class SubProjectHistory
	{
		public int HistoryId { get; set; }
		public int RecordsetId { get; set; }
		public int ProjectId { get; set; }
		public int SubProjectId { get; set; }
		public int Time { get; set; }
	}
}
