/*
 * Packs string tokens into one '|'-separated string through GetResult and unpacks such a string
 * through the string constructor. Write appends tokens, and TryReadNext then Value read them in
 * order from a cursor that starts before the first token.
 */
using System.Collections.Generic;
using System.Text;

namespace C1.Win.C1Themes.Shared.Utils
{
	/// <summary>
	/// List of text tokens joined by '|'; '\' escapes a separator or a backslash inside a token.
	/// </summary>
	internal class ThemeValueStore
	{
		private readonly List<string> _tokens = new List<string>();
		private int _index = -1;

		public ThemeValueStore()
		{
		}

		public ThemeValueStore(string source)
		{
			// A null or empty source gives no tokens, so a store holding one empty token comes
			// back as an empty store.
			if (string.IsNullOrEmpty(source))
			{
				return;
			}
			StringBuilder token = new StringBuilder();
			for (int i = 0; i < source.Length; i++)
			{
				char c = source[i];
				// A backslash takes the next character literally: "a\|b|c" gives "a|b" and "c". A
				// lone backslash at the very end is kept as it is.
				if (c == '\\' && i + 1 < source.Length)
				{
					token.Append(source[++i]);
				}
				else if (c == '|')
				{
					_tokens.Add(token.ToString());
					token.Length = 0;
				}
				else
				{
					token.Append(c);
				}
			}
			_tokens.Add(token.ToString());
		}

		public void Write(string token)
		{
			_tokens.Add(token ?? "");
		}

		public string GetResult()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < _tokens.Count; i++)
			{
				if (i > 0)
				{
					sb.Append('|');
				}
				// Backslashes are escaped before bars, so the backslash added in front of a bar is
				// not doubled.
				sb.Append(_tokens[i].Replace("\\", "\\\\").Replace("|", "\\|"));
			}
			return sb.ToString();
		}

		public bool TryReadNext()
		{
			if (_index + 1 >= _tokens.Count)
			{
				return false;
			}
			_index++;
			return true;
		}

		public string Value
		{
			get
			{
				return _index >= 0 ? _tokens[_index] : null;
			}
		}
	}
}
