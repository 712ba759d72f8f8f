/*
 * Builds the named styles the scheduler views paint with, colours them for a visual style, and
 * keeps display options beside them. The constructor adds sixteen named styles and applies the
 * System look. SetLook picks a palette, colours each style through Colorize, sets the group tab
 * and minute line options, and lets the palette update the styles. GetTheme hands out one shared
 * theme per predefined style from a locked static registry, while Clone makes an independent copy.
 * Setting the palette or base font, or changing an option, goes through OnThemeChanged, which
 * reapplies the palette before raising the base notification.
 */
using System.ComponentModel;
using System.Drawing;
using C1.Framework;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// The styles and display options of the scheduler views; its <see cref="Palette"/> holds the styles they paint with.
	/// </summary>
	public class ScheduleTheme : BaseTheme
	{
		/// <summary>
		/// Shared by all instances; GetTheme locks its sync root, so each predefined style's theme
		/// is created once even when threads ask at the same time.
		/// </summary>
		private static readonly ThemeRegistry _registry = new ThemeRegistry();

		/// <summary>
		/// Options are kept apart from the styles so Clone can copy all of them with one
		/// MemberwiseClone; that copy is shallow, so both themes share the same Font instance.
		/// </summary>
		private class Options
		{
			internal string TimeRulerFormat2 = "t", ShortMonthDayFormat = "%d";
			internal Font TimeRulerMinutesFont = SystemFonts.DefaultFont;
			internal bool ShowMinuteLine, ShowTodayBorder = true, ShowWeekTabs = true, ShowTimeMonthView = true, ShowEndTimeMonthView, ShowEndTimeWeekView;
			internal GroupTabStyle GroupTabStyle = GroupTabStyle.FullWidth;
			internal WeekTabStyle WeekTabStyle = WeekTabStyle.Office2007;
			internal Options Copy() { return (Options)MemberwiseClone(); }
		}

		/// <summary>
		/// The defaults here hold until SetLook overwrites GroupTabStyle and ShowMinuteLine.
		/// </summary>
		private Options _options = new Options();
		private Palette _palette;

		/// <summary>
		/// Creates a theme with the System look.
		/// </summary>
		public ScheduleTheme()
		{
			// TimeRuler uses this font's family at size 14, the two current-time styles use it at
			// 6.75, and every other style uses the font itself.
			Font f = SystemFonts.DefaultFont;
			Common.Font = f;
			Add(NewStyle("TimeRuler", new Font(f.FontFamily, 14), "t", new Thickness(0, 1, 1, 0), new Thickness(2)));
			Add(NewStyle("CurrentTime", new Font(f.FontFamily, 6.75f), "t", new Thickness(1), new Thickness(0)));
			Add(NewStyle("CurrentTimeVertical", new Font(f.FontFamily, 6.75f), "t", new Thickness(1), new Thickness(1)));
			Add(NewStyle("TimeLine", f, "D", new Thickness(0, 0, 1, 1), new Thickness(2)));
			Add(NewStyle("TimeLineRuler", f, "t", new Thickness(1, 0, 0, 1), new Thickness(2)));
			Add(NewStyle("Today", f, "dd dddd", new Thickness(1), new Thickness(2)));
			Add(NewStyle("DayViewDayName", f, "dd dddd", new Thickness(0, 0, 1, 1), new Thickness(2)));
			Add(NewStyle("DayViewHeader", f, null, new Thickness(0, 0, 1, 1), new Thickness(1)));
			Add(NewStyle("DayViewHeaderSelected", f, null, new Thickness(0, 0, 1, 1), new Thickness(1)));
			Add(NewStyle("MonthViewGridHeader", f, "dddd", new Thickness(0, 0, 1, 1), new Thickness(2, 1, 2, 1)));
			Add(NewStyle("MonthDayHeader", f, "M", new Thickness(0, 0, 1, 1), new Thickness(2, 1, 2, 1)));
			Add(NewStyle("WeekDayHeader", f, "D", new Thickness(0, 0, 0, 1), new Thickness(2, 1, 2, 1)));
			Add(NewStyle("WeekTab", f, null, new Thickness(0, 0, 1, 0), new Thickness(1)));
			Add(NewStyle("NavigationPane", f, null, new Thickness(1), new Thickness(2)));
			Add(NewStyle("FreeHour", f, null, new Thickness(0, 0, 1, 1), new Thickness(0)));
			Add(NewStyle("WorkHour", f, null, new Thickness(0, 0, 1, 1), new Thickness(0)));
			Today.HorizontalAlignment = DayViewDayName.HorizontalAlignment = MonthViewGridHeader.HorizontalAlignment = Alignment.Center;
			WeekDayHeader.HorizontalAlignment = Alignment.Far;
			// SetLook colours NavigationPane.Hot, so the Hot style has to exist before SetLook
			// runs.
			NavigationPane.Hot = new Style();
			// Runs last because it colours the styles added above; a plain new theme therefore
			// starts with the System look.
			SetLook(VisualStyle.System);
		}

		/// <summary>
		/// Sets only name, font, format, border and padding; the colours come later from SetLook.
		/// </summary>
		private static Style NewStyle(string name, Font font, string format, Thickness border, Thickness padding)
		{
			Style s = new Style(name);
			s.Font = font;
			s.Format = format;
			s.Border = border;
			s.Padding = padding;
			return s;
		}

		#region predefined themes

		/// <summary>
		/// Returns the shared predefined theme of the style; for Custom, a new editable copy of the System theme.
		/// </summary>
		public static ScheduleTheme GetTheme(VisualStyle style)
		{
			// Clones the shared System theme, so the caller can edit the result without changing
			// the instance every other caller gets.
			if (style == VisualStyle.Custom)
				return GetTheme(VisualStyle.System).Clone();
			// The lookup and the add happen under one lock, so two threads asking for the same
			// style get the same instance.
			lock (_registry.GetSyncRoot())
			{
				ScheduleTheme theme = _registry.GetTheme(DefaultThemeNames[style]) as ScheduleTheme;
				if (theme == null)
				{
					// The constructor has already applied the System look; SetLook then recolours
					// the theme for the requested style.
					theme = new ScheduleTheme();
					theme.SetLook(style);
					_registry.Add(theme);
				}
				return theme;
			}
		}

		/// <summary>
		/// Returns an editable deep copy of this theme and its palette, reporting <see cref="VisualStyle.Custom"/>.
		/// </summary>
		public ScheduleTheme Clone()
		{
			ScheduleTheme t = new ScheduleTheme();
			// Clear drops the styles the constructor built, so the copy holds only clones of this
			// theme's styles, in this theme's order.
			t.Clear();
			foreach (Style s in this)
				t.Add(s.Clone());
			// The options are copied so the clone's setters never change this theme.
			t._options = _options.Copy();
			CopyLooksTo(t);
			t._palette = _palette.CreateCopy();
			// The copied palette is applied to the clone's styles, not to this theme's.
			t._palette.UpdateStyles(t);
			return t;
		}

		private void SetLook(VisualStyle style)
		{
			Color today;
			Palette p = CreatePalette(style, out today);
			// Styles given Color.Empty as second colour are filled flat; TimeLine,
			// MonthViewGridHeader and the header styles in the loop below get a vertical gradient
			// between the two header backgrounds.
			Colorize(TimeRuler, p.DayHeaderBackground, Color.Empty, p.DayHeaderBorder);
			Colorize(TimeLine, p.DayHeaderBackground, p.DayHeaderBackground2, p.DayHeaderBorder);
			Colorize(TimeLineRuler, p.DayHeaderBackground, Color.Empty, p.DayHeaderBorder);
			Colorize(MonthViewGridHeader, p.DayHeaderBackground, p.DayHeaderBackground2, p.DayHeaderBorder);
			Colorize(CurrentTime, today, Color.Empty, today);
			Colorize(CurrentTimeVertical, today, Color.Empty, today);
			// For System the Today background is the highlight colour itself; every other style
			// blends today's colour halfway towards white.
			Colorize(Today, style == VisualStyle.System ? today : Blend(today, Color.White), today, today);
			foreach (Style s in new Style[] { DayViewDayName, MonthDayHeader, WeekDayHeader, WeekTab, NavigationPane })
				Colorize(s, p.DayHeaderBackground, p.DayHeaderBackground2, p.DayHeaderBorder);
			Colorize(NavigationPane.Hot, p.SelectedDay, Color.Empty, p.DayHeaderBorder);
			Colorize(DayViewHeader, p.AlternateMonth, Color.Empty, p.Border);
			Colorize(DayViewHeaderSelected, p.SelectedSlot, Color.Empty, p.Border);
			Colorize(FreeHour, p.FreeHour, Color.Empty, p.Border);
			Colorize(WorkHour, p.WorkHour, Color.Empty, p.Border);
			Colorize(Common, p.WorkHour, Color.Empty, p.Border);
			// Compares enum values, so each VisualStyle at or above Office2010Blue counts as a
			// 2010 style.
			bool is2010 = style >= VisualStyle.Office2010Blue;
			// System gives FullWidth tabs, the 2010 styles Edge, and every other style Office2007.
			_options.GroupTabStyle = style == VisualStyle.System ? GroupTabStyle.FullWidth : is2010 ? GroupTabStyle.Edge : GroupTabStyle.Office2007;
			_options.ShowMinuteLine = is2010;
			SetVisualStyle(style);
			// The palette is stored only after the styles are coloured; UpdateStyles then applies
			// it on top.
			_palette = p;
			p.UpdateStyles(this);
		}

		private static void Colorize(Style s, Color back, Color back2, Color border)
		{
			s.BackColor = back;
			s.BackColor2 = back2;
			// An empty second colour means a flat fill; any other gives a vertical gradient.
			s.GradientMode = back2.IsEmpty ? GradientMode.None : GradientMode.Vertical;
			s.BorderColor = border;
			Palette.EnsureReadableForeColor(s);
		}

		/// <summary>
		/// Averages each channel with integer division and drops alpha, so the result is opaque;
		/// for example 200 and 255 give 227.
		/// </summary>
		private static Color Blend(Color a, Color b)
		{
			return Color.FromArgb((a.R + b.R) / 2, (a.G + b.G) / 2, (a.B + b.B) / 2);
		}

		/// <summary>
		/// ORs in a full alpha byte so a 24-bit value becomes an opaque colour, for example
		/// 0x000080 becomes 0xFF000080; unchecked is needed because that constant exceeds
		/// int.MaxValue.
		/// </summary>
		private static Color Rgb(int rgb)
		{
			return Color.FromArgb(unchecked((int)0xFF000000) | rgb);
		}

		private static Palette CreatePalette(VisualStyle style, out Color today)
		{
			// Every Office case returns with this value; only the fall-through path replaces it.
			today = Rgb(0xEE9311);
			switch (style)
			{
				case VisualStyle.Office2007Blue:
					return Palette.CreateOffice2007Palette(Rgb(0xE6EDF7), Rgb(0xA6BFE2), Rgb(0xD5E0F1), Rgb(0x8DAED9), Rgb(0xE3EFFF), Rgb(0xAFD2FF), Rgb(0x6593CF), Rgb(0x3C6EBE), Rgb(0x6593CF), Rgb(0x203764));
				case VisualStyle.Office2007Silver:
					return Palette.CreateOffice2007Palette(Rgb(0xEDEFF2), Rgb(0xA5ACB5), Rgb(0xDEE2E6), Rgb(0x9BA3AD), Rgb(0xF2F4F6), Rgb(0xD0D4DB), Rgb(0x76808C), Rgb(0x6E788C), Rgb(0x8C94A0), Rgb(0x3C4048));
				case VisualStyle.Office2007Black:
					return Palette.CreateOffice2007Palette(Rgb(0xDCDCDC), Rgb(0xAAAAAA), Rgb(0xCDCDCD), Rgb(0x3C3C3C), Rgb(0x787878), Rgb(0x464646), Rgb(0x4C4C4C), Rgb(0x5A5A6E), Rgb(0x5A5A5A), Rgb(0x282828));
				case VisualStyle.Office2010Blue:
					return Palette.CreateOffice2010Palette(Rgb(0xDCE7F5), Rgb(0xA0BADC), Rgb(0xCFDDF0), Rgb(0x789BC8), Rgb(0xEBF2FB), Rgb(0x5A8CD2));
				case VisualStyle.Office2010Silver:
					return Palette.CreateOffice2010Palette(Rgb(0xEAECEF), Rgb(0xAFB6C0), Rgb(0xDEE2E7), Rgb(0x969EAA), Rgb(0xF6F7F9), Rgb(0x828CA0));
				case VisualStyle.Office2010Black:
					return Palette.CreateOffice2010Palette(Rgb(0xD7D7D7), Rgb(0xA0A0A0), Rgb(0xC8C8C8), Rgb(0x464646), Rgb(0x6E6E6E), Rgb(0x505064));
			}
			// System and any style not listed in the switch get a palette of system colours.
			today = SystemColors.Highlight;
			Palette p = Palette.CreateOffice2010Palette(SystemColors.Control, SystemColors.ControlDark, SystemColors.ControlLight, SystemColors.ControlDark, SystemColors.Control, SystemColors.Highlight);
			// These three palette colours are set after creation, so they use system colours
			// rather than the ones the factory derives.
			p.WorkHour = SystemColors.Window;
			p.MonthGridBorder = SystemColors.ControlDark;
			p.MonthGridText = SystemColors.ControlText;
			return p;
		}

		#endregion

		#region palette and change notification

		/// <summary>
		/// The palette built from this theme (<see cref="Palette.UpdateStyles"/>); setting one rebuilds its styles.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Palette Palette
		{
			get { return _palette; }
			set
			{
				// Unlike the option setters this does not compare values, so assigning the same
				// palette still notifies; a null palette skips UpdateStyles in OnThemeChanged.
				_palette = value;
				OnThemeChanged();
			}
		}

		/// <summary>
		/// Sets the font of the styles (see <see cref="BaseTheme.BaseFont"/>) and rebuilds the palette.
		/// </summary>
		public override Font BaseFont
		{
			get { return base.BaseFont; }
			set
			{
				// The new font only reaches the styles once the palette is reapplied in
				// OnThemeChanged.
				base.BaseFont = value;
				OnThemeChanged();
			}
		}

		protected override void OnThemeChanged()
		{
			// The palette is applied before the base notification, so listeners already see the
			// updated styles.
			if (_palette != null)
				_palette.UpdateStyles(this);
			base.OnThemeChanged();
		}

		private void Set<T>(ref T field, T value)
		{
			// An equal value does nothing; for example setting ShowWeekTabs to true while it is
			// already true raises no change.
			if (!Equals(field, value))
			{
				field = value;
				OnThemeChanged();
			}
		}

		#endregion

		#region styles

		/// <summary>
		/// Each accessor looks its style up by name on every call, so a clone's accessors return
		/// the clone's own copies.
		/// </summary>
		public Style TimeRuler { get { return this["TimeRuler"]; } }
		public Style CurrentTime { get { return this["CurrentTime"]; } }
		public Style CurrentTimeVertical { get { return this["CurrentTimeVertical"]; } }
		public Style TimeLine { get { return this["TimeLine"]; } }
		public Style TimeLineRuler { get { return this["TimeLineRuler"]; } }
		public Style Today { get { return this["Today"]; } }
		public Style DayViewDayName { get { return this["DayViewDayName"]; } }
		public Style DayViewHeader { get { return this["DayViewHeader"]; } }
		public Style DayViewHeaderSelected { get { return this["DayViewHeaderSelected"]; } }
		public Style MonthViewGridHeader { get { return this["MonthViewGridHeader"]; } }
		public Style MonthDayHeader { get { return this["MonthDayHeader"]; } }
		public Style WeekDayHeader { get { return this["WeekDayHeader"]; } }
		public Style WeekTab { get { return this["WeekTab"]; } }
		public Style NavigationPane { get { return this["NavigationPane"]; } }
		public Style FreeHour { get { return this["FreeHour"]; } }
		public Style WorkHour { get { return this["WorkHour"]; } }

		#endregion

		#region options

		/// <summary>
		/// Format of the time ruler's rows between whole hours; empty leaves them blank.
		/// </summary>
		public string TimeRulerFormat2 { get { return _options.TimeRulerFormat2; } set { Set(ref _options.TimeRulerFormat2, value); } }
		/// <summary>
		/// Each option setter goes through Set, so only a real change notifies.
		/// </summary>
		public Font TimeRulerMinutesFont { get { return _options.TimeRulerMinutesFont; } set { Set(ref _options.TimeRulerMinutesFont, value); } }
		public bool ShowMinuteLine { get { return _options.ShowMinuteLine; } set { Set(ref _options.ShowMinuteLine, value); } }
		public bool ShowTodayBorder { get { return _options.ShowTodayBorder; } set { Set(ref _options.ShowTodayBorder, value); } }
		public GroupTabStyle GroupTabStyle { get { return _options.GroupTabStyle; } set { Set(ref _options.GroupTabStyle, value); } }
		public WeekTabStyle WeekTabStyle { get { return _options.WeekTabStyle; } set { Set(ref _options.WeekTabStyle, value); } }
		public bool ShowWeekTabs { get { return _options.ShowWeekTabs; } set { Set(ref _options.ShowWeekTabs, value); } }
		/// <summary>
		/// Pattern of a month view day label that does not show the full date.
		/// </summary>
		public string ShortMonthDayFormat { get { return _options.ShortMonthDayFormat; } set { Set(ref _options.ShortMonthDayFormat, value); } }
		public bool ShowTimeMonthView { get { return _options.ShowTimeMonthView; } set { Set(ref _options.ShowTimeMonthView, value); } }
		public bool ShowEndTimeMonthView { get { return _options.ShowEndTimeMonthView; } set { Set(ref _options.ShowEndTimeMonthView, value); } }
		public bool ShowEndTimeWeekView { get { return _options.ShowEndTimeWeekView; } set { Set(ref _options.ShowEndTimeWeekView, value); } }

		#endregion
	}
}
