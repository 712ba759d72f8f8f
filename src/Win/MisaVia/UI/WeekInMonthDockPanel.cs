/*
 * Lays out a week view in which each week takes three rows of two slots: five single-day slots
 * plus a last slot holding the final two days of the week. WeekView builds one WeekGroupView per
 * visible group item over the whole date range and sizes the scroll area to one client height per
 * week. In Layout it splits the width among the groups and makes each row a third of the visible
 * height, so one week fills the screen. WeekGroupView fills its GridTable with DayColumn slots,
 * maps dates back to their cells and labels, and handles arrow and page keys. WeekView clips
 * appointments and moves them between slots.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
    internal class WeekGroupView : DayRowBase
    {
        internal WeekGroupView(ViewBase view, CalendarInfo model, System.DateTime firstDateTime, System.DateTime lastDateTime, ScheduleGroupItem groupItem)
          : base(view, model, firstDateTime, 1, 1, groupItem)
        {
            // With no visible group items the constructor returns without building anything.
            if (ScheduleControl.VisibleGroupItems.Count == 0)
            {
                return;
            }

            SetRowIndex(1);

            SetHeaderStyle(ScheduleStyles.WeekDayHeader.Clone());
            SetDayHeaderStyle(ScheduleStyles.WeekDayHeaderSelected.Clone());

            // Three rows and two columns per week. For example, a 28-day range gives 12 rows.
            table = new GridTable(
              ((lastDateTime - firstDateTime).Days + 1) / 7 * 3, 2);

            m_AppointmentsPanel.Children.Add(table);
            this[1, 1].Element = m_AppointmentsPanel;

            int row = 0;
            DockPanel header;
            // Each pass fills one week: five single-day slots, then a two-day slot created with
            // the flag set in the last cell. firstDateTime therefore advances 1+1+1+1+1+2 = 7 days
            // per pass.
            while (firstDateTime <= lastDateTime)
            {
                header = DayColumn.CreateDay(this, firstDateTime, false, LocaleSettings.CultureInfo);
                table[row, 0].Element = header;
                firstDateTime += TimeSpan.FromDays(1);
                header = DayColumn.CreateDay(this, firstDateTime, false, LocaleSettings.CultureInfo);
                table[row, 1].Element = header;
                firstDateTime += TimeSpan.FromDays(1);
                ++row;
                header = DayColumn.CreateDay(this, firstDateTime, false, LocaleSettings.CultureInfo);
                table[row, 0].Element = header;
                firstDateTime += TimeSpan.FromDays(1);
                header = DayColumn.CreateDay(this, firstDateTime, false, LocaleSettings.CultureInfo);
                table[row, 1].Element = header;
                firstDateTime += TimeSpan.FromDays(1);
                ++row;
                header = DayColumn.CreateDay(this, firstDateTime, false, LocaleSettings.CultureInfo);
                table[row, 0].Element = header;
                firstDateTime += TimeSpan.FromDays(1);
                header = DayColumn.CreateDay(this, firstDateTime, true, LocaleSettings.CultureInfo);
                table[row, 1].Element = header;
                firstDateTime += TimeSpan.FromDays(2);
                ++row;
            }
            RefreshDayCells();

            m_SchedulePanel.Children.Add(this);
            InitializeGroup();

            // When no group item is selected, this group becomes selected, and a selected group
            // selects the range from the current date to the selection end.
            if (ScheduleControl.SelectedGroupItem == null)
            {
                Group.IsSelected = true;
            }
            if (Group.IsSelected)
            {
                SelectRange(ScheduleControl.CurrentDate, ScheduleControl.SelectionEnd);
            }
        }

        /// <summary>
        /// Maps a date to its DayCell. col is the offset from the week start, 0 to 6. Offsets 0 to
        /// 5 sit at week row col / 2 and column col % 2, while offset 6 is the second day of the
        /// last slot, at child 3. For example, offset 3 gives week row 1, column 1, child 1. Dates
        /// before the first date or beyond the table return null.
        /// </summary>
        protected override DayCell FindDayCell(System.DateTime time)
        {
            if (time.Date < date)
            {
                return null;
            }
            int row = (time.Date - date).Days / 7;
            if (row < 0 || row * 3 + 3 > table.Rows.Count)
            {
                return null;
            }
            int col = ((int)time.DayOfWeek - (int)LocaleSettings.WeekStart + 7) % 7;
            if (col < 6)
            {
                return (DayCell)(table[row * 3 + col / 2 % 3, col % 2].Element.Children[1]);
            }
            else
            {
                return (DayCell)(table[row * 3 + 2, 1].Element.Children[3]);
            }
        }

        /// <summary>
        /// Uses the same mapping as FindDayCell but returns the header labels: child 0 of a slot,
        /// or child 2 for the last day of the week.
        /// </summary>
        protected override DateLabel FindDayElement(System.DateTime time)
        {
            if (time.Date < date)
            {
                return null;
            }
            int row = (time.Date - date).Days / 7;
            if (row < 0 || row * 3 + 3 > table.Rows.Count)
            {
                return null;
            }
            int col = ((int)time.DayOfWeek - (int)LocaleSettings.WeekStart + 7) % 7;
            if (col < 6)
            {
                return (DateLabel)(table[row * 3 + col / 2 % 3, col % 2].Element.Children[0]);
            }
            else
            {
                return (DateLabel)(table[row * 3 + 2, 1].Element.Children[2]);
            }
        }

        internal override Element HitTestElement(Point pt)
        {
            // Translates the point into the table's coordinates before hit testing the children.
            pt = new Point(pt.X - Left - table.Left, pt.Y - Parent.Top - Rows[GetRowIndex()].Top - table.Top);
            return HitTestChildren(pt);
        }

        /// <summary>
        /// Left and Right step one day, with their directions swapped in right-to-left layouts; Up
        /// and Down step one day; PageDown and PageUp step a week. Any other key leaves the event
        /// unhandled.
        /// </summary>
        public override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            TimeSpan delta = TimeSpan.FromTicks(0);
            switch (e.KeyCode)
            {
                case (Keys.Left):
                    delta = (RightToLeft ? TimeSpan.FromDays(1) : TimeSpan.FromDays(-1));
                    break;
                case (Keys.Up):
                    delta = TimeSpan.FromDays(-1);
                    break;
                case (Keys.Right):
                    delta = (RightToLeft ? TimeSpan.FromDays(-1) : TimeSpan.FromDays(1));
                    break;
                case (Keys.Down):
                    delta = TimeSpan.FromDays(1);
                    break;
                case (Keys.Next):
                    delta = TimeSpan.FromDays(7);
                    break;
                case (Keys.Prior):
                    delta = TimeSpan.FromDays(-7);
                    break;
            }
            if (delta.Ticks != 0)
            {
                ExtendSelection(delta);
                e.Handled = true;
                m_SchedulePanel.SetFocusDate(null);
            }
        }

        internal override void ScrollToDate(System.DateTime date)
        {
            int top = GetDateTop(date);
            m_SchedulePanel.GetHostControl().ScrollPosition = new Point(0, -top);
            m_SchedulePanel.SyncDateFromGroups();
        }

        internal override AppointmentElement CreateAppointmentItem(Appointment apt, System.DateTime aptStart, System.DateTime aptEnd)
        {
            // The element is kept in m_AppointmentItems and the group is marked dirty so that it
            // gets laid out; the end time is shown according to ShowEndTimeWeekView.
            AppointmentElement aptLayout = new AppointmentElement(m_SchedulePanel, apt, true, true, DisplaySettings.ShowEndTimeWeekView, aptStart, aptEnd);
            m_AppointmentItems.Add(aptLayout);
            SetDirty(true);
            return aptLayout;
        }
    }

    internal class WeekView : MonthViewBase
    {
        internal WeekView(ScheduleEngine control, CalendarInfo model, DateTime date)
            : base(control, model)
        {
            // The date is clamped to the last date and then aligned to its week start before the
            // groups are built.
            if (date > CalendarSettings.LastDate)
            {
                date = CalendarSettings.LastDate;
            }
            AdjustViewStart(date.Date, false);
            RebuildLayout(false);
        }

        protected override DateTime ClampAppointmentEnd(Appointment appointment, DateTime start, DateTime end)
        {
            // Appointments are clipped to the slot they start in: week day 5 starts the two-day
            // slot in this layout, and other days are limited to their own day.
            int dayIndex = ((int)start.DayOfWeek - (int)CalendarSettings.WeekStart + 7) % 7;
            // An end with a time of day is first rounded up to the next midnight. For example,
            // with weeks starting Monday, Tuesday 10:00 to Wednesday 09:00 rounds to Thursday
            // 0:00, which is past Tuesday, so the end becomes Wednesday 0:00. Saturday 10:00 to
            // Monday 09:00 becomes Monday 0:00.
            if (end.TimeOfDay != TimeSpan.Zero)
            {
                end = end.Date.AddDays(1);
            }
            if (dayIndex == 5 && end.Date.Subtract(start.Date).TotalDays >= 2)
            {
                end = start.Date.AddDays(2);
            }
            else if (end.Date != start.Date)
            {
                end = start.Date.AddDays(1);
            }
            return base.ClampAppointmentEnd(appointment, start, end);
        }

        internal override int GetDayCount()
        {
            return 7;
        }

        /// <summary>
        /// Only the first date is used.
        /// </summary>
        internal override void SetDates(DateTime[] dates)
        {
            NavigateToDate(dates[0], true);
        }

        internal override int GetWheelScrollStep(MouseEventArgs e)
        {
            // Three rows make one week.
            return RowHeight * 3;
        }

        /// <summary>
        /// Groups cover the week start of FirstDate through the week end of LastDate. Scroll height
        /// is the client height times the number of weeks, so 4 weeks in a 500-pixel client give
        /// 2000.
        /// </summary>
        internal override void RebuildLayout(bool rebuildDates)
        {
            Style.BackColor = GetSchedule().BackColor;
            RightToLeft = GetHostControl().RightToLeft == System.Windows.Forms.RightToLeft.Yes;
            ResetLayout();
            ClearGroups();
            DateTime first = CalendarSettings.GetWeekStartDate(CalendarSettings.FirstDate);
            DateTime last = CalendarSettings.GetWeekEnd(CalendarSettings.LastDate);
            foreach (ScheduleGroupItem item in GetSchedule().VisibleGroupItems)
            {
                GetGroups().Add(new WeekGroupView(this, CalendarSettings, first, last, item));
            }
            GetHostControl().ScrollSize = new Size(GetHostControl().ScrollableRectangle.Width, GetHostControl().ClientSize.Height * ((last - first).Days + 1) / 7);
            NavigateToDate(FirstDate, false);
        }

        /// <summary>
        /// Clamps the date to the range FirstDate..LastDate and stores that date's week start as
        /// the view's first date.
        /// </summary>
        protected override void AdjustViewStart(DateTime date, bool normalizeDate)
        {
            if (date > CalendarSettings.LastDate)
            {
                date = CalendarSettings.LastDate;
            }
            if (date < CalendarSettings.FirstDate)
            {
                date = CalendarSettings.FirstDate;
            }
            SetFirstDate(CalendarSettings.GetWeekStartDate(date));
        }

        /// <summary>
        /// Moves the start back two days, or back one day from the last day of the week. For
        /// example, with weeks starting Monday, Thursday goes to Tuesday and Sunday goes to
        /// Saturday. The start changes only when the new date is visible.
        /// </summary>
        protected override void MoveAppointmentToPrevious(Appointment appointment)
        {
            DateTime start = appointment.Start;
            if (start.AddDays(1).DayOfWeek == CalendarSettings.WeekStart)
            {
                start = start.AddDays(-1);
            }
            else
            {
                start = start.AddDays(-2);
            }
            if (VisibleDays.Contains(start.Date))
            {
                appointment.Start = start;
            }
        }

        /// <summary>
        /// Moves the start forward two days, or forward one day when the day after next is the week
        /// start. For example, with weeks starting Monday, Tuesday goes to Thursday and Saturday
        /// goes to Sunday. The start changes only when the new date is visible.
        /// </summary>
        protected override void MoveAppointmentToNext(Appointment appointment)
        {
            DateTime start = appointment.Start;
            if (start.AddDays(2).DayOfWeek == CalendarSettings.WeekStart)
            {
                start = start.AddDays(1);
            }
            else
            {
                start = start.AddDays(2);
            }
            if (VisibleDays.Contains(start.Date))
            {
                appointment.Start = start;
            }
        }

        public override void Layout(Graphics g)
        {
            if (GetGroups().Count == 0)
            {
                return;
            }
            PrepareLayout(g);
            int spacing = GetGroupSpacing();
            int width = GetHostControl().ClientSize.Width;
            if (GetStyles().GroupTabStyle == GroupTabStyle.Office2016)
            {
                width -= 4;
            }
            // Width is shared out with spacing between the groups, and any remainder goes to the
            // last group. For example, width 805, spacing 10 and three groups give 815 / 3 - 10 =
            // 261. After two groups, 263 pixels remain, which is more than 261 but less than twice
            // it, so the last group gets all 263.
            int groupWidth = (width + spacing) / GetGroups().Count - spacing;
            Size size = new TextElement(GetStyles().WeekDayHeader).Measure(g, "12D");
            HeaderHeight = size.Height + GetStyles().WeekDayHeader.Padding.Height + 2;
            // A row is a third of the scrollable height, rounded up, and each group's second row
            // is given the height of all its rows.
            RowHeight = (int)Math.Ceiling(GetHostControl().ScrollableRectangle.Height / 3d);
            int rowsHeight = ((DayRowBase)GetGroups()[0]).GetRowCount() * RowHeight;
            // Groups are resized and laid out only when both the group width and the row height
            // are positive.
            if (groupWidth > 0 && RowHeight > 0)
            {
                foreach (ViewGroup group in GetGroups())
                {
                    if (width > groupWidth && width - groupWidth < groupWidth)
                    {
                        groupWidth = width;
                    }
                    if (group.Width != groupWidth)
                    {
                        group.Resize(groupWidth, -1, 0);
                    }
                    width -= groupWidth + spacing;
                    group.Rows[1].Height = rowsHeight;
                    group.Layout(g);
                }
            }
            ResetScroll();
            base.Layout(g);
        }
    }
}
