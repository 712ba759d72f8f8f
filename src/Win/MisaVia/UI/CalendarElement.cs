/*
 * Draws and drives the C1Calendar month view. CalendarElement places up to CalendarDimensions
 * month blocks in the owner's client area and builds a DayElement for each shown day, plus header,
 * day-name, week-number and navigation-button rectangles. It paints these and handles the owner's
 * mouse events, which it subscribes to. Measure caches cell and block sizes until Invalidate
 * clears _wrapW. Arrange rebuilds every rectangle before each paint, hit test and mouse handling,
 * so they follow the current size and first month. Clicks and drags change the selection through
 * SelectRange and SetSelectedDates, and CheckDisplayRange reports any move of the shown months to
 * the owner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// One day cell of the C1Calendar; Date is date-only.
	/// </summary>
	internal class DayElement : Element, IToolTipElement
	{
		private readonly CalendarElement _calendar;
		/// <summary>
		/// Cell bounds in client coordinates, already mirrored for a right-to-left layout; both hit
		/// testing and painting use them.
		/// </summary>
		internal readonly Rectangle Area;
		/// <summary>
		/// True for a leading or trailing day of a neighbouring month, which is drawn with the
		/// DayTrail style.
		/// </summary>
		internal readonly bool IsTrailing;

		internal DayElement(CalendarElement calendar, DateTime date, Rectangle area, bool trailing)
		{
			_calendar = calendar;
			Date = date;
			Area = area;
			IsTrailing = trailing;
		}

		public DateTime Date { get; private set; }

		/// <summary>
		/// The long date, after BeforeDayTooltipShow; null when a handler cancels.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				// Built on each read, so the BeforeDayTooltipShow handler runs every time the
				// tooltip is set. The text is the long date pattern "D" of the calendar's culture.
				BeforeDayTooltipShowEventArgs e = new BeforeDayTooltipShowEventArgs(Date, Date.ToString("D", _calendar.CalendarInfo.CultureInfo));
				_calendar.Owner.RaiseBeforeDayTooltipShow(e);
				return e.Cancel ? null : e.Text;
			}
		}
	}

	/// <summary>
	/// Root element of the C1Calendar: lays out, paints and handles the month blocks itself.
	/// </summary>
	internal class CalendarElement : Element
	{
		/// <summary>
		/// Pixels between adjacent month blocks, used both to count how many blocks fit and to
		/// place them.
		/// </summary>
		private const int Gap = 8;
		/// <summary>
		/// A 1x1 bitmap gives a Graphics for measuring text outside of painting. Both are static
		/// and shared by every calendar element.
		/// </summary>
		private static readonly Bitmap _bitmap = new Bitmap(1, 1);
		private static readonly Graphics _measure = Graphics.FromImage(_bitmap);
		private readonly C1Calendar _owner;
		/// <summary>
		/// Used whenever SetCalendarInfo is given null, so _info is never null.
		/// </summary>
		private readonly CalendarInfo _ownInfo = new CalendarInfo();
		private CalendarInfo _info;
		private CalendarTheme _theme;
		private readonly List<DateTime> _bolded = new List<DateTime>();
		private List<DateTime> _selected = new List<DateTime>();
		private bool _showNav = true, _showWeekNumbers = true, _rtlLayout, _dragging;
		private RightToLeft _rtl = System.Windows.Forms.RightToLeft.No;
		/// <summary>
		/// _dims is the requested number of blocks and _count the number that fit and are shown.
		/// _wrapW and _wrapH are the block size; a _wrapW of 0 means the sizes are not measured
		/// yet.
		/// </summary>
		private int _dims = 1, _offset, _count = 1, _wrapW, _wrapH, _cellW, _cellH, _headH, _namesH, _weekW;
		/// <summary>
		/// _shownStart and _shownEnd hold the visible range last reported. _anchor is the day a
		/// drag started on, and _tipDate is the day the tooltip was last set for.
		/// </summary>
		private DateTime _firstMonth, _anchor, _shownStart, _shownEnd, _tipDate;
		private Rectangle _prev, _next, _hot;
		/// <summary>
		/// The last block size passed on to the owner, so FitToMonths runs only when that size
		/// changes.
		/// </summary>
		private Size _fitted;
		private readonly List<DayElement> _days = new List<DayElement>();
		private readonly List<Rectangle> _headers = new List<Rectangle>();
		private readonly List<KeyValuePair<Rectangle, DateTime>> _weeks = new List<KeyValuePair<Rectangle, DateTime>>();
		private readonly List<KeyValuePair<Rectangle, DayOfWeek>> _names = new List<KeyValuePair<Rectangle, DayOfWeek>>();

		internal CalendarElement(CalendarTheme theme, C1Calendar owner)
		{
			_owner = owner;
			_theme = theme;
			_info = _ownInfo;
			Style = new Style();
			// _count is still 1 here, so Clamp keeps today's month inside FirstDate..LastDate for
			// a single block.
			_firstMonth = Clamp(MonthOf(DateTime.Today));
			// The starting range is stored without raising DisplayRangeChanged, so
			// CheckDisplayRange reports only later moves.
			SelectionRange r = GetDisplayRange(true);
			_shownStart = r.Start;
			_shownEnd = r.End;
			owner.AllowDrop = true;
			owner.MouseDown += Owner_MouseDown;
			owner.MouseMove += Owner_MouseMove;
			owner.MouseUp += Owner_MouseUp;
			owner.MouseLeave += delegate { SetHot(Rectangle.Empty); };
			owner.SizeChanged += delegate { CheckDisplayRange(); };
		}

		internal C1Calendar Owner { get { return _owner; } }
		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
		public CalendarTheme Theme { get { return _theme; } }
		public CalendarInfo CalendarInfo { get { return _info; } }
		public List<DateTime> BoldedDates { get { return _bolded; } }
		public bool ShowNavigationButtons { get { return _showNav; } }
		public bool ShowWeekNumbers { get { return _showWeekNumbers; } }
		public int CalendarDimensions { get { return _dims; } }
		public int CurrentMonthDisplayOffset { get { return _offset; } }
		public bool RightToLeftLayout { get { return _rtlLayout; } }
		public int WrapWidth { get { Measure(); return _wrapW; } }
		public int WrapHeight { get { Measure(); return _wrapH; } }

		public void SetTheme(CalendarTheme theme)
		{
			_theme = theme;
			Invalidate();
		}

		public void SetCalendarInfo(CalendarInfo info)
		{
			_info = info ?? _ownInfo;
			Invalidate();
			CheckDisplayRange();
		}

		public void SetBoldedDates(IEnumerable<DateTime> dates)
		{
			_bolded.Clear();
			foreach (DateTime d in dates)
				if (!_bolded.Contains(d.Date))
					_bolded.Add(d.Date);
			// The list is kept sorted and date-only because DrawDay finds bold days with
			// BinarySearch.
			_bolded.Sort();
			Invalidate();
		}

		public List<DateTime> GetBoldedDates()
		{
			return _bolded;
		}

		public List<DateTime> GetSelectedDates()
		{
			return _selected;
		}

		/// <summary>
		/// Replaces the selection as given (date-only, ascending), brings it into view and raises
		/// SelectionChanged when it changed.
		/// </summary>
		public void SetSelectedDates(List<DateTime> dates)
		{
			List<DateTime> list = new List<DateTime>();
			foreach (DateTime d in dates)
				if (!list.Contains(d.Date))
					list.Add(d.Date);
			list.Sort();
			// Both lists hold distinct days, so an equal count with every new day found in the old
			// list means the same days, and nothing is raised.
			if (list.Count == _selected.Count && list.TrueForAll(d => _selected.Contains(d)))
				return;
			_selected = list;
			// During a drag the blocks stay put, so the days under the mouse do not move.
			// Owner_MouseUp scrolls the released day into view instead.
			if (list.Count > 0 && !_dragging)
				EnsureVisible(list[0]);
			Invalidate();
			// The handler is copied first, so the null check and the call see the same delegate.
			EventHandler<SelectionChangedEventArgs> handler = SelectionChanged;
			if (handler != null)
				handler(this, new SelectionChangedEventArgs(list));
		}

		public void SetShowNavigationButtons(bool value)
		{
			_showNav = value;
			Invalidate();
		}

		public void SetShowWeekNumbers(bool value)
		{
			_showWeekNumbers = value;
			Invalidate();
		}

		public void SetCalendarDimensions(int value)
		{
			// There is always at least one block. The offset is pulled back so that the current
			// month's block still exists: 2 blocks with offset 3 leave offset 1.
			_dims = Math.Max(1, value);
			_offset = Math.Min(_offset, _dims - 1);
			Invalidate();
			CheckDisplayRange();
		}

		/// <summary>
		/// Shows the current month in the block at this index (0 to CalendarDimensions - 1).
		/// </summary>
		public void SetCurrentMonthDisplayOffset(int value)
		{
			_offset = Math.Max(0, Math.Min(value, _dims - 1));
			// Moves the first month back by the offset: offset 2 with today in May starts at
			// March, so May is the third block. CheckDisplayRange then clamps the first month to
			// the date range.
			_firstMonth = MonthOf(DateTime.Today).AddMonths(-_offset);
			Invalidate();
			CheckDisplayRange();
		}

		public void SetRightToLeftLayout(bool value)
		{
			_rtlLayout = value;
			Invalidate();
		}

		public void SetRightToLeft(RightToLeft value)
		{
			_rtl = value;
			Invalidate();
		}

		/// <summary>
		/// visible: the first to the last day of the displayed months; otherwise the whole day grid,
		/// with the leading and trailing days of the neighbouring months.
		/// </summary>
		public SelectionRange GetDisplayRange(bool visible)
		{
			// Arrange updates _count first, so the range covers only the blocks that actually fit.
			Arrange();
			DateTime last = _firstMonth.AddMonths(_count);
			if (visible)
				return new SelectionRange(_firstMonth, last.AddDays(-1));
			// The grid starts at GetWeekStartDate of the first month, as the first row does in
			// Arrange. It ends 41 days after the last block's grid start, which is that block's
			// six rows of seven days.
			DateTime start = _info.GetWeekStartDate(_firstMonth);
			return new SelectionRange(start, _info.GetWeekStartDate(last.AddMonths(-1)).AddDays(41));
		}

		/// <summary>
		/// Keeps the display inside FirstDate..LastDate and raises DisplayRangeChanged when it moved.
		/// </summary>
		public void VerifyVisibleDisplayArea()
		{
			Invalidate();
			CheckDisplayRange();
		}

		/// <summary>
		/// Requests a new measure and repaint.
		/// </summary>
		public new void Invalidate()
		{
			// A _wrapW of 0 makes the next Measure recompute every size. Because this method is
			// declared new, a call through an Element reference runs Element's Invalidate instead.
			_wrapW = 0;
			_owner.Invalidate();
		}

		/// <summary>
		/// The day under the point (client coordinates), this element elsewhere inside, else null.
		/// </summary>
		public new Element HitTest(Point p)
		{
			// The cells are rebuilt first, so they match the current size and months. A day cell
			// is returned before the element itself.
			Arrange();
			foreach (DayElement d in _days)
				if (d.Area.Contains(p))
					return d;
			return _owner.ClientRectangle.Contains(p) ? this : null;
		}

		/// <summary>
		/// One month per notch. Not the Element virtual: C1Calendar forwards the wheel itself.
		/// </summary>
		public new bool OnMouseWheel(MouseEventArgs e)
		{
			// A positive delta, from turning the wheel away from the user, goes back one month; a
			// negative delta goes forward.
			Navigate(e.Delta > 0 ? -1 : 1);
			return true;
		}

		private static DateTime MonthOf(DateTime d)
		{
			return new DateTime(d.Year, d.Month, 1);
		}

		private DateTime Clamp(DateTime month)
		{
			// The latest allowed first month lets _count blocks end in LastDate's month: with
			// LastDate in December and 3 blocks, it is October. min is applied last, so it wins
			// when the date range spans fewer than _count months.
			DateTime max = MonthOf(_info.LastDate).AddMonths(1 - _count), min = MonthOf(_info.FirstDate);
			if (month > max)
				month = max;
			return month < min ? min : month;
		}

		private void Navigate(int months)
		{
			_firstMonth = Clamp(_firstMonth.AddMonths(months));
			Invalidate();
			CheckDisplayRange();
		}

		private void EnsureVisible(DateTime date)
		{
			Arrange();
			DateTime m = MonthOf(date);
			// Month differences are counted as years * 12 + months. A month before the first block
			// becomes the new first block, and one after the last block becomes the new last
			// block. For example, with March first and 2 blocks, a July date moves the view by 4 -
			// 2 + 1 = 3 months to June, showing June and July.
			if (m < _firstMonth)
				Navigate((m.Year - _firstMonth.Year) * 12 + m.Month - _firstMonth.Month);
			else if (m >= _firstMonth.AddMonths(_count))
				Navigate((m.Year - _firstMonth.Year) * 12 + m.Month - _firstMonth.Month - _count + 1);
		}

		private void CheckDisplayRange()
		{
			// _count may have changed since the last Clamp, so the clamp is applied again before
			// comparing.
			_firstMonth = Clamp(_firstMonth);
			SelectionRange r = GetDisplayRange(true);
			if (r.Start != _shownStart || r.End != _shownEnd)
			{
				_shownStart = r.Start;
				_shownEnd = r.End;
				_owner.RaiseDisplayRangeChanged(new DateRangeEventArgs(r.Start, r.End));
			}
		}

		private Font FontOf(Style s)
		{
			return s.Font ?? _theme.BaseFont;
		}

		private void Measure()
		{
			// Sizes stay cached until Invalidate. Without a theme nothing is measured and _wrapW
			// stays 0.
			if (_wrapW > 0 || _theme == null)
				return;
			// A cell holds two digits in the bold day font plus padding. It is widened below to
			// fit the widest abbreviated day name.
			Size day = _measure.MeasureString("00", FontOf(_theme.DayBold)).ToSize();
			_cellW = day.Width + 6;
			_cellH = day.Height + 4;
			Font names = FontOf(_theme.DayHeader);
			foreach (string n in _info.CultureInfo.DateTimeFormat.AbbreviatedDayNames)
				_cellW = Math.Max(_cellW, _measure.MeasureString(n, names).ToSize().Width + 4);
			_namesH = names.Height + 4;
			// The header is at least one cell plus 2 pixels high, so the square navigation
			// buttons, _headH - 4 on a side, have room.
			_headH = Math.Max(FontOf(_theme.Header).Height + 8, _cellH + 2);
			_weekW = _showWeekNumbers ? _measure.MeasureString("00", names).ToSize().Width + 6 : 0;
			// A block is the week column, seven cells and a 4-pixel margin wide. It is the header,
			// the day names, six rows and the margin high.
			_wrapW = _weekW + 7 * _cellW + 4;
			_wrapH = _headH + _namesH + 6 * _cellH + 4;
			// Months measured to another size: the control grows to them through its SetBoundsCore.
			if (_owner.initialized && _fitted != new Size(_wrapW, _wrapH))
			{
				_fitted = new Size(_wrapW, _wrapH);
				_owner.FitToMonths();
			}
		}

		private Rectangle ContentArea()
		{
			Rectangle r = _owner.ClientRectangle;
			if (_theme != null && _theme.Common != null)
			{
				Thickness b = _theme.Common.Border;
				// The theme's common border is taken off the client area before the blocks are
				// laid out.
				r = new Rectangle(r.X + b.Left, r.Y + b.Top, r.Width - b.Width, r.Height - b.Height);
			}
			return r;
		}

		/// <summary>
		/// Places the month blocks that fit (up to CalendarDimensions) and builds their day cells.
		/// </summary>
		private void Arrange()
		{
			// Every rectangle is rebuilt on each call. When nothing is measured the lists stay
			// empty, so hit tests find no day and nothing is laid out.
			_days.Clear();
			_headers.Clear();
			_weeks.Clear();
			_names.Clear();
			_prev = _next = Rectangle.Empty;
			Measure();
			if (_wrapW == 0)
				return;
			Rectangle area = ContentArea();
			// As many blocks go in a row as the width allows with Gap between them, capped by
			// _dims. For example, width 500, block width 160 and Gap 8 give 508 / 168 = 3 columns.
			// Rows are not capped, and at least one block is shown even in a smaller area.
			int cols = Math.Max(1, Math.Min(_dims, (area.Width + Gap) / (_wrapW + Gap)));
			int rows = Math.Max(1, (area.Height + Gap) / (_wrapH + Gap));
			_count = Math.Min(_dims, cols * rows);
			// _count has just changed, so the first month is clamped again to keep the last block
			// inside LastDate.
			_firstMonth = Clamp(_firstMonth);
			// Blocks are centred horizontally. A row wider than the area starts at the area's left
			// edge.
			int x0 = area.X + Math.Max(0, (area.Width - cols * _wrapW - (cols - 1) * Gap) / 2);
			bool mirror = _rtlLayout && _rtl == System.Windows.Forms.RightToLeft.Yes;
			// rect mirrors an x position across the content area when the layout is right-to-left.
			// Everything below can therefore compute positions left to right.
			Func<int, int, int, int, Rectangle> rect = (x, y, w, h) => new Rectangle(mirror ? area.Left + area.Right - x - w : x, y, w, h);
			for (int i = 0; i < _count; i++)
			{
				DateTime month = _firstMonth.AddMonths(i);
				// Blocks fill row by row. The 2-pixel inset matches the 4 pixels taken off the
				// header width.
				int x = x0 + (i % cols) * (_wrapW + Gap) + 2, y = area.Y + (i / cols) * (_wrapH + Gap) + 2;
				_headers.Add(rect(x, y, _wrapW - 4, _headH));
				// The previous button goes in the first block and the next button in the last
				// block of the first row, so both stay in the top row.
				if (_showNav && i == 0)
					_prev = rect(x + 2, y + 2, _headH - 4, _headH - 4);
				if (_showNav && i == Math.Min(cols, _count) - 1)
					_next = rect(x + _wrapW - 4 - _headH + 2, y + 2, _headH - 4, _headH - 4);
				// Day-name column c shows weekday WeekStart + c, wrapping past Saturday through %
				// 7.
				for (int c = 0; c < 7; c++)
					_names.Add(new KeyValuePair<Rectangle, DayOfWeek>(rect(x + _weekW + c * _cellW, y + _headH, _cellW, _namesH), (DayOfWeek)(((int)_info.WeekStart + c) % 7)));
				// The grid begins at GetWeekStartDate of the month and runs six rows of seven
				// days.
				DateTime day = _info.GetWeekStartDate(month);
				int top = y + _headH + _namesH;
				for (int r = 0; r < 6; r++)
				{
					int shown = _days.Count;
					for (int c = 0; c < 7; c++, day = day.AddDays(1))
					{
						bool trailing = day.Month != month.Month || day.Year != month.Year;
						// Days of other months show only as leading days of the first block and
						// trailing days of the last block, so no date is shown in two blocks.
						if (!trailing || (i == 0 && day < month) || (i == _count - 1 && day > month))
							_days.Add(new DayElement(this, day, rect(x + _weekW + c * _cellW, top + r * _cellH, _cellW, _cellH), trailing));
					}
					// A week number is added only for a row with at least one shown day. day has
					// already moved 7 days on, so day.AddDays(-7) is the row's first date.
					if (_weekW > 0 && _days.Count > shown)
						_weeks.Add(new KeyValuePair<Rectangle, DateTime>(rect(x, top + r * _cellH, _weekW, _cellH), day.AddDays(-7)));
				}
			}
		}

		private void Draw(Graphics g, string text, Font font, Color color, Rectangle r)
		{
			using (StringFormat f = new StringFormat())
			{
				f.Alignment = f.LineAlignment = StringAlignment.Center;
				// Right-to-left reading order depends on RightToLeft alone, while mirroring the
				// layout also needs RightToLeftLayout.
				if (_rtl == System.Windows.Forms.RightToLeft.Yes)
					f.FormatFlags = StringFormatFlags.DirectionRightToLeft;
				// A transparent or Empty color falls back to WindowText, so text with an unset
				// color still draws.
				using (Brush b = new SolidBrush(color.A == 0 ? SystemColors.WindowText : color))
					g.DrawString(text, font, b, r, f);
			}
		}

		private static void Fill(Graphics g, Color color, Rectangle r)
		{
			// A transparent or Empty color leaves the background as it was already painted.
			if (color.A != 0)
				using (Brush b = new SolidBrush(color))
					g.FillRectangle(b, r);
		}

		/// <summary>
		/// Returns the property from the first non-null style that sets it with a nonzero alpha,
		/// else Color.Empty. The order of the styles passed in sets their priority.
		/// </summary>
		private static Color First(Func<Style, Color> get, params Style[] styles)
		{
			foreach (Style s in styles)
				if (s != null && get(s).A != 0)
					return get(s);
			return Color.Empty;
		}

		public override void RenderContent(Graphics g, Rectangle bounds)
		{
			// Without a theme nothing is painted.
			if (_theme == null)
				return;
			Arrange();
			Style common = _theme.Common;
			// The common style covers the whole client area first, as the background for the
			// blocks.
			common.Render(g, _owner.ClientRectangle);
			System.Globalization.DateTimeFormatInfo dtf = _info.CultureInfo.DateTimeFormat;
			Style head = _theme.Header, names = _theme.DayHeader;
			for (int i = 0; i < _headers.Count; i++)
			{
				Rectangle h = _headers[i];
				DateTime month = _firstMonth.AddMonths(i);
				head.Render(g, h);
				Draw(g, CalendarInfo.GetMonthName(month.Month, _info.CultureInfo) + " " + month.ToString("yyyy", _info.CultureInfo), FontOf(head), head.ForeColor, h);
				Rectangle n = new Rectangle(h.X, h.Bottom, h.Width, _namesH);
				names.Render(g, n);
				// The line under the day names uses the day-header border color, else the common
				// style's border color.
				using (Pen p = new Pen(First(s => s.BorderColor, names, common)))
					g.DrawLine(p, n.X, n.Bottom - 1, n.Right, n.Bottom - 1);
			}
			foreach (KeyValuePair<Rectangle, DayOfWeek> d in _names)
				Draw(g, dtf.GetAbbreviatedDayName(d.Value), FontOf(names), names.ForeColor, d.Key);
			// Each row's week number comes from CalendarInfo for that row's first date.
			foreach (KeyValuePair<Rectangle, DateTime> w in _weeks)
				Draw(g, _info.GetWeekNumber(w.Value).ToString(), FontOf(names), names.ForeColor, w.Key);
			DrawButton(g, _prev, true);
			DrawButton(g, _next, false);
			foreach (DayElement d in _days)
				DrawDay(g, d);
		}

		private void DrawButton(Graphics g, Rectangle r, bool previous)
		{
			if (r.IsEmpty)
				return;
			Style s = _theme.Button;
			// The hot style is used only for the button under the mouse, as tracked by SetHot.
			if (r == _hot && s.Hot != null)
				s = s.Hot;
			s.Render(g, r);
			// In a mirrored layout the previous button is on the right and points right.
			bool left = previous ^ (_rtlLayout && _rtl == System.Windows.Forms.RightToLeft.Yes);
			Image image = left ? _theme.ImagePrevious : _theme.ImageNext;
			if (image != null)
			{
				g.DrawImage(image, r.X + (r.Width - image.Width) / 2, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
				return;
			}
			// The symbol fonts for the theme glyphs may be missing, so the arrows are drawn as triangles.
			int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2, a = Math.Max(3, r.Height / 4);
			// The triangle is sized from the button. A height of 16 gives a = 4: a left arrow then
			// has its tip at cx - 3 and its base at cx + 2, running from cy - 4 to cy + 4.
			Point[] pts = left
				? new[] { new Point(cx - a / 2 - 1, cy), new Point(cx + a / 2, cy - a), new Point(cx + a / 2, cy + a) }
				: new[] { new Point(cx + a / 2 + 1, cy), new Point(cx - a / 2, cy - a), new Point(cx - a / 2, cy + a) };
			// The arrow color is the first foreground set among the current style, the plain
			// button style and the header style.
			using (Brush b = new SolidBrush(First(x => x.ForeColor, s, _theme.Button, _theme.Header)))
				g.FillPolygon(b, pts);
		}

		private void DrawDay(Graphics g, DayElement d)
		{
			// Bold days are found by BinarySearch on the sorted _bolded list; selected days are
			// found with Contains.
			bool bold = _bolded.BinarySearch(d.Date) >= 0, selected = _selected.Contains(d.Date);
			// Styles are listed in falling priority: selected (the bold variant if the day is
			// bold), bold, trailing, non-working day, then the plain day style last. A selected
			// non-working day takes the DaySelected back color, and takes the DayWeekend one only
			// where DaySelected sets none.
			List<Style> styles = new List<Style>();
			if (selected)
				styles.Add(bold ? _theme.DaySelectedBold : _theme.DaySelected);
			if (bold)
				styles.Add(_theme.DayBold);
			if (d.IsTrailing)
				styles.Add(_theme.DayTrail);
			if (!_info.IsWorkingDay(d.Date))
				styles.Add(_theme.DayWeekend);
			styles.Add(_theme.Day);
			// The handler gets the top style. Reading e.Style hands it a private copy to change,
			// so the theme style shared by all days stays as it is.
			BeforeDayFormatEventArgs e = new BeforeDayFormatEventArgs(d.Date, styles[0]);
			_owner.RaiseBeforeDayFormat(e);
			// GetStyle returns the copy, or the style the handler set, or the original style if
			// the handler did neither. A null result falls back to the top theme style.
			styles[0] = e.GetStyle() ?? styles[0];
			Style[] all = styles.ToArray();
			Rectangle r = d.Area;
			// The background is inset by one pixel on each side, leaving a gap between cells,
			// while the number is centred in the full cell.
			r.Inflate(-1, -1);
			Fill(g, First(s => s.BackColor, all), r);
			// The font comes from the top style only, falling back to the theme's base font.
			Draw(g, d.Date.Day.ToString(_info.CultureInfo), FontOf(styles[0]), First(s => s.ForeColor, all), d.Area);
			// Today is outlined in the DayToday border color, else in the DaySelected border
			// color.
			if (d.Date == DateTime.Today)
				using (Pen p = new Pen(First(s => s.BorderColor, _theme.DayToday, _theme.DaySelected), 1))
					g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
		}

		private void SetHot(Rectangle r)
		{
			// Repaints only when the hot rectangle changes, so repeated moves over the same spot
			// do not repaint.
			if (r != _hot)
			{
				_hot = r;
				_owner.Invalidate();
			}
		}

		private DayElement DayAt(Point p)
		{
			return HitTest(p) as DayElement;
		}

		private bool InRange(DateTime d)
		{
			// Both ends are inclusive and are compared by date only.
			return d >= _info.FirstDate.Date && d <= _info.LastDate.Date;
		}

		/// <summary>
		/// Selects from the anchor towards the day, at most MaxSelectionCount days inside FirstDate..LastDate.
		/// </summary>
		private void SelectRange(DateTime anchor, DateTime day)
		{
			// step walks from the anchor towards the day in either direction.
			int step = day >= anchor ? 1 : -1, max = _owner.MaxSelectionCount;
			List<DateTime> list = new List<DateTime>();
			// Out-of-range days are skipped, and the walk stops at the day or once max days are
			// taken. For example, anchor on the 10th, day on the 4th and max 3 give the 10th, 9th
			// and 8th, which SetSelectedDates then sorts. A max of 0 or less selects nothing.
			for (DateTime d = anchor; list.Count < max; d = d.AddDays(step))
			{
				if (InRange(d))
					list.Add(d);
				if (d == day)
					break;
			}
			SetSelectedDates(list);
		}

		private void Owner_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;
			_owner.Focus();
			// The rectangles are rebuilt so that the tests below use the current layout.
			Arrange();
			// The buttons lie inside the first-row headers, so they are tested before the headers.
			if (_prev.Contains(e.Location) || _next.Contains(e.Location))
			{
				Navigate(_prev.Contains(e.Location) ? -1 : 1);
				return;
			}
			for (int i = 0; i < _headers.Count; i++)
				if (_headers[i].Contains(e.Location) && e.Y < _headers[i].Top + _headH)
				{
					ShowMonthList(i);
					return;
				}
			// A week-number click selects that row's seven days, still limited by
			// MaxSelectionCount and the date range.
			foreach (KeyValuePair<Rectangle, DateTime> w in _weeks)
				if (w.Key.Contains(e.Location))
				{
					SelectRange(w.Value, w.Value.AddDays(6));
					return;
				}
			DayElement d = DayAt(e.Location);
			if (d != null && InRange(d.Date))
			{
				// Only a day inside FirstDate..LastDate starts a drag. That day becomes the anchor
				// for later moves.
				_anchor = d.Date;
				_dragging = true;
				SelectRange(_anchor, _anchor);
			}
		}

		private void Owner_MouseMove(object sender, MouseEventArgs e)
		{
			Arrange();
			// Hot tracking of the navigation buttons runs whether or not a drag is in progress.
			SetHot(_prev.Contains(e.Location) ? _prev : _next.Contains(e.Location) ? _next : Rectangle.Empty);
			DayElement d = DayAt(e.Location);
			// A drag extends the selection from the anchor to the day under the mouse. Moving over
			// no day keeps the selection.
			if (_dragging && d != null)
				SelectRange(_anchor, d.Date);
			// DateTime.MinValue marks that no day is under the mouse.
			DateTime tip = d == null ? DateTime.MinValue : d.Date;
			// The tooltip is reset only when the day under the mouse changes. A null text, from no
			// day or from a cancelled BeforeDayTooltipShow, removes it.
			if (tip != _tipDate && _owner.ShowToolTips)
			{
				_tipDate = tip;
				_owner.InnerTooltip.SetToolTip(_owner, d == null ? null : d.ToolTipText);
			}
		}

		private void Owner_MouseUp(object sender, MouseEventArgs e)
		{
			if (!_dragging)
				return;
			_dragging = false;
			// The day released on, possibly a leading or trailing day, is scrolled into view now,
			// since this was skipped during the drag.
			DayElement d = DayAt(e.Location);
			if (d != null)
				EnsureVisible(d.Date);
		}

		/// <summary>
		/// Drops down DropDownMonthCount months around the block's month; a choice shows it in that block.
		/// </summary>
		private void ShowMonthList(int block)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			Font bold = new Font(menu.Font, FontStyle.Bold);
			DateTime month = _firstMonth.AddMonths(block);
			int n = _owner.DropDownMonthCount;
			// Lists n months around the block's month: n = 7 gives offsets -3 to 3, and n = 6
			// gives -3 to 2.
			for (int i = -n / 2; i < n - n / 2; i++)
			{
				DateTime m = month.AddMonths(i);
				// Months that end before FirstDate or start after LastDate are left out.
				if (m.AddMonths(1) <= _info.FirstDate.Date || m > _info.LastDate)
					continue;
				ToolStripItem item = menu.Items.Add(CalendarInfo.GetMonthName(m.Month, _info.CultureInfo) + " " + m.ToString("yyyy", _info.CultureInfo));
				item.Font = i == 0 ? bold : menu.Font;
				// m is declared inside the loop, so each item keeps its own month. The shift moves
				// every block so that the chosen month lands in this block, subject to Clamp.
				item.Click += delegate { Navigate((m.Year - month.Year) * 12 + m.Month - month.Month); };
			}
			// The menu and the bold font are disposed through BeginInvoke, after the Closed
			// handler has returned, not inside it.
			menu.Closed += delegate { _owner.BeginInvoke(new MethodInvoker(delegate { menu.Dispose(); bold.Dispose(); })); };
			Rectangle h = _headers[block];
			// The menu is centred horizontally under the block's header.
			menu.Show(_owner, new Point(h.X + h.Width / 2 - menu.Width / 2, h.Y + _headH));
		}
	}
}
