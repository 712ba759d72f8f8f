/*
 * Lays out a grid of day cells in rows for a schedule view and keeps the day selection and the
 * appointment positions in step with that grid. The constructor derives the day, selected, today
 * and selected-day styles from the schedule styles, and the today-header style is built on first
 * use. Mouse and keyboard input resolve to dates and funnel into SelectRange, which drops the old
 * selection, clamps the range to the calendar, marks each found cell and label, and reports the
 * interval to the control. Layout sizes the days column and grid first, then places appointments
 * using the day-cell map that RefreshDayCells fills; subclasses supply the lookups from a date to
 * its cell and label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.MisaVia;
using C1.Framework;
using C1.Util;
using C1.Win.MisaVia;

namespace C1.Win.MisaVia.UI
{
	//============================================================================
	// base class for views that arrange day cells in rows
	internal abstract class DayRowBase : ViewGroup
	{
		//============================================================================
		// properties and fields
		protected CalendarInfo calendarInfo;
		/// <summary>
		/// Dates currently marked selected, in the order SelectRange added them, so the last entry
		/// is the latest day of the range; ClearSelection empties it.
		/// </summary>
		protected System.Collections.Generic.List<DateTime> selectedDates;
		protected DateTime date;
		/// <summary>
		/// Grid of day rows that the offset, top and hit-test methods measure against.
		/// </summary>
		protected GridTable table;
		/// <summary>
		/// Host scroll position recorded at the last layout; RestorePosition compares the current
		/// position against it.
		/// </summary>
		int scrollY;

        // styles
        private C1.Framework.Style dayStyle;
        /// <summary>
        /// Plain accessor pairs follow for each style. The header and day-header styles aren't set
        /// in this class, so they must be supplied through their setters before GetTodayHeaderStyle
        /// or ResolveHeaderStyle run, as both read them.
        /// </summary>
        internal C1.Framework.Style GetDayStyle()
        {
            return this.dayStyle;
        }
        internal void SetDayStyle(C1.Framework.Style value)
        {
            this.dayStyle = value;
        }
        private C1.Framework.Style selectedStyle;
        internal C1.Framework.Style GetSelectedStyle()
        {
            return this.selectedStyle;
        }
        internal void SetSelectedStyle(C1.Framework.Style value)
        {
            this.selectedStyle = value;
        }
        private C1.Framework.Style todayStyle;
        internal C1.Framework.Style GetTodayStyle()
        {
            return this.todayStyle;
        }
        internal void SetTodayStyle(C1.Framework.Style value)
        {
            this.todayStyle = value;
        }
        private C1.Framework.Style selectedDayStyle;
        internal C1.Framework.Style GetSelectedDayStyle()
        {
            return this.selectedDayStyle;
        }
        internal void SetSelectedDayStyle(C1.Framework.Style value)
        {
            this.selectedDayStyle = value;
        }
        private C1.Framework.Style headerStyle;
        internal C1.Framework.Style GetHeaderStyle()
        {
            return this.headerStyle;
        }
        internal void SetHeaderStyle(C1.Framework.Style value)
        {
            this.headerStyle = value;
        }
        private C1.Framework.Style dayHeaderStyle;
        internal C1.Framework.Style GetDayHeaderStyle()
        {
            return this.dayHeaderStyle;
        }
        internal void SetDayHeaderStyle(C1.Framework.Style value)
        {
            this.dayHeaderStyle = value;
        }

        private C1.Framework.Style todayHeaderStyle;
        /// <summary>
        /// Built once from a clone of the schedule's today-header style, so later header changes
        /// don't reach it. It takes the header format, and its left, top and right borders are the
        /// larger of the two styles' widths while the bottom comes from the header alone; e.g.
        /// header 1,1,1,2 and today 2,0,1,0 give 2,1,1,2. A hot state, if present, gets the same
        /// border and edges so hovering doesn't change the outline.
        /// </summary>
        internal C1.Framework.Style GetTodayHeaderStyle()
        {
            if (this.todayHeaderStyle == null)
            {
                this.todayHeaderStyle = this.ScheduleStyles.TodayHeader.Clone();
                this.todayHeaderStyle.Format = this.GetHeaderStyle().Format;
                C1.Framework.Thickness border = this.GetHeaderStyle().Border;
                this.todayHeaderStyle.Border = new C1.Framework.Thickness(Math.Max(border.Left, this.todayHeaderStyle.Border.Left), Math.Max(border.Top, this.todayHeaderStyle.Border.Top), Math.Max(border.Right, this.todayHeaderStyle.Border.Right), border.Bottom);
                if (this.todayHeaderStyle.Hot != null)
                {
                    this.todayHeaderStyle.Hot.Border = this.todayHeaderStyle.Border;
                    this.todayHeaderStyle.Hot.BorderEdges = this.todayHeaderStyle.BorderEdges;
                }
            }
            return this.todayHeaderStyle;
        }
        /// <summary>
        /// When the day header's back color differs from the header's, a separate copy of the
        /// today-header style is returned with the day header's colors, leaving the cached style
        /// untouched; otherwise the cached instance itself is returned, so callers shouldn't modify
        /// it.
        /// </summary>
        internal C1.Framework.Style ResolveHeaderStyle()
        {
            if (this.GetDayHeaderStyle().BackColor != this.GetHeaderStyle().BackColor)
            {
                C1.Framework.Style style = this.GetTodayHeaderStyle().Clone();
                style.BackColor = this.GetDayHeaderStyle().BackColor;
                style.ForeColor = this.GetDayHeaderStyle().ForeColor;
                return style;
            }
            return this.GetTodayHeaderStyle();
        }

		//============================================================================
		// construction
		internal DayRowBase(ViewBase host, CalendarInfo calendarInfo, DateTime date, int columns, int rows, ScheduleGroupItem groupItem)
            : base(host, columns + 1, rows + 2, groupItem)
		{
			// The base grid receives one more column and two more rows than asked for;
			// CheckRowsHeaderSize treats the second-to-last column as the days column.
			this.date = date;
			this.calendarInfo = calendarInfo;
			this.selectedDates = new System.Collections.Generic.List<DateTime>();
			// initialize header styles
			this.SetDayStyle(this.ScheduleStyles.GetDayStyle());
			// Selected and today styles start as clones of the day style, so edits to one don't
			// touch the others.
			this.SetSelectedStyle(this.GetDayStyle().Clone());
			this.SetTodayStyle(this.GetDayStyle().Clone());
			
			// set today border
			if (this.DisplaySettings.ShowTodayBorder)
			{
                // Left, right and bottom each become at least 1 and no thinner than either the
                // display setting or the style's own width; the top stays as it was. E.g. setting
                // 0,0,3,0 with style 1,1,1,1 gives left 1, top 1, right 3, bottom 1.
                C1.Framework.Thickness border = this.DisplaySettings.Today.Border;
				int left = Math.Max(Math.Max(1, border.Left), this.GetTodayStyle().Border.Left);
				int right = Math.Max(Math.Max(1, border.Right), this.GetTodayStyle().Border.Right);
				int bottom = Math.Max(Math.Max(1, border.Bottom), this.GetTodayStyle().Border.Bottom);
				this.GetTodayStyle().Border = new C1.Framework.Thickness(left, this.GetTodayStyle().Border.Top, right, bottom);
				this.GetTodayStyle().BorderColor = this.ScheduleStyles.GetTodayColor();
			}
			// Cloned after the today border is applied, so the selected-day style carries that
			// border too; a non-empty selected-day color then overrides the back color of both
			// selected styles.
			this.SetSelectedDayStyle(this.GetTodayStyle().Clone());

			// set selected day colors
			if (this.ScheduleStyles.SelectedDay != Color.Empty)
				this.GetSelectedStyle().BackColor = this.GetSelectedDayStyle().BackColor = this.ScheduleStyles.SelectedDay;

			// prepare day cell map and appointment panel
			this.m_DaySlotsStorage = new SortedList<System.DateTime, ViewCell>();
            // The appointment panel receives the same day-cell map that RefreshDayCells later
            // clears and refills.
            this.m_AppointmentsPanel = new AppointmentPanel(this.m_DaySlotsStorage, this.m_AppointmentItems);
		}
		// row index
		private int rowIndex;
        /// <summary>
        /// Index of the host row holding the day table; CheckRowsHeaderSize reads its height and
        /// GetDateTop its top.
        /// </summary>
        internal int GetRowIndex()
        {
            return this.rowIndex;
        }
        internal void SetRowIndex(int value)
        {
            this.rowIndex = value;
        }

		//============================================================================
		// base members implementation
		internal int GetRowCount()
		{
            return this.table.Rows.Count;
		}
		/// <summary>
		/// Divides the offset by the panel's row height, returning 0 for an empty table or zero
		/// height. In a WeekGroupView the row is rounded up to the next multiple of 3, e.g. offset
		/// 100 at height 20 gives row 5, raised to 6; the result is then clamped to the last row.
		/// </summary>
		int GetRowAtOffset(int offset)
		{
            if (this.table.Rows.Count < 1 || this.m_SchedulePanel.RowHeight == 0)
				return 0;
            int row = offset / this.m_SchedulePanel.RowHeight;
            if (this is WeekGroupView)
            {
                for (; row % 3 != 0; ++row)
                {
                }
            }
			return Math.Max(0, Math.Min(row, this.table.Rows.Count - 1));
		}
        internal override DateTime? GetLastSelectedDate()
        {
            if (this.selectedDates.Count > 0)
                return this.selectedDates[this.selectedDates.Count - 1];
            return null;
        }
        /// <summary>
        /// The zero-height check also guards the division in GetRowAtOffset; a row index past the
        /// host rows gives 0 as well.
        /// </summary>
        internal override int GetTopForOffset(int offset)
        {
            if (this.Rows.Count <= this.GetRowIndex() || this.m_SchedulePanel.RowHeight == 0)
                return 0;
            return this.table.Rows[this.GetRowAtOffset(offset)].Top;
        }
		/// <summary>
		/// The date is normalized by the calendar settings before the lookup. Without a label the
		/// negated top of the host row is returned, otherwise the top of the grid row that holds
		/// the label.
		/// </summary>
		internal int GetDateTop(System.DateTime day)
		{
			day = this.m_SchedulePanel.CalendarSettings.NormalizeDate(day);
			DateLabel label = this.FindDayElement(day);
			if (label == null)
				return -this.Rows[this.GetRowIndex()].Top;
			return label.GetParentOfType(typeof(C1.Framework.GridRow)).Top;
		}
		/// <summary>
		/// Returns MinValue when the view has no height or when the first cell of the row at the
		/// scroll offset holds no label; otherwise that label is marked dirty and its date
		/// returned. The view itself is marked dirty before the lookup.
		/// </summary>
		internal DateTime GetTopVisibleDate()
		{
			if (this.Height == 0)
				return DateTime.MinValue;
			this.SetDirty();
			int row = this.GetRowAtOffset(-this.m_SchedulePanel.GetHostControl().ScrollPosition.Y);
			C1.Framework.Element element = this.table[row, 0].Element;
			if (element != null && element.Children.Count > 0)
			{
				DateLabel label = (DateLabel)element.Children[0];
				if (label != null)
				{
					label.SetDirty(true);
					return label.GetCellDate();
				}
			}
			return DateTime.MinValue;
		}
		/// <summary>
		/// Only visible days that have a cell enter the map, each reset first. SortedList.Add
		/// throws on a duplicate key, so the visible days must be distinct.
		/// </summary>
		internal void RefreshDayCells()
		{ 
			// rebuild the day cell map
            this.m_DaySlotsStorage.Clear();
			foreach (DateTime day in this.m_SchedulePanel.VisibleDays)
			{
                DayCell cell = this.FindDayCell(day);
				if (cell != null)
				{
					cell.Reset();
					this.m_DaySlotsStorage.Add(day, cell);
				}
			}
		}
        /// <summary>
        /// Shift must be the only modifier, as the check is an exact match. With it the range
        /// covers both the current date and the clicked day, whichever is earlier; e.g. current
        /// date the 10th, click the 7th selects the 7th through the 10th. Otherwise a left click,
        /// or a right click outside the selected interval, selects just the clicked day, and a
        /// right click inside the interval keeps the selection.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            Point pt = this.m_SchedulePanel.ToViewPoint(e.Location);
            DateTime date = this.m_SchedulePanel.GetDateAt(pt);
            // A press off the day cells (a week tab, a header) selects nothing here.
            if (date == DateTime.MinValue)
            {
                base.OnMouseDown(e);
                return;
            }
            if (Control.ModifierKeys == Keys.Shift)
            {
                if (date >= this.ScheduleControl.CurrentDate)
                    SelectRange(this.ScheduleControl.CurrentDate, date.AddDays(+1));
                else
                    SelectRange(date, this.ScheduleControl.CurrentDate.AddDays(+1));
            }
            else if (e.Button == MouseButtons.Left || (e.Button == MouseButtons.Right && !this.ScheduleControl.SelectedInterval.Contains(date)))
            {
                SelectRange(date, date.AddDays(+1));
            }
            base.OnMouseDown(e);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            // Dragging with the left button extends from the anchor to the day under the pointer,
            // but only within this group, and not when the press started an appointment drag.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys != Keys.Shift && Group.IsSelected && !this.m_SchedulePanel.IsDragging)
            {
                Point pt = this.m_SchedulePanel.ToViewPoint(e.Location);
                ViewGroup group = this.m_SchedulePanel.GetGroupAt(pt);
                if (group != null && group == this)
                {
                    DateTime dt = this.m_SchedulePanel.GetDateAt(pt);
                    if (dt != DateTime.MinValue)
                    {
                        // The current date stays the anchor. For an earlier day the arguments
                        // arrive reversed; SelectRange swaps them and adds a day to the anchor, so
                        // both ends are included.
                        if (dt >= this.ScheduleControl.CurrentDate)
                            SelectRange(this.ScheduleControl.CurrentDate, dt.AddDays(+1));
                        else
                            SelectRange(this.ScheduleControl.CurrentDate, dt);
                    }

                }

            }
            base.OnMouseUp(e);
        }
        
        // set date selection in DateTime terms to allow silent date navigation
        internal void SelectRange(System.DateTime start, System.DateTime end)
        {
            // The end is exclusive. Any previous selection is dropped first, so the dates list
            // holds only this range.
            this.ClearSelection();
            DateTime dtimeStart, dtimeEnd;
            // normalize and check dates
            if (end <= start)
            {
                // A reversed or empty range is swapped and the old start kept by adding a day;
                // e.g. start the 12th, end the 9th becomes the 9th to the 13th.
                dtimeStart = end;
                dtimeEnd = start.AddDays(+1);
            }
            else
            {
                dtimeStart = start;
                dtimeEnd = end;
            }
            if (dtimeStart < this.ScheduleControl.CalendarInfo.FirstDate)
            {
                // Clamping to the calendar's first date or last time keeps at least one day, and
                // start and end are updated so the interval sent to the control matches the
                // clamped range.
                dtimeStart = this.ScheduleControl.CalendarInfo.FirstDate;
                if (dtimeEnd <= dtimeStart)
                    dtimeEnd = dtimeStart.AddDays(+1);
                start = dtimeStart;
                end = dtimeEnd;
            }
            if (dtimeEnd > this.ScheduleControl.CalendarInfo.LastTime)
            {
                dtimeEnd = this.ScheduleControl.CalendarInfo.LastTime;
                if (dtimeStart >= dtimeEnd)
                    dtimeStart = dtimeEnd.AddDays(-1);
                start = dtimeStart;
                end = dtimeEnd;
            }

            // select headers
            while (dtimeStart < dtimeEnd)
            {
                // Only days that have a cell are recorded and marked, with the label restyled when
                // found. If no day in the range has a cell, the control's interval is left
                // unchanged.
                DateLabel label = FindDayElement(dtimeStart);
                DayCell cell = FindDayCell(dtimeStart);
                if (cell != null)
                {
                    selectedDates.Add(dtimeStart);
                    cell.Selected = true;
                    if (label != null)
                        label.SetSelectedStyle(true);
                }
                dtimeStart = dtimeStart.AddDays(+1);
            }

            // set selection
            if (selectedDates.Count > 0)
                ScheduleControl.SetSelectionInterval(start, end);
        }
        /// <summary>
        /// Subclasses map a date to its day cell and its label; either may come back null, and
        /// every caller here checks for that.
        /// </summary>
        abstract protected DayCell FindDayCell(System.DateTime day);
        abstract protected DateLabel FindDayElement(System.DateTime day);
        /// <summary>
        /// Each recorded day is looked up again, unmarked, and removed from the front until the
        /// list is empty.
        /// </summary>
        internal override void ClearSelection()
        {
            while (selectedDates.Count > 0)
            { 
                DateTime dateTime = selectedDates[0];
                DateLabel label = FindDayElement(dateTime);
                DayCell cell = FindDayCell(dateTime);
                if (cell != null)
                {
                    cell.Selected = false;
                    if (label != null)
                        label.SetSelectedStyle(false);
                }
                selectedDates.RemoveAt(0);
            }
        }
        
        // forward navigation in day cells by adjacent day
        protected void ExtendSelection(System.TimeSpan step)
        {
            // With Shift the current date stays the anchor and the selection end moves by the
            // step. An end landing on the anchor moves one more day in the step's direction, and
            // crossing below the anchor takes one more day back, because SelectRange adds a day to
            // the anchor for reversed ranges. E.g. anchor the 10th, end the 11th, step back a day:
            // end becomes the 9th, selecting the 9th and 10th.
            if ((Control.ModifierKeys & Keys.Shift) != 0)
            {
                DateTime anchor = this.ScheduleControl.CurrentDate;
                DateTime end = this.ScheduleControl.SelectionEnd.Add(step);
                if (end == anchor)
                    end = ((step.Ticks > 0) ? end.AddDays(+1) : end.AddDays(-1));
                else if (end < anchor && anchor <= this.ScheduleControl.SelectionEnd)
                    end = end.AddDays(-1);
                SelectRange(anchor, end);
            }
            else
            {
                // silent day navigation
                DateTime day = this.ScheduleControl.CurrentDate.Add(step);
                SelectRange(day, day.AddDays(+1));
            }
        }
		
		//============================================================================
		// 
		internal override void LayoutAppointments()
		{
			// skip while appointments are being updated
			if (this.m_SchedulePanel.IsUpdating() || this.m_DaySlotsStorage.Count == 0)
				return;
			// The pending flag is cleared only after both checks pass.
			this.SetLayoutPending(false);

			// reset appointment offsets, then group day cells by appointment
			foreach (AppointmentElement element in this.m_AppointmentItems)
				this.m_AppointmentsPanel.ResetOffset(element);
            // Appointment offsets are reset before CellGroup.Fill groups the day-cell map into the
            // cells each appointment covers.
            var groups = new System.Collections.Generic.Dictionary<C1.MisaVia.Appointment, CellGroup>();
			CellGroup.Fill(this, CellKind.Day, ref this.m_DaySlotsStorage, ref groups);
			PositionAppointments(groups);
			// update slots
			base.UpdateSlots();
			// Slots are updated after positioning, then the view is marked dirty.
			this.SetDirty(true);
        }
        /// <summary>
        /// Skipped while the view has no height. For each element with a group, only the first
        /// unbroken run of cells containing it sets its horizontal extent. In right-to-left layout
        /// the run's ends are swapped before the left and right edges are taken.
        /// </summary>
        private void PositionAppointments(System.Collections.Generic.Dictionary<C1.MisaVia.Appointment, CellGroup> groups)
        {
            if (this.Bounds.Height == 0)
                return;

            bool rightToLeft = this.RightToLeft;

            for (int index = 0; index < this.m_AppointmentItems.Count; index++)
            {
                AppointmentElement element = this.m_AppointmentItems[index];
                var appointment = element.Appointment;
                if (groups.ContainsKey(appointment))
                {
                    ViewCell first = null;
                    ViewCell last = null;
                    foreach (ViewCell cell in groups[appointment])
                    {
                        if (cell.ContainsItem(element))
                        {
                            if (first == null)
                            {
                                first = cell;
                            }
                            last = cell;
                        }
                        else if (first != null)
                            break;
                    }
                    if (first != null)
                    {
                        if (rightToLeft)
                        {
                            ViewCell swap = first;
                            first = last;
                            last = swap;
                        }
                        var row = first.GetParentOfType(typeof(GridRow)) as GridRow;
                        int left = GetCellLeft(first);
                        int right = GetCellLeft(last) + last.Width;

                        element.Left = left;
                        element.Width = right - left;

                        // Elements stack by level: level 2 at height 18 starts 36 pixels down,
                        // plus the row top and the first cell's top when a grid row is found.
                        int height = this.m_SchedulePanel.AppointmentHeight;
                        element.Top = height * element.Level;
                        if (row != null)
                            element.Top += row.Top + GetCellTop(first);

                        element.Height = height;
                        element.SetDirty(true);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the Left of the nearest enclosing dock panel, if any, to the cell's own Left; only
        /// that one level is added.
        /// </summary>
        private static int GetCellLeft(ViewCell cell)
        {
            int result = cell.Left;
            var panel = cell.GetParentOfType(typeof(DockPanel)) as DockPanel;
            if (panel != null)
            {
                result += panel.Left;
            }
            return result;
        }
        /// <summary>
        /// Same as GetCellLeft, for the vertical position.
        /// </summary>
        private static int GetCellTop(ViewCell cell)
        {
            int result = cell.Top;
            var panel = cell.GetParentOfType(typeof(DockPanel)) as DockPanel;
            if (panel != null)
            {
                result += panel.Top;
            }
            return result;
        }

		/// <summary>
		/// A piece ends where its grid row ends, or where the next day lies below the last one in a shared box.
		/// </summary>
		internal override DateTime GetPieceEnd(DateTime start, DateTime end)
		{
			// Walks from the day after start; a break comes at the first day whose cell has a
			// different grandparent from the previous cell, or the same parent. Days without a
			// cell keep the previous cell. With no cell for start, or no break, end is returned.
			DayCell cell = FindDayCell(start);
			for (DateTime d = start.Date.AddDays(1); cell != null && d < end; d = d.AddDays(1))
			{
				DayCell next = FindDayCell(d);
				if (next != null && (next.Parent.Parent != cell.Parent.Parent || next.Parent == cell.Parent))
					return d;
				cell = next ?? cell;
			}
			return end;
		}

		/// <summary>
		/// A moved appointment is cut into pieces again: the first of its elements takes the first piece, the others go.
		/// </summary>
		internal override void MoveAppointment(AppointmentElement element)
		{
			// Called for each element of the appointment; the first call made them all again.
			if (!m_AppointmentItems.Contains(element))
				return;
			// Sibling elements of the same appointment are deleted before the base move, so only
			// this element remains.
			foreach (AppointmentElement e in m_AppointmentItems.FindAll(i => i.Appointment == element.Appointment && i != element))
				DeleteAppointmentItem(e);
			base.MoveAppointment(element);
		}

		/// <summary>
		/// Finds the day cell under a point in the day grid's coordinates; a day label gives its cell.
		/// </summary>
		protected Element HitTestChildren(Point pt)
		{
			// A hit on a label is turned into its day cell, which may be null if the subclass
			// finds none for that date.
			Element el = HitTestCell(table, pt);
			return el is DateLabel ? FindDayCell(((DateLabel)el).GetCellDate()) : el;
		}

		/// <summary>
		/// The days column takes the width the other columns leave, the day grid the height of its row.
		/// </summary>
		internal override void CheckRowsHeaderSize()
		{
			// Column c, the second-to-last, gets the view width minus every other column, floored
			// at 0; e.g. width 500 with other columns of 40 and 20 leaves 440.
			int c = Columns.Count - 2, w = Width;
			for (int i = 0; i < Columns.Count; i++)
				if (i != c)
					w -= Columns[i].Width;
			Columns[c].Width = Math.Max(0, w);
			table.Height = Rows[GetRowIndex()].Height;
		}

		/// <summary>
		/// Fits the grid, lays out the days shown at the host's scroll position, then places the appointments over them.
		/// </summary>
		protected override void LayoutChildren(Graphics g)
		{
			// The scroll position is stored first for RestorePosition. Column widths are fixed
			// before the base lays out the children, and appointments are placed last, over the
			// laid-out cells.
			scrollY = m_SchedulePanel.GetHostControl().ScrollPosition.Y;
			CheckRowsHeaderSize();
			base.LayoutChildren(g);
			LayoutAppointments();
		}

		/// <summary>
		/// After a scroll the days that came into view get laid out.
		/// </summary>
		internal override void RestorePosition()
		{
			// Any change of position since the last layout marks the view dirty; an unchanged
			// position does nothing.
			if (scrollY != m_SchedulePanel.GetHostControl().ScrollPosition.Y)
				SetDirty();
		}
	}
}
