// Stand-in for the application theme object that the theming infrastructure hands to
// IC1ThemeControl.ThemeChanged: a set of text values keyed by backslash-separated paths
// (e.g. "MisaVia\C1Calendar\VisualStyle"), plus the theme format version.
using System;
using System.Collections.Generic;

namespace C1.Win.C1Themes
{
	public class C1Theme
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

		/// <summary>
		/// Format version of the theme; new themes use the newest format (1.1.3).
		/// </summary>
		public Version Version { get; set; } = new Version(1, 1, 3);

		/// <summary>
		/// The value at the path, or null when the theme has none; setting null removes it.
		/// </summary>
		public string this[string path]
		{
			get
			{
				string value;
				return _values.TryGetValue(path, out value) ? value : null;
			}
			set
			{
				if (value == null)
				{
					_values.Remove(path);
				}
				else
				{
					_values[path] = value;
				}
			}
		}

		public bool TryGetValue(string path, out string value)
		{
			return _values.TryGetValue(path, out value);
		}
	}
}
