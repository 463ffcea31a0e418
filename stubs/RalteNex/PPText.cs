// Stands in for RalteNex.PPText of the RalteNex framework: text helpers for the sprite text
// meshes (word wrapping by character count, plural forms).
using System.Text;

namespace RalteNex
{
	public static class PPText
	{
		public static bool IsNullOrWhiteSpace(string s)
		{
			return string.IsNullOrWhiteSpace(s);
		}

		/// <summary>
		/// Breaks lines between words so that no line is longer than width characters, unless one
		/// word alone is. Line breaks already in the text stay; width 0 or less leaves the text as
		/// it is.
		/// </summary>
		public static string Wrap(string text, int width)
		{
			return DoWrap(text, width, false);
		}

		/// <summary>
		/// Wrap for rich text: tags such as &lt;color=#880000&gt; take no room on the line.
		/// </summary>
		public static string WrapRich(string text, int width)
		{
			return DoWrap(text, width, true);
		}

		/// <summary>
		/// Picks the word form for a count by the Russian rule: one for 1, 21, 31... (not 11), few
		/// for 2-4, 22-24... (not 12-14), many for the rest.
		/// </summary>
		public static string Decline(int count, string one, string few, string many)
		{
			int n = count < 0 ? -count : count;
			int n10 = n % 10;
			int n100 = n % 100;
			if (n10 == 1 && n100 != 11)
			{
				return one;
			}
			if (n10 >= 2 && n10 <= 4 && (n100 < 12 || n100 > 14))
			{
				return few;
			}
			return many;
		}

		private static string DoWrap(string text, int width, bool rich)
		{
			if (string.IsNullOrEmpty(text) || width <= 0)
			{
				return text;
			}
			var result = new StringBuilder(text.Length + 8);
			var lines = text.Replace("\r\n", "\n").Split('\n');
			for (int l = 0; l < lines.Length; ++l)
			{
				if (l > 0)
				{
					result.Append('\n');
				}
				int lineLength = 0;
				bool lineEmpty = true;
				foreach (var word in lines[l].Split(' '))
				{
					if (word.Length == 0)
					{
						continue;
					}
					int wordLength = rich ? VisibleLength(word) : word.Length;
					if (!lineEmpty && lineLength + 1 + wordLength > width)
					{
						result.Append('\n');
						lineLength = 0;
						lineEmpty = true;
					}
					if (!lineEmpty)
					{
						result.Append(' ');
						lineLength++;
					}
					result.Append(word);
					lineLength += wordLength;
					lineEmpty = false;
				}
			}
			return result.ToString();
		}

		private static int VisibleLength(string word)
		{
			int length = 0;
			bool inTag = false;
			for (int i = 0; i < word.Length; ++i)
			{
				char c = word[i];
				if (inTag)
				{
					if (c == '>')
					{
						inTag = false;
					}
				}
				else if (c == '<' && word.IndexOf('>', i + 1) > i)
				{
					inTag = true;
				}
				else
				{
					length++;
				}
			}
			return length;
		}
	}

	/// <summary>
	/// The string extension methods of the RalteNex framework (the class name is not known from
	/// the game's code).
	/// </summary>
	public static class StringExtensions
	{
		public static string IfEmpty(this string s, string fallback)
		{
			return string.IsNullOrEmpty(s) ? fallback : s;
		}

		public static string IfWhiteSpace(this string s, string fallback)
		{
			return string.IsNullOrWhiteSpace(s) ? fallback : s;
		}

		public static bool IsNullOrWhiteSpace(this string s)
		{
			return string.IsNullOrWhiteSpace(s);
		}

		public static string Wrap(this string s, int width)
		{
			return PPText.Wrap(s, width);
		}
	}
}
