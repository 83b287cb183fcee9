namespace CI
{
	/// <summary>
	/// Typed forms of System.Enum's conversions.
	/// </summary>
	public static class Enum<T> where T : struct
	{
		public static T Parse(string value)
		{
			return (T)System.Enum.Parse(typeof(T), value);
		}

		/// <summary>
		/// A stored number that names no member of T gives the default.
		/// </summary>
		public static T FromValue(int value, T defaultValue)
		{
			return System.Enum.IsDefined(typeof(T), value) ? (T)System.Enum.ToObject(typeof(T), value) : defaultValue;
		}
	}
}
