namespace Core
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public static class Str
	{
		public const string EMPTY = "";

		/// <summary>
		/// Whether s is null or "".
		/// </summary>
		public static bool IsEmpty(string s)
		{
			return string.IsNullOrEmpty(s);
		}

		/// <summary>
		/// Ordinal equality; two nulls are equal.
		/// </summary>
		public static bool Equals(string a, string b)
		{
			return string.Equals(a, b);
		}
	}
}
