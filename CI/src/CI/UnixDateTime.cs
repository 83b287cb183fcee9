using System;

namespace CI
{
	/// <summary>
	/// Times are stored as whole seconds since 1970-01-01 UTC.
	/// </summary>
	public static class UnixDateTime
	{
		private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static int DateTimeToSeconds(DateTime time)
		{
			return (int)(time.ToUniversalTime() - epoch).TotalSeconds;
		}

		public static DateTime SecondsToDateTime(int seconds)
		{
			return epoch.AddSeconds(seconds);
		}
	}
}
