using System.Text;

/// <summary>
/// Checks player-chosen names for profanity, ignoring case and the characters between letters.
/// </summary>
public static class BadwordsFilter
{
	private static readonly string[] s_BadWords = {
		"fuck", "shit", "cunt", "bitch", "asshole", "bastard", "whore", "slut", "pussy"
	};

	public static bool ContainsBadWords(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}

		var letters = new StringBuilder(text.Length);
		foreach (char c in text.ToLowerInvariant())
		{
			if (char.IsLetter(c))
			{
				letters.Append(c);
			}
		}
		string plain = letters.ToString();

		foreach (string word in s_BadWords)
		{
			if (plain.Contains(word))
			{
				return true;
			}
		}
		return false;
	}
}
