/*
 * Builds the date headers and day slots of a schedule view. DateLabel is a focusable text element
 * for one date. It shows either the full date or a short zero format, switches between a normal
 * and a selected style, and on a click shows only its own date. DayColumn stacks DateLabel headers
 * over DayCell slots: one day per column, or two consecutive days when the ending-equal-starting
 * flag is set. Its LayoutChildren places them by the order in which the constructor added them.
 * WeekTab is a week strip that shows a week number or a date range, and on a left click it shows
 * the seven days starting at its date.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
    /// <summary>
    /// Value is recomputed by SetFullDate in the constructor, so the text handed to the base
    /// constructor is replaced before the label is ever shown.
    /// </summary>
    internal class DateLabel : ValueElement
    {
        protected DateTime CellDate;
        Style normalStyle;
        Style selectedStyle;

        System.Globalization.CultureInfo cultInfo;
        bool isDay;
        /// <summary>
        /// Used when the full date is off. The default "%d" gives the day of month alone; the "%"
        /// makes the single letter a custom specifier rather than the short date pattern.
        /// </summary>
        string zeroFormat;

        internal DateLabel(Style style, Style selectedStyle, DateTime time, System.Globalization.CultureInfo cultInfo, string zeroFormat = "%d") :
            this(style, selectedStyle, time, cultInfo, false, zeroFormat)
        { }

        /// <summary>
        /// With isDay set, only the first day of a month shows the full date and every other day
        /// uses zeroFormat; with isDay clear the full date is always shown.
        /// </summary>
        internal DateLabel(Style style, Style selectedStyle, DateTime time, System.Globalization.CultureInfo cultInfo, bool isDay, string zeroFormat)
            : base(style, time.ToString(style.Format, cultInfo))
        {
            this.zeroFormat = zeroFormat;
            CellDate = time;
            normalStyle = style;
            this.selectedStyle = selectedStyle;
            this.cultInfo = cultInfo;
            this.isDay = isDay;
            // SetFullDate reads CellDate, cultInfo and isDay, so the assignments above must come
            // before this call.
            if (isDay)
            {
                SetFullDate(CellDate.Day == 1);
            }
            else
            {
                SetFullDate(true);
            }

            Focusable = true;
            HitTestable = true;
            ShowFocusRectangle = false;
        }

        public System.DateTime GetCellDate()
        {
            return CellDate;
        }

        public bool IsSelectedStyle()
        {
            return Style == selectedStyle;
        }

        /// <summary>
        /// Switching styles does not recompute Value, even though SetFullDate builds its pattern
        /// from the current Style.Format.
        /// </summary>
        public void SetSelectedStyle(bool value)
        {
            if (value)
            {
                Style = selectedStyle;
            }
            else
            {
                Style = normalStyle;
            }
        }

        bool fullDate = true;

        public bool IsFullDate()
        {
            return fullDate;
        }

        /// <summary>
        /// Recomputes Value from the current style's format. With isDay set and any date other than
        /// January 1, it strips the year letters and one comma or date separator at each end. For
        /// example, "MMM d, yyyy" loses its y letters to become "MMM d," and then loses the
        /// trailing comma to become "MMM d". January 1 keeps its year.
        /// </summary>
        public void SetFullDate(bool value)
        {
            fullDate = value;
            if (value)
            {
                string pattern = Utils.ParseDateFormatIntoDatePattern(Style.Format, cultInfo).Trim();
                if (isDay)
                {
                    if (!(CellDate.Day == 1 && CellDate.Month == 1))
                    {
                        string separator = cultInfo.DateTimeFormat.DateSeparator;
                        pattern = pattern.Replace("y", "").Trim();
                        pattern = pattern.Replace("Y", "").Trim();

                        if (pattern.EndsWith(",") || pattern.EndsWith(separator))
                        {
                            pattern = pattern.Remove(pattern.Length - 1, 1).Trim();
                        }
                        if (pattern.StartsWith(",") || pattern.StartsWith(separator))
                        {
                            pattern = pattern.Remove(0, 1).Trim();
                        }
                    }
                }
                Value = CellDate.Date.ToString(pattern, cultInfo);
            }
            else
            {
                Value = CellDate.Date.ToString(zeroFormat, cultInfo);
            }
        }

        /// <summary>
        /// HostControl is cast to ScheduleEngine, so the label must be hosted by one.
        /// </summary>
        public override void OnClick(EventArgs e)
        {
            ((ScheduleEngine)HostControl).GetSchedule().ShowDates(new DateTime[] { CellDate });
            base.OnClick(e);
        }
    }

    /// <summary>
    /// A dock panel for one slot of a grid. It holds a header label on top and a DayCell filling
    /// the rest, or, in the two-day case, a label, cell, label and cell for a day and the day after
    /// it.
    /// </summary>
    internal class DayColumn : DockPanel
    {
        DayRowBase dayRow;
        bool renderEndingEqualStarting;
        System.Globalization.CultureInfo cultInfo;

        /// <summary>
        /// The headers are built with longDayFormat false, which DateLabel receives as its isDay
        /// flag, so they always show the full date and the empty zeroFormat is never used.
        /// </summary>
        internal static DayColumn CreateDay(DayRowBase dayRow, System.DateTime time, bool renderEndingEqualStarting, System.Globalization.CultureInfo cultInfo)
        {
            return new DayColumn(dayRow, time, renderEndingEqualStarting, false, null, null, false, cultInfo, "");
        }

        /// <summary>
        /// longDayFormat is true here, so the label shows the full date only on the first of a
        /// month and uses zeroFormat on other days.
        /// </summary>
        internal static DayColumn CreateStyled(DayRowBase dayRow, System.DateTime time, bool isDay, Style styleWeekDay, Style styleDayOfMonth, System.Globalization.CultureInfo cultInfo, string zeroFormat)
        {
            return new DayColumn(dayRow, time, false, isDay, styleWeekDay, styleDayOfMonth, true, cultInfo, zeroFormat);
        }

        private DayColumn(DayRowBase dayRow, System.DateTime time, bool renderEndingEqualStarting, bool isDay, Style styleWeekDay, Style styleDayOfMonth, bool longDayFormat, System.Globalization.CultureInfo cultInfo, string zeroFormat)
        {
            this.dayRow = dayRow;
            this.renderEndingEqualStarting = renderEndingEqualStarting;
            this.cultInfo = cultInfo;
            // Child order matters: child 0 is the first header and the last child is the filling
            // cell. Children 1 and 2 exist only in the two-day case. LayoutChildren and callers
            // that index Children depend on this order.
            if (isDay)
            {
                this.AddChild(CreateLabel(time, styleWeekDay, dayRow.GetDayHeaderStyle(), longDayFormat, zeroFormat), DockStyle.Top);
                this.AddChild(CreateCell(time, styleDayOfMonth, dayRow.GetSelectedStyle()), DockStyle.Fill);
            }
            else
            {
                this.AddChild(CreateLabel(time, dayRow.GetHeaderStyle(), dayRow.GetDayHeaderStyle(), longDayFormat, zeroFormat), DockStyle.Top);
                if (this.renderEndingEqualStarting)
                {
                    this.AddChild(CreateCell(time, dayRow.GetDayStyle(), dayRow.GetSelectedStyle()), DockStyle.Top);

                    // The second label and the filling cell belong to the next day, so a slot
                    // created for day D also covers D+1.
                    time = time.AddDays(1);
                    this.AddChild(CreateLabel(time, dayRow.GetHeaderStyle(), dayRow.GetDayHeaderStyle(), longDayFormat, zeroFormat), DockStyle.Top);
                }
                this.AddChild(CreateCell(time, dayRow.GetDayStyle(), dayRow.GetSelectedStyle()), DockStyle.Fill);
            }
        }

        /// <summary>
        /// The isDay parameter receives the longDayFormat value. For today's date the given styles
        /// are ignored: the row's today header style is used, with ResolveHeaderStyle as the
        /// selected style.
        /// </summary>
        private DateLabel CreateLabel(DateTime time, Style style, Style selectedStyle, bool isDay, string zeroFormat)
        {
            DateLabel label;
            if (time.Date == DateTime.Today)
            {
                label = new DateLabel(dayRow.GetTodayHeaderStyle(), dayRow.ResolveHeaderStyle(), time, cultInfo, isDay, zeroFormat);
            }
            else
            {
                label = new DateLabel(style, selectedStyle, time, cultInfo, isDay, zeroFormat);
            }
            return label;
        }

        /// <summary>
        /// Today's cell likewise uses the row's today and selected-day styles; every other cell
        /// uses the styles passed in.
        /// </summary>
        private DayCell CreateCell(DateTime time, Style style, Style selectedStyle)
        {
            if (time.Date == DateTime.Today)
            {
                return DayCell.Create(dayRow.m_SchedulePanel, dayRow.Group, dayRow.GetTodayStyle(), dayRow.GetSelectedDayStyle(), time, dayRow.m_SelectionControlled, true);
            }
            return DayCell.Create(dayRow.m_SchedulePanel, dayRow.Group, style, selectedStyle, time, dayRow.m_SelectionControlled, true);
        }

        protected override void LayoutChildren(Graphics g)
        {
            if (!((ScheduleEngine)HostControl).IsElementVisible(this))
            {
                return;
            }

            // Each child is marked dirty so that it is redrawn in its new bounds.
            foreach (Element child in this.Children)
            {
                child.SetDirty();
            }

            var contentBounds = ContentBounds;

            // Bounds are assigned top to bottom by child index rather than by docking style, so
            // each header is exactly HeaderHeight tall.
            var weekDayRect = contentBounds; weekDayRect.Height = dayRow.m_SchedulePanel.HeaderHeight;
            this.Children[0].SetBounds(g, weekDayRect); contentBounds.Y += weekDayRect.Height; contentBounds.Height -= weekDayRect.Height;
            if (renderEndingEqualStarting)
            {
                // In the two-day case the first day, header included, takes half a row. For
                // example, RowHeight 120 and HeaderHeight 20 give the first cell 120 / 2 - 20 =
                // 40, so its label and cell fill 60. The second label then takes 20 and the last
                // cell gets the remaining height.
                var dayOfMonthRect = contentBounds; dayOfMonthRect.Height = dayRow.m_SchedulePanel.RowHeight / 2 - dayRow.m_SchedulePanel.HeaderHeight;
                this.Children[1].SetBounds(g, dayOfMonthRect); contentBounds.Y += dayOfMonthRect.Height; contentBounds.Height -= dayOfMonthRect.Height;
                weekDayRect = contentBounds; weekDayRect.Height = dayRow.m_SchedulePanel.HeaderHeight;
                this.Children[2].SetBounds(g, weekDayRect); contentBounds.Y += weekDayRect.Height; contentBounds.Height -= weekDayRect.Height;
            }

            this.Children[Children.Count - 1].SetBounds(g, contentBounds);
        }
    }

    internal class WeekTab : DockPanel
    {
        ViewBase view;
        System.DateTime date;
        string dayOfMonth;
        string dayOfMonthDay;
        LabelElement elDayOfMonth;
        bool renderHighLight;

        /// <summary>
        /// The label text is settled here. dayOfMonthDay holds the week number or a numeric range
        /// built from the short date pattern. dayOfMonth holds a month-name range, used only for
        /// MonthAndWeekDay, which LayoutChildren can swap back to the shorter text.
        /// </summary>
        internal WeekTab(Style style, MonthGroupRow row, System.DateTime time, Style labelStyle)
        {
            view = row.m_SchedulePanel;
            // With the Office2016 tab style the label fills the tab and is not pushed below the
            // header in LayoutChildren.
            renderHighLight = view.GetSchedule().Theme.WeekTabStyle == WeekTabStyle.Office2016;
            this.RightToLeft = view.RightToLeft;

            WeekTabFormat format = ((WeekTabMonthView)view).GetTabFormat();
            date = time;

            this.Style = style;

            System.Globalization.CultureInfo cInfo = view.GetSchedule().CalendarInfo.CultureInfo;
            System.Globalization.DateTimeFormatInfo dFormatInfo = cInfo.DateTimeFormat;

            System.DateTime timeLastDay = date.AddDays(6);
            string dateSeparator = dFormatInfo.DateSeparator;
            if (format == WeekTabFormat.WeekNumber)
            {
                dayOfMonthDay = view.GetSchedule().CalendarInfo.GetWeekNumber(date).ToString();
            }
            else
            {
                // Reduces the short date pattern to month and day: year letters are removed, "dd"
                // becomes "d", and one comma or date separator is trimmed from each end. For
                // example, "M/d/yyyy" becomes "M/d/" and then "M/d".
                string shortPattern = dFormatInfo.ShortDatePattern;
                shortPattern = shortPattern.Replace("y", "").Trim();
                shortPattern = shortPattern.Replace("Y", "").Trim();

                shortPattern = shortPattern.Replace("dd", "d").Trim();
                if (shortPattern.EndsWith(",") || shortPattern.EndsWith(dateSeparator))
                {
                    shortPattern = shortPattern.Remove(shortPattern.Length - 1, 1).Trim();
                }
                if (shortPattern.StartsWith(",") || shortPattern.StartsWith(dateSeparator))
                {
                    shortPattern = shortPattern.Remove(0, 1).Trim();
                }
                dayOfMonthDay = GetRangeString(date, timeLastDay, shortPattern, cInfo);
            }

            if (format == WeekTabFormat.MonthAndWeekDay)
            {
                // For example, the MonthDayPattern "MMMM d" becomes "MMM d", so a week starting
                // June 1 reads "Jun 1 - 7".
                string monthPattern = dFormatInfo.MonthDayPattern.Trim();
                monthPattern = monthPattern.Replace("MMMM", "MMM").Trim();
                monthPattern = monthPattern.Replace("dd", "d").Trim();

                dayOfMonth = GetRangeString(date, timeLastDay, monthPattern, cInfo);
                string m = dayOfMonth;
                // If any character of the month text is a Unicode OtherLetter, such as an
                // ideograph, the numeric range is used instead.
                for (int i = 0; i < m.Length; i++)
                {
                    if (char.GetUnicodeCategory(m[i]) == UnicodeCategory.OtherLetter)
                    {
                        dayOfMonth = dayOfMonthDay;
                        break;
                    }
                }
            }
            else
            {
                dayOfMonth = dayOfMonthDay;
            }

            // Week numbers use general direction; date text is turned upside down in right-to-left
            // layouts.
            TextDirection textDir = (format == WeekTabFormat.WeekNumber ? TextDirection.General :
                base.RightToLeft ? TextDirection.UpsideDown : TextDirection.Normal);
            elDayOfMonth = new LabelElement(labelStyle, dayOfMonth, textDir);
            elDayOfMonth.HitTestable = true;
            base.AddChild(elDayOfMonth, renderHighLight ? DockStyle.Fill : DockStyle.Right);

            this.Focusable = true;
            this.HitTestable = true;
            this.ShowFocusRectangle = false;
        }

        /// <summary>
        /// Formats the seven-day range. Across a month boundary both ends are formatted in full, so
        /// "M/d" gives "6/29 - 7/5". Within one month the month is written once, at the end where
        /// the pattern puts it: "M/d" gives "6/1 - 7" and "d/M" gives "1 - 7/6". A pattern without
        /// "M" has an IndexOf of -1 and takes the month-first branch.
        /// </summary>
        static string GetRangeString(DateTime date, DateTime timeLastDay, string pattern, CultureInfo cultInfo)
        {
            string retVal = "";
            if (timeLastDay.Month != date.Month)
            {
                retVal = date.ToString(pattern, cultInfo) + " - " + timeLastDay.ToString(pattern, cultInfo);
            }
            else
            {
                if (pattern.IndexOf("M") < pattern.IndexOf("d", StringComparison.OrdinalIgnoreCase))
                {
                    retVal = date.ToString(pattern, cultInfo) + " - " + timeLastDay.Day.ToString(cultInfo);
                }
                else
                {
                    retVal = date.Day.ToString(cultInfo) + " - " + timeLastDay.ToString(pattern, cultInfo);
                }
            }
            return retVal;
        }

        /// <summary>
        /// The label gets a strip HeaderHeight wide, at the right edge or at the left in
        /// right-to-left layouts. The strip starts below the header unless the highlight style is
        /// on.
        /// </summary>
        protected override void LayoutChildren(Graphics g)
        {
            if (!view.GetHostControl().IsElementVisible(this))
            {
                return;
            }

            elDayOfMonth.SetDirty();

            Rectangle contentBounds = ContentBounds;
            if (!renderHighLight)
            {
                contentBounds.Y = contentBounds.Y + view.HeaderHeight;
                contentBounds.Height -= view.HeaderHeight;
            }
            if (!base.RightToLeft)
            {
                contentBounds.X = contentBounds.X + (contentBounds.Width - view.HeaderHeight);
            }
            contentBounds.Width = view.HeaderHeight;
            // This runs only when a separate month-name text exists and the strip is not empty.
            // The text's measured width is compared with the strip's height, and the numeric range
            // is used when the text is longer.
            if ((dayOfMonth != dayOfMonthDay) && (contentBounds.Height > 0 && contentBounds.Width > 0))
            {
                string str = dayOfMonth;
                if (TextRenderer.MeasureText(g, str, elDayOfMonth.Style.Font, contentBounds.Size, TextFormatFlags.SingleLine | TextFormatFlags.LeftAndRightPadding).Width > contentBounds.Height)
                {
                    str = dayOfMonthDay;
                }
                elDayOfMonth.Value = str;
            }
            elDayOfMonth.SetBounds(g, contentBounds);
        }

        /// <summary>
        /// A left click shows the seven days starting at the tab's date; other buttons only reach
        /// the base handler.
        /// </summary>
        public override void OnClick(EventArgs e)
        {
            if (((MouseEventArgs)e).Button == MouseButtons.Left)
            {
                System.DateTime[] days = new System.DateTime[]
                    {
            date, date.AddDays(1), date.AddDays(2), date.AddDays(3), date.AddDays(4), date.AddDays(5), date.AddDays(6)
                    };
                view.GetSchedule().ShowDates(days);
            }
            base.OnClick(e);
        }
    }
}
