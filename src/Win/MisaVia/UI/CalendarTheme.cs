/*
 * Builds one calendar theme per visual style on first request and caches it in a static registry,
 * so later requests for that style get the same instance. Create fills the styles from a row of
 * seven colours per style, used by role, and falls back to system colours for a style without a
 * row. Custom is never cached: it yields an editable clone of the System theme.
 */
using System.Collections.Generic;
using System.Drawing;
using C1.Framework;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// The styles of the C1Calendar; GetTheme shares one predefined theme per visual style.
	/// </summary>
	public class CalendarTheme : BaseTheme
	{
		/// <summary>
		/// The constructor adds one style per name here, so every new theme, clones included,
		/// starts with all nine.
		/// </summary>
		private static readonly string[] _styleNames = { "Header", "DayHeader", "Day", "DaySelected", "DaySelectedBold", "DayWeekend", "DayToday", "DayBold", "DayTrail" };
		private static readonly ThemeRegistry _registry = new ThemeRegistry();
		// Per style: header back, header text, borders, selected days, non-working days, today, hot button.
		private static readonly Dictionary<VisualStyle, int[]> _colors = new Dictionary<VisualStyle, int[]>
		{
			{ VisualStyle.Office2007Blue, new[] { 0xBFDBFF, 0x15428B, 0x8DB2E3, 0xA9C8EE, 0xE6EEF9, 0xBB5503, 0xFFE7A2 } },
			{ VisualStyle.Office2007Silver, new[] { 0xDDE1E7, 0x3B3B3B, 0xA5ACB5, 0xC9CFD8, 0xF0F1F3, 0xBB5503, 0xFFE7A2 } },
			{ VisualStyle.Office2007Black, new[] { 0x535353, 0xFFFFFF, 0x6F6F6F, 0xC3C3C3, 0xEBEBEB, 0xBB5503, 0xFFE7A2 } },
			{ VisualStyle.Office2010Blue, new[] { 0xCFDDEE, 0x1E395B, 0x8BA0BC, 0xB8D1F0, 0xE9EFF7, 0xEE9311, 0xFCE49A } },
			{ VisualStyle.Office2010Silver, new[] { 0xE8EBEF, 0x3B3B3B, 0xA5ACB5, 0xD3D8DF, 0xF3F4F6, 0xEE9311, 0xFCE49A } },
			{ VisualStyle.Office2010Black, new[] { 0x4B4B4B, 0xFFFFFF, 0x3A3A3A, 0xC8C8C8, 0xE5E5E5, 0xEE9311, 0xFCE49A } },
		};

		public CalendarTheme()
		{
			foreach (string name in _styleNames)
				Add(new Style(name));
		}

		/// <summary>
		/// Gets the predefined System theme.
		/// </summary>
		public static CalendarTheme System
		{
			get { return GetTheme(VisualStyle.System); }
		}

		/// <summary>
		/// Gets the shared predefined theme of the style; Custom gives a new editable copy of System.
		/// </summary>
		public static CalendarTheme GetTheme(VisualStyle style)
		{
			// Each Custom call returns a fresh clone, so edits never reach the shared System
			// theme.
			if (style == VisualStyle.Custom)
				return System.Clone();
			// The lookup and the add run under one lock, so concurrent first requests for a style
			// build and register a single theme.
			lock (_registry.GetSyncRoot())
			{
				CalendarTheme theme = _registry.GetTheme(DefaultThemeNames[style]) as CalendarTheme;
				if (theme == null)
				{
					theme = Create(style);
					_registry.Add(theme);
				}
				return theme;
			}
		}

		/// <summary>
		/// Returns an editable deep copy whose VisualStyle is Custom.
		/// </summary>
		public CalendarTheme Clone()
		{
			CalendarTheme theme = new CalendarTheme();
			// Each style is replaced by a clone of the source style under the same name, so the
			// copy does not hold this theme's Style instances.
			foreach (Style s in this)
				theme.SetStyle(s.Clone(), s.Name);
			CopyLooksTo(theme);
			return theme;
		}

		private static CalendarTheme Create(VisualStyle style)
		{
			CalendarTheme t = new CalendarTheme();
			t.SetVisualStyle(style);
			int[] rgb;
			// The table values carry no alpha byte, so Color.FromArgb(int) alone would give
			// transparent colours; FromArgb(255, ...) makes them opaque. The fallback array keeps
			// the same role order: index 2 is borders, 3 selected days, 6 hot button.
			Color[] colors = _colors.TryGetValue(style, out rgb)
				? global::System.Array.ConvertAll(rgb, v => Color.FromArgb(255, Color.FromArgb(v)))
				: new[] { SystemColors.Control, SystemColors.ControlText, SystemColors.ControlDark, SystemColors.Highlight,
					SystemColors.ControlLight, Color.Red, SystemColors.ControlLight };
			// One bold font is shared by Header, DayBold and DaySelectedBold.
			Font font = SystemFonts.DefaultFont, bold = new Font(font, FontStyle.Bold);
			// Every style first gets the default font and window text, so the lines below only
			// override what differs.
			foreach (Style s in t)
			{
				s.Font = font;
				s.ForeColor = SystemColors.WindowText;
			}
			t.Common.BackColor = SystemColors.Window;
			t.Common.BorderColor = colors[2];
			t.Common.Border = new Thickness(1);
			t.Header.BackColor = colors[0];
			t.Header.ForeColor = t.Button.ForeColor = colors[1];
			t.Header.Font = t.DayBold.Font = t.DaySelectedBold.Font = bold;
			t.Button.Hot = new Style();
			t.Button.Hot.BackColor = colors[6];
			t.Button.Hot.ForeColor = colors[1];
			t.DayHeader.BorderColor = colors[2];
			t.DaySelected.BackColor = t.DaySelectedBold.BackColor = colors[3];
			// Only System selects days with the Highlight colour, so its selected text switches to
			// HighlightText; the other styles keep WindowText on their lighter selection colours.
			if (style == VisualStyle.System)
				t.DaySelected.ForeColor = t.DaySelectedBold.ForeColor = SystemColors.HighlightText;
			t.DayWeekend.BackColor = colors[4];
			t.DayToday.BorderColor = colors[5];
			t.DayTrail.ForeColor = SystemColors.GrayText;
			return t;
		}

		/// <summary>
		/// A style removed from the collection comes back as a new empty style, not null, so
		/// callers can set its properties directly.
		/// </summary>
		private Style GetStyle(string name)
		{
			// Like Button, a missing style is re-created on read.
			if (!Contains(name))
				Add(new Style(name));
			return this[name];
		}

		internal Style Header { get { return GetStyle("Header"); } }
		internal Style DayHeader { get { return GetStyle("DayHeader"); } }
		internal Style Day { get { return GetStyle("Day"); } }
		internal Style DaySelected { get { return GetStyle("DaySelected"); } }
		internal Style DaySelectedBold { get { return GetStyle("DaySelectedBold"); } }
		internal Style DayWeekend { get { return GetStyle("DayWeekend"); } }
		internal Style DayToday { get { return GetStyle("DayToday"); } }
		internal Style DayBold { get { return GetStyle("DayBold"); } }
		internal Style DayTrail { get { return GetStyle("DayTrail"); } }
	}
}
