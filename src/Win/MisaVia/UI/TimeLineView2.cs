/*
 * Shows a schedule as a horizontal timeline: a shared ruler on top, one row per visible group item
 * in a vertically scrollable panel, and a horizontal scroll bar that moves every row and the ruler
 * together. RebuildLayout recreates the separator, ruler and rows but keeps both scroll bars and
 * the rows panel. Layout then sizes the title column, computes row heights and total timeline
 * width in LayoutRows, and positions children in LayoutChildren. SetViewStart and resizes of more
 * than 20 pixels set a flag that runs one extra base rebuild at the end of the next Layout.
 * Appointment starts and ends are adjusted so each keeps a minimum duration derived from a minimum
 * pixel width.
 */
namespace C1.Win.MisaVia.UI
{
	using System;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Windows.Forms;
	using C1.Framework;
	using C1.Util;
	using C1.MisaVia;
	using C1.Win.MisaVia.Design;
    using System.Collections.Generic;

	/// Timeline style control
	internal class TimeLineView2 : ViewBase
	{
		/// <summary>
		/// Current style; Days makes each slot one day long and selects minDaySlotWidth as the slot
		/// minimum.
		/// </summary>
		private TimeLineStyleEnum timeLineStyle;

        /// <summary>
        /// Fallback used when the schedule's MinSlotWidth is not positive.
        /// </summary>
        private static int defaultMinSlotWidth = 50;
        /// <summary>
        /// Pixels moved per auto-scroll step; stays -1 until LayoutRows sets it to the per-unit
        /// width minus 4.
        /// </summary>
        private int scrollStep = -1;
        private int minSlotWidth = defaultMinSlotWidth;

        /// <summary>
        /// Fallback used in Days style when the schedule's MinDaySlotWidth is not positive.
        /// </summary>
        private static int defaultMinDaySlotWidth = 136;
        private int minDaySlotWidth = defaultMinDaySlotWidth;

        /// <summary>
        /// Two-pixel strip with a right border placed just left of the horizontal scroll bar;
        /// recreated on every rebuild.
        /// </summary>
        private Element separator;

        /// <summary>
        /// Width recorded by HandleResize; 0 means no width has been recorded yet.
        /// </summary>
        private int lastWidth;
        /// <summary>
        /// Set by SetViewStart and large resizes; Layout clears it after running base.RebuildLayout
        /// once.
        /// </summary>
        private bool needsRebuild;
        private C1.Framework.ScrollBarElement verticalScrollBar;
        /// <summary>
        /// Holds the grid of rows; its vertical scroll position is kept equal to the negated
        /// vertical scroll bar value.
        /// </summary>
        private ScrollablePanel rowsPanel;

		/// Constructor
		internal TimeLineView2(ScheduleEngine host, CalendarInfo info, DateTime[] dateArray, TimeLineStyleEnum style)
			: base(host, info)
		{
			timeLineStyle = style;
            this.VisibleDays = new List<DateTime>(dateArray);
            // The first array element becomes the first date, so dateArray must contain at least
            // one date.
            this.SetFirstDate(dateArray[0]);

			scrollBar = new ScrollBarElement(true);
			scrollBar.Focusable = false;
            // Sized to the system horizontal scroll bar height; LayoutRows later sets its width
            // and range.
            scrollBar.Height = SystemInformation.HorizontalScrollBarHeight;
			Children.Add(scrollBar);
			scrollBar.ValueChanged += new EventHandler(OnScrollerValueChanged);

            rowsPanel = new ScrollablePanel();
            Children.Add(rowsPanel);
            // Together with the vertical bar handler this forms a two-way link between panel
            // position and bar value.
            rowsPanel.ScrollPositionChanged += new EventHandler(OnContentScrollChanged);

			verticalScrollBar = new ScrollBarElement(false);
            verticalScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
			Children.Add(verticalScrollBar);
			verticalScrollBar.ValueChanged += new EventHandler(VerticalScrollBar_ValueChanged);
            // Styles are applied before the first rebuild; RebuildLayout(false) keeps the dates
            // taken from dateArray.
            ApplyScrollBarStyles();
            RebuildLayout(false);
		}


		/// TimeLine Style property
        internal TimeLineStyleEnum TimeLineStyle()
		{
			return timeLineStyle;
		}

		/// <summary>
		/// Sets new TimeLine style
		/// </summary>
		/// <param name="value">One of the TimeLineStyleEnum values</param>
        internal void SetTimeLineStyle(TimeLineStyleEnum value)
		{
			// Rebuilds only on a real change; passing true recomputes the visible dates from
			// FirstDate.
			if (timeLineStyle != value)
			{
				timeLineStyle = value;
				RebuildLayout(true);
			}
		}

		#region Implemented ScheduleViewBase members

		internal override TimeSpan GetSlotDuration()
		{
			// Days style uses one-day slots; every other style uses the calendar time scale.
			if (TimeLineStyle() == TimeLineStyleEnum.Days)
			{
				return TimeSpan.FromDays(1);
			}

            return CalendarSettings.TimeScale;
		}

		/// <summary>
		/// Converts the minimum appointment width in pixels into time using a slot width: the first
		/// row's first column width, or 0 without rows, raised to at least the clamped value of 46
		/// plus ruler padding. Example: 25 px minimum, 50 px slot, 30-minute scale gives 25 / 50 *
		/// 30 = 15 minutes.
		/// </summary>
		private TimeSpan GetMinimumDuration()
		{
            int mintimeWidth = GetGroups().Count > 0 ? ((GroupDayRow)GetGroups()[0]).GetFirstColumnWidth() : 0;
			mintimeWidth = Math.Max(ClampSlotWidth(46 + GetStyles().TimeLineRuler.Padding.Width), mintimeWidth);
			return TimeSpan.FromMinutes((double)GetMinAppointmentWidth() / mintimeWidth * (TimeLineStyle() == TimeLineStyleEnum.Days ? TimeSpan.FromDays(1) : CalendarSettings.TimeScale).TotalMinutes);
		}

		internal int GetMinAppointmentWidth()
		{
            // A schedule value of -1 means use the ruler's slot width; the result is never below
            // 1.
            return Math.Max(GetSchedule().MinAppointmentWidth == -1 ? ruler.GetSlotWidth() : GetSchedule().MinAppointmentWidth, 1);
		}

		internal override void SetViewStart(DateTime start, bool value)
		{
            // Marks that Layout must run an extra base rebuild after the new start is applied.
            needsRebuild = true;
            base.SetViewStart(start, value);
		}

        internal override void HandleResize(Size oldSize, Size newSize)
        {
            base.HandleResize(oldSize, newSize);
            // The first call only records the width; afterwards a change from 800 to 815 is
            // ignored, while 800 to 830 records 830 and flags a rebuild. Height changes never flag
            // one.
            if (lastWidth == 0)
            {
                lastWidth = Bounds.Width;
            }
            else
            {
                if (Math.Abs(lastWidth - Bounds.Width) > 20)
                {
                    lastWidth = Bounds.Width;
                    needsRebuild = true;
                }
            }
        }

        protected override DateTime GetEndOfRange()
		{
            // With no rows the base range end is used instead of the first row's last date.
            return GetGroups().Count > 0 ? ((GroupDayRow)GetGroups()[0]).GetLastDate() : base.GetEndOfRange();
		}

        protected override DateTime AdjustAppointmentStart(Appointment appointment, DateTime start)
        {
            // Only a start that falls before the end of the range and within one minimum duration
            // of it is moved back to exactly one minimum duration before the end, so the
            // appointment keeps its minimum width in the view. Earlier starts are left to the base
            // clamp.
            if (start < GetEndOfRange())
                if (start > GetEndOfRange().Subtract(GetMinimumDuration()))
                    start = GetEndOfRange().Subtract(GetMinimumDuration());

            return base.AdjustAppointmentStart(appointment, start);
        }

        protected override DateTime ClampAppointmentEnd(Appointment appointment, DateTime start, DateTime end)
        {
            // Example: start 10:00, end 10:05, minimum 15 minutes gives end 10:15 before the base
            // clamp runs.
            if (end.Subtract(start) < GetMinimumDuration())
                end = start.Add(GetMinimumDuration());

            return base.ClampAppointmentEnd(appointment, start, end);
        }

        protected override void MoveAppointmentBefore(Appointment appointment)
        {
            // The ruler must be a TimelineHeader for this cast; the first row then scrolls to the
            // new start, so at least one row must exist.
            appointment.Start = ((TimelineHeader)ruler).GetAdjacentDate(appointment.Start, false);
            GetGroups()[0].ScrollToDate(appointment.Start);
        }

        protected override void MoveAppointmentAfter(Appointment appointment)
        {
            // Same as MoveAppointmentBefore but asks the ruler for the following adjacent date.
            appointment.Start = ((TimelineHeader)ruler).GetAdjacentDate(appointment.Start, true);
            GetGroups()[0].ScrollToDate(appointment.Start);
        }

        internal override void RebuildLayout(bool resetDays)
        {
            base.ResetLayout();

            // The view's own background copies the timeline style while its border is forced to
            // zero.
            Style ts = GetStyles().TimeLine;
            this.Style.BackColor = ts.BackColor;
            this.Style.BackColor2 = ts.BackColor2;
            this.Style.GradientMode = ts.GradientMode;
            this.Style.GradientCenter = ts.GradientCenter;
            this.Style.GradientBlend = ts.GradientBlend;
            this.Style.Border = new Thickness(0);
            this.Style.BackImage = ts.BackImage;

            // Non-positive schedule values fall back to the static defaults.
            minSlotWidth = GetSchedule().MinSlotWidth > 0 ? GetSchedule().MinSlotWidth : defaultMinSlotWidth;
            minDaySlotWidth = GetSchedule().MinDaySlotWidth > 0 ? GetSchedule().MinDaySlotWidth : defaultMinDaySlotWidth;
            verticalScrollBar.SmallChange = GetMinSlotWidth();
            AppointmentHeight = GetSchedule().AppointmentHeight;

            ClearGroups();

            GetGroups().Clear();

            // Walks backward so RemoveAt does not shift children not yet visited; scroll bars and
            // the rows panel survive, everything else including the old ruler and separator is
            // dropped.
            for (int i = Children.Count - 1; i >= 0; i--)
			{
                Element elem = Children[i];
                if (!(elem is ScrollBarElement) && elem != rowsPanel)
                    Children.RemoveAt(i);
			}

            rowsPanel.Children.Clear();

            // Cloned so the padding and border changes do not alter the shared TimeLine style.
            Style separatorStyle = GetStyles().TimeLine.Clone();
            separatorStyle.Padding = new Thickness(0);
            separatorStyle.Border = new Thickness(0, 0, 2, 0);

            separator = new Element(separatorStyle);
            separator.Width = 2;
            separator.Height = SystemInformation.HorizontalScrollBarHeight;

            Children.Add(separator);

            if (resetDays)
                BuildVisibleDates(FirstDate);

            // With no days no ruler or rows are created, so Layout later returns early because
            // there are no groups.
            if (GetDayCount() == 0)
                return;

            ruler = ScheduleViewBase.Create(this);

            Children.Add(ruler);

            ScheduleGroupItemCollection groupItems = GetSchedule().VisibleGroupItems;

            // One column, one grid row per visible group item; each GroupDayRow shares the same
            // VisibleDays list and ruler.
            GridPanel rowsGrid = new GridPanel(groupItems.Count, 1);

            for (int i = 0; i < groupItems.Count; i++)
            {
                ViewGroup row = new GroupDayRow(this, VisibleDays, ruler, groupItems[i]);
                GetGroups().Add(row);
                rowsGrid[i, 0].Element = row;
            }
            rowsPanel.ContentElement = rowsGrid;

            if (VisibleDays.Contains(DateTime.Today))
                ruler.ApplyLayout();

            // The base rebuild runs last, after the ruler and rows exist.
            base.RebuildLayout(resetDays);
        }

        protected override bool ApplyDragPosition(AppointmentElement element, Point point, DateTime time)
        {
            bool res = base.ApplyDragPosition(element, point, time);

            Appointment ap = element.Appointment;
            DateTime dtStart = ap.Start;
            DateTime dtDragStart = ap.DragStartValue;
            // MinValue means no drag start was stored, so the element's start time is used
            // instead.
            if (dtDragStart == DateTime.MinValue)
                dtDragStart = element.StartTime;

            // In one-day slots the offset is measured from the drag start's midnight, so a drag
            // start of 09:30 and a pointer time three days later at 00:00 gives exactly 3 days;
            // the offset is then added to the last accepted start.
            TimeSpan ts = time.Subtract(GetSlotDuration().TotalDays == 1 ? dtDragStart.Date : dtDragStart);
            ap.Start = ap.LastAcceptedStart.Add(ts);

            // Reports a change if the base reported one or the start moved here.
            return res || (ap.Start != dtStart);
        }

        internal override void ApplyScrollBarStyles()
        {
            base.ApplyScrollBarStyles();

            // The vertical bar is not covered by the base call and gets its styles separately.
            GetHostControl().ApplyScrollBarElementStyles(verticalScrollBar, true);
        }

        private int GetMinSlotWidth()
        {
            // Days style uses the day minimum; all other styles use the slot minimum.
            if (timeLineStyle != TimeLineStyleEnum.Days)
                return minSlotWidth;

            return minDaySlotWidth;
        }

        private int ClampSlotWidth(int width)
        {
            return Math.Max(GetMinSlotWidth(), width);
        }

        protected internal override void BuildVisibleDates(DateTime date)
        {
            // Time of day is dropped, and a date past the calendar's LastTime is moved to
            // LastDate.
            date = date.Date;

            if (date > CalendarSettings.LastTime)
                date = CalendarSettings.LastDate;

            int numberOfDays = 1;
            // The current number of visible days is kept, with at least one.
            if (GetDayCount() > 0)
                numberOfDays = GetDayCount();

            if (GetHostControl().IsWorkingTime && !CalendarSettings.NoWorkingDays)
            {
                // The offset is counted from the current first visible day; moving backward
                // anchors on the last visible day and walks backward. Example: Mon–Fri visible and
                // a date one week earlier gives offset -7, so the walk starts at the previous
                // Friday and collects Friday back to Monday.
                TimeSpan ts = date.Subtract(VisibleDays[0]);
                int dayOffset = (int)ts.TotalDays;
                DateTime dtInit = dayOffset < 0 ? VisibleDays[numberOfDays - 1] : VisibleDays[0];
                date = dtInit.AddDays(dayOffset);
                int step = dayOffset < 0 ? -1 : 1;

                VisibleDays = new List<DateTime>();

                while (GetDayCount() < numberOfDays)
                {
                    // Non-working days are skipped in the walking direction before each day is
                    // added.
                    while (!CalendarSettings.IsWorkingDay(date))
                        date = date.AddDays(step);

                    VisibleDays.Add(date);

                    date = date.AddDays(step);
                }
            }
            else
            {
                VisibleDays = new List<DateTime>();

                for (int i = 0; i < numberOfDays; i++)
                    VisibleDays.Add(date.AddDays(i));
            }

            // Backward walks add days in descending order, so sorting restores ascending order
            // before the earliest day becomes the first date.
            VisibleDays.Sort();
            this.SetFirstDate(VisibleDays[0]);
        }

        private void LayoutRows(Graphics graphics)
        {
            if (GetDayCount() == 0)
                return;

            // Space left for rows once the ruler and horizontal scroll bar are taken out.
            int maxHeight = base.Height - ruler.Height - scrollBar.Height;

            rowsPanel.Height = verticalScrollBar.Height = maxHeight;

            // Even share with a floor of 34 pixels: 302 pixels over 5 rows gives 60 each, and the
            // 2 left over go to the last row. When the floor makes the rows taller than the space,
            // nothing is added and the vertical bar takes over.
            int rowHeight = Math.Max(maxHeight / GetGroups().Count, 34);

            foreach (ViewGroup row in GetGroups())
            {
                ((GroupDayRow)row).SetRowHeight(rowHeight);

                maxHeight -= rowHeight;
            }

            if (maxHeight > 0)
            {
                GroupDayRow lastRow = (GroupDayRow)GetGroups()[GetGroups().Count - 1];
                lastRow.SetRowHeight(lastRow.Height + maxHeight);
            }

            // The ruler's title column is two pixels wider than the rows' title column.
            ruler.Columns[1].Width = GetGroups()[0].Columns[1].Width + 2;

            // The 10-pixel gap matches GetScrollOrigin and the horizontal bar's placement in
            // LayoutChildren.
            int availableTimeLineWidth = base.Width - ruler.Columns[1].Width - 10;

            if (verticalScrollBar.Enabled)
                availableTimeLineWidth -= verticalScrollBar.Width;

            int numUnits = ruler.GetDates().Count - 1;

            // Measures today's date formatted with the style's format, padded to at least three
            // characters, to size one unit; the non-default styles measure with the TimeLine
            // style, the default with the ruler style.
            Size sz = timeLineStyle != default(TimeLineStyleEnum) ?
                new TextElement(GetStyles().TimeLine).Measure(graphics, DateTime.Today.ToString(Utils.ParseTimeFormatIntoTimePattern(GetStyles().TimeLine.Format, CalendarSettings.CultureInfo)).PadRight(3, '0')) :
                new TextElement(GetStyles().TimeLineRuler).Measure(graphics, DateTime.Today.ToString(Utils.ParseTimeFormatIntoTimePattern(GetStyles().TimeLineRuler.Format, CalendarSettings.CultureInfo)).PadRight(3, '0'));
            int width = ClampSlotWidth(sz.Width + GetStyles().TimeLineRuler.Padding.Width);
            // Example: 60 px per unit over 24 units gives 1440; with 900 available the bar maximum
            // becomes 540 and the bar is enabled.
            int newWidth = Math.Max(width * numUnits, availableTimeLineWidth);

            scrollStep = newWidth / numUnits - 4;

            scrollBar.Width = availableTimeLineWidth;
            scrollBar.Maximum = newWidth - scrollBar.Width;
            scrollBar.SmallChange = width;

            scrollBar.Enabled = scrollBar.Maximum > 0;

            foreach (GroupDayRow row in GetGroups())
            {
                // maxHeight is reused here to hold the view width; each row and its parent span
                // the full view.
                row.Parent.Width = maxHeight = base.Width;
                row.Width = maxHeight;

                row.UpdateColumnWidths(newWidth);
            }

            ruler.SetContentSize(newWidth);
        }

        protected override void LayoutChildren(Graphics g)
        {
            Point pt = base.ContentBounds.Location;

            // Rows and appointments are laid out first, then every child is laid out sized to its
            // content.
            foreach (ViewGroup row in GetGroups())
            {
                row.Layout(g);
                row.LayoutAppointments();
            }

            foreach (Element ele in Children)
            {
                ele.SetFlags(ElementFlags.SizeToContent, true);
                ele.Layout(g);
            }

            ruler.Location = pt;
            if (ruler.Height > 0)
                pt.Offset(0, ruler.Height);

            int maxHeight = 0;
            foreach (ViewGroup row in GetGroups())
            {
                maxHeight += row.Height;
            }

            // The vertical range is total row height minus panel height; the bar is enabled only
            // when rows overflow.
            verticalScrollBar.Maximum = maxHeight - rowsPanel.Height;
            verticalScrollBar.Enabled = verticalScrollBar.Maximum > 0;

            if (verticalScrollBar.Enabled)
            {
                rowsPanel.Width = ruler.Width = base.Width - verticalScrollBar.Width;

                verticalScrollBar.Visible = true;

                // In right-to-left the bar sits at the left and the rows panel starts after it;
                // otherwise the bar sits right of the ruler.
                if (RightToLeft)
                {
                    verticalScrollBar.Location = pt;
                    pt.Offset(verticalScrollBar.Width, 0);
                }
                else
                {
                    verticalScrollBar.Location = new Point(pt.X + ruler.Width, pt.Y);
                }
            }
            else
            {
                rowsPanel.Width = ruler.Width = base.Width;
                verticalScrollBar.Visible = false;

            }

            rowsPanel.Location = pt;
            if (rowsPanel.Height > 0)
                pt.Offset(0, rowsPanel.Height);

            // Widths changed above, so a dirty ruler is laid out again before its layout is
            // refreshed.
            if (ruler.IsDirty)
                ((Element)ruler).Layout(g);

            ruler.RefreshLayout();

            if (RightToLeft)
                scrollBar.Location = new Point(pt.X, pt.Y);
            else
                scrollBar.Location = new Point(pt.X + ruler.Columns[1].Width + 10, pt.Y);

            separator.Location = new Point(scrollBar.Location.X - 2, pt.Y);

            // A final pass lays out any row or child left dirty by the positioning above.
            foreach (ViewGroup row in GetGroups())
            {
                if (row.IsDirty)
                    row.Layout(g);
            }

            foreach (Element ele in Children)
            {
                if (ele.IsDirty)
                    ele.Layout(g);
            }
        }

        protected override void AlignChildren(Graphics g)
        {
            // The initial scroll is applied before the base alignment runs.
            base.ApplyInitialScroll();
            base.AlignChildren(g);
        }

        public override void Layout(Graphics g)
        {
            if (GetGroups().Count == 0)
                return;

            Size sz = Size;
            if (!sz.Equals(GetHostControl().ClientSize))
                base.SizeToContent(g, false, GetHostControl().ClientSize);

            // All rows get the widest measured title width, at least 80 pixels, so their time
            // columns line up.
            int maxWidth = 80;

            foreach (GroupDayRow row in GetGroups())
            {
                sz = row.MeasureTitle(g);
                int wd = sz.Width;
                if (maxWidth < wd)
                    maxWidth = wd;
            }

            foreach (GroupDayRow row in GetGroups())
            {
                row.Columns[1].Width = maxWidth;
            }

            // LayoutRows needs the title widths set above; the pending rebuild runs only after
            // base layout and the scroll reset.
            PrepareLayout(g);
            LayoutRows(g);

            base.Layout(g);

            foreach (GroupDayRow row in GetGroups())
            {
                row.ResetScroll();
            }

            if (needsRebuild)
            {
                needsRebuild = false;
                base.RebuildLayout(false);
            }
        }

        public override Point GetScrollOrigin()
        {
            // Horizontal origin of the time area: the title column plus the 10-pixel gap.
            return new Point(ruler.Columns[1].Width + 10, 0);
        }

        private void OnContentScrollChanged(object sender, EventArgs e)
        {
            verticalScrollBar.Value = -rowsPanel.ScrollPosition.Y;
        }

        private void VerticalScrollBar_ValueChanged(object sender, EventArgs e)
        {
            rowsPanel.ScrollPosition = new Point(0, -verticalScrollBar.Value);
        }

		private void OnScrollerValueChanged(object sender, EventArgs e)
		{
            // One main scroll offset is applied to every row and to the ruler, keeping them
            // aligned.
            Point pt = new Point(GetMainScrollOffset(), 0);
            foreach (ViewGroup row in GetGroups())
            {
                ((IScrollOffsetTarget)row).SetScrollPosition(pt);
            }

            ruler.ScrollTo(pt);
		}

        internal override bool AutoScrollToMouse(MouseEventArgs e)
        {
            Rectangle oldScrollable = GetHostControl().ScrollableRectangle;
            Rectangle scrollable = oldScrollable;

            // Within scrollStep of the right edge shifts right by one step; left of the area jumps
            // to the pointer; within one step of the left edge shifts left. Example: area from 100
            // to 900 with step 56 and pointer at 870 moves X to 156, so dx is -56 and the main
            // offset changes by -56, or +56 in right-to-left.
            if (e.X >= scrollable.Right - scrollStep)
                scrollable.X += scrollStep;
            if (e.X < scrollable.X)
                scrollable.X = e.X;
            else if (e.X <= scrollable.X + scrollStep)
                scrollable.X -= scrollStep;

            Rectangle oldRowsBounds = rowsPanel.Bounds;
            Rectangle rowsBounds = oldRowsBounds;

            // The same rules apply vertically with AppointmentHeight as the step; a downward shift
            // of h gives dy = -h, so the vertical value grows by h.
            if (e.Y >= rowsBounds.Bottom - AppointmentHeight)
                rowsBounds.Y += AppointmentHeight;
            if (e.Y < rowsBounds.Y)
                rowsBounds.Y = e.Y;
            else if (e.Y <= rowsBounds.Y + AppointmentHeight)
                rowsBounds.Y -= AppointmentHeight;

            if (scrollable != oldScrollable || rowsBounds != oldRowsBounds)
            {
                int dy = oldRowsBounds.Y - rowsBounds.Y;
                if (dy != 0)
                    verticalScrollBar.Value -= dy;

                int dx = oldScrollable.X - scrollable.X;
                if (dx != 0)
                {
                    base.OnScrollChanged(GetMainScrollOffset() + (RightToLeft ? -dx : dx));
                    RefreshColumns();
                }

                // True when either direction actually scrolled.
                return dy != 0 || dx != 0;
            }
            return false;
        }

        internal override void ScrollToAppointment(Appointment appointment)
        {
            // The first row scrolls horizontally to the start; vertical scrolling happens only
            // when the vertical bar is shown.
            GetGroups()[0].ScrollToDate(appointment.Start);
            if (verticalScrollBar.Visible)
            {
                List<AppointmentElement> elements = GetAppointmentElements(appointment);
                if (elements.Count > 0)
                {
                    rowsPanel.ScrollIntoView(elements[0]);
                    // Only the vertical part of the panel's scroll position is kept, with X reset
                    // to 0.
                    rowsPanel.ScrollPosition = new Point(0, rowsPanel.ScrollPosition.Y);
                }
            }
        }
        #endregion
    }
}
