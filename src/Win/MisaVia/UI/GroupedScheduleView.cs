/*
 * Shows one DayTimelineView column per visible schedule group item, side by side. All the columns
 * share one time ruler and one list of visible days, and the days are chosen by Day, WorkWeek or
 * Week mode. RebuildLayout creates the ruler and the columns. Layout then sizes rows and columns
 * in CalculateLayout and places them in LayoutChildren. Two vertical scroll bars drive every
 * column at once: groupScrollBar moves the all-day header area, and the main scrollBar moves the
 * time slots together with the ruler. The appointment overrides keep starts and ends inside the
 * ruler's range, step appointments across visible days, and turn drags into timed, all-day or
 * cross-group moves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using C1.MisaVia;

using C1.Framework;

namespace C1.Win.MisaVia.UI
{
   internal class GroupedScheduleView : ViewBase
   {
      #region Group Type Enum
      /// <summary>
      /// In Day mode the number of visible days is kept as it is, while WorkWeek and Week rebuild
      /// the visible days from a seven-day week in BuildVisibleDates.
      /// </summary>
      internal enum ViewMode
      {
         Day,
         WorkWeek,
         Week
      }
      #endregion //Group Type Enum
      #region Fields
      private ViewMode viewMode;
      /// <summary>
      /// When true, the all-day header gets a measured height and its own scroll bar; when false,
      /// that bar has zero height and HeaderHeight grows by 2 instead.
      /// </summary>
      private bool groupScrolling;
      private ScrollBarElement groupScrollBar;
      /// <summary>
      /// A value of -1 means the measured all-day height is used; any other value replaces it in
      /// CalculateLayout, which still caps it at a third of the available height.
      /// </summary>
      private int fixedGroupHeight = -1;
      #endregion // Fields 
      #region Instantiation & Disposing
      /// <summary>
      /// viewMode is set before NavigateToDate because BuildVisibleDates reads it to decide whether
      /// to snap to a week.
      /// </summary>
      internal GroupedScheduleView(ScheduleEngine control, CalendarInfo calendar, DateTime date, ViewMode mode) : base(control, calendar)
      {
         this.groupScrolling = control.ShowAllDayArea;

         this.viewMode = mode;
         this.NavigateToDate(date, false);
      }

      /// <summary>
      /// dates must hold at least one entry, since dates[0] becomes the first date;
      /// RebuildLayout(false) keeps these days instead of recomputing them.
      /// </summary>
      internal GroupedScheduleView(ScheduleEngine control, CalendarInfo calendar, DateTime[] dates) : base(control, calendar)
      {
         this.VisibleDays = new List<DateTime>(dates);

         this.groupScrolling = control.ShowAllDayArea;

         this.viewMode = ViewMode.Day;

         this.SetFirstDate(dates[0]);

         this.RebuildLayout(false);
      }
      #endregion //Instantiation & Disposing 

      #region Methods
      #region Internal Properties
      internal ViewMode GetViewMode()
      {
         return this.viewMode;
      }

      /// <summary>
      /// Clearing VisibleDays stops NavigateToDate from returning early in a week mode, so the days
      /// are always rebuilt for the new mode around the schedule's current date.
      /// </summary>
      internal void SetViewMode(ViewMode mode)
      {
         if (this.viewMode != mode)
         {
            this.viewMode = mode;
            this.VisibleDays = null;
            this.NavigateToDate(this.GetSchedule().CurrentDate, false);
         }
      }


      internal bool GetGroupScrolling()
      {
         return this.groupScrolling;
      }

      /// <summary>
      /// A change rebuilds the layout with new dates, because the all-day row and both scroll bars
      /// are sized differently in each setting.
      /// </summary>
      internal void SetGroupScrolling(bool value)
      {
         if (this.groupScrolling != value)
         {
            this.groupScrolling = value;
            this.RebuildLayout(true);
         }
      }

      #endregion // Internal Properties

      #region Internal Methods

      /// <summary>
      /// With working time on, the range ends at the last day's end of working hours: LastDate
      /// Friday 00:00 with EndDayTime 17:00 gives Friday 17:00.
      /// </summary>
      protected override DateTime GetEndOfRange()
      {
         if (this.GetHostControl().IsWorkingTime)
            return this.LastDate.Add(CalendarSettings.EndDayTime);
         else
            return base.GetEndOfRange();
      }

      protected override DateTime AdjustAppointmentStart(C1.MisaVia.Appointment appointment, DateTime start)
		{
			if (appointment.Duration.TotalHours < 24.0)
			{
				TimeSpan timeOfDay = start.TimeOfDay;
				// The second-to-last ruler date is the start of the last time slot; a
				// shorter-than-a-day appointment starting later than that slot, for example at
				// 18:00 with a 16:30 last slot, is moved back to 16:30 on the same date.
				DateTime dateTime = ruler.GetDates()[ruler.GetDates().Count - 2];
				if (timeOfDay > dateTime.TimeOfDay)
				{
					dateTime = start.Date;
					start = dateTime.Add(ruler.GetDates()[ruler.GetDates().Count - 2].TimeOfDay);
				}
			}
			return base.AdjustAppointmentStart(appointment, start);
		}

		/// <summary>
		/// Appointments shorter than a day are kept on their start date and at least one TimeScale
		/// long. Longer ones are capped at the day after LastDate, with all-day events capped only once
		/// they pass GetEndOfRange().
		/// </summary>
		protected override DateTime ClampAppointmentEnd(C1.MisaVia.Appointment appointment, DateTime start, DateTime end)
		{
			// Example: a start of 23:00 with an end of 01:00 the next day gives an end of
			// midnight; with a 30-minute TimeScale, a 10-minute appointment grows to 30 minutes.
			if (appointment.Duration.TotalHours < 24.0)
			{
				if (end.Date != start.Date)
				{
					end = start.Date.AddDays(1.0);
				}
				if (end.Subtract(start) < CalendarSettings.TimeScale)
				{
					end = start.Add(CalendarSettings.TimeScale);
				}
			}
			else
			{
				// All-day events are compared with GetEndOfRange, which with working time can be
				// earlier than midnight after LastDate, so they are capped sooner than timed ones.
				if (appointment.AllDayEvent && end > this.GetEndOfRange())
				{
					return this.LastDate.AddDays(1.0);
				}
				if (!appointment.AllDayEvent && end > this.LastDate.AddDays(1.0))
				{
					return this.LastDate.AddDays(1.0);
				}
			}
			return base.ClampAppointmentEnd(appointment, start, end);
		}

		internal override void RefreshColumns()
		{
			// The columns are rebuilt first, then each group places its appointments again in
			// them.
			base.RefreshColumns();
			foreach (ViewGroup child in this.GetGroups())
				child.LayoutAppointments();

		}

      internal override void SetDates(DateTime[] dates)
      {
         // Day mode is forced first, so NavigateToDate and BuildVisibleDates here treat the given
         // dates as a plain day list instead of snapping to a week.
         this.viewMode = ViewMode.Day;
         base.SetDates(dates);
      }

      internal override void NavigateToDate(DateTime date, bool update)
      {
         // In a week mode, going to a date that is already visible keeps the current days; Day
         // mode always passes the call on.
         if (this.VisibleDays != null && this.GetViewMode() != ViewMode.Day && this.VisibleDays.Contains(date.Date))
            return;
         base.NavigateToDate(date, update);
      }

      protected internal override void BuildVisibleDates(DateTime date)
      {
         date = date.Date;
         // Dates past the calendar's last time are pulled back to its last date.
         if (date > CalendarSettings.LastTime)
            date = CalendarSettings.LastDate;
         List<DateTime> values = new List<DateTime>();
         int dayCount = this.GetDayCount();
         if (this.GetViewMode() != ViewMode.Day)
         {
            // Week modes always start from the seven days beginning at CalendarSettings.GetWeekStartDate(date) and then
            // drop days from that set.
            date = CalendarSettings.GetWeekStartDate(date);
            for (int index = 0; index < 7; ++index)
               values.Add(date.AddDays(index));

            // Days are removed from the end backwards so the remaining indexes stay valid; if no
            // day passes IsWorkingDay, the week is filtered again using only the WorkDays days of
            // the week.
            if (!CalendarSettings.NoWorkingDays && this.GetViewMode() == ViewMode.WorkWeek)
            {
               List<DateTime> weekDays = new List<DateTime>(values);
               for (int index = 6; index >= 0; --index)
               {
                  if (!CalendarSettings.IsWorkingDay(values[index]))
                     values.RemoveAt(index);
               }
               if (values.Count == 0)
               {
                  values = weekDays;
                  for (int index = 6; index >= 0; --index)
                  {
                     if (!CalendarSettings.WorkDays.Contains(values[index].DayOfWeek))
                        values.RemoveAt(index);
                  }
               }
            }
         }
         else if (this.GetHostControl().IsWorkingTime && !CalendarSettings.NoWorkingDays && dayCount > 0)
         {
            // Day mode with working time walks dayCount working days. Example: visible Mon–Wed,
            // and going back 7 days starts from the previous Wednesday with step -1. It collects
            // Wed, Tue, Mon, and the sort below puts them in order.
            int dayOffset = (int)date.Subtract(this.VisibleDays[0]).TotalDays;
            date = ((dayOffset < 0 ? this.VisibleDays[dayCount - 1] : this.VisibleDays[0]).AddDays(dayOffset));
            int step = dayOffset < 0 ? -1 : 1;
            for (int index = 0; index < dayCount; ++index)
            {
               while (!CalendarSettings.IsWorkingDay(date))
                  date = date.AddDays(step);
               values.Add(date);
               date = date.AddDays(step);
            }
         }
         else
         {
            // Without working time, the days are consecutive from the date, at least one.
            int count = dayCount > 0 ? dayCount : 1;
            for (int index = 0; index < count; ++index)
               values.Add(date.AddDays(index));
         }
         // The sort is needed because the backward walk adds days in descending order.
         values.Sort();
         // VisibleDays is replaced only when the count or the first day changes, so an equal set
         // keeps the current list.
         if (dayCount != values.Count || this.VisibleDays[0] != values[0])
            this.VisibleDays = values;
         this.SetFirstDate(this.VisibleDays[0]);
      }

      internal override void RebuildLayout(bool rebuildDates)
      {
         base.ResetLayout();
         // Focus is recorded before the groups are cleared, so it can be given back to the
         // selected group's new view at the end.
         bool hasFocus = !this.GetSchedule().IsDesignMode && this.ContainsFocus;
         // Both scroll bars are created and hooked up once, on the first rebuild, and reused after
         // that.
         if (this.groupScrollBar == null)
         {
            this.groupScrollBar = new ScrollBarElement(false);
            this.groupScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            this.Children.Add(this.groupScrollBar);
            this.groupScrollBar.ValueChanged += new EventHandler(this.OnGroupScrollBarValueChanged);
         }
         if (scrollBar == null)
         {
            scrollBar = new ScrollBarElement(false);
            scrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            this.Children.Add(scrollBar);
            scrollBar.ValueChanged += new EventHandler(this.OnScrollBarValueChanged);
         }
         this.ApplyScrollBarStyles();

         this.ClearGroups();
         if (rebuildDates)
            this.BuildVisibleDates(this.FirstDate);
         // With no visible days the view keeps its scroll bars but gets no ruler or groups.
         if (this.GetDayCount() == 0)
            return;
         // A new ruler is made on every rebuild, and each visible group item gets a
         // DayTimelineView over the same days and ruler.
         this.ruler = ScheduleViewBase.Create(this);
         this.Children.Add(this.ruler);
         foreach (ScheduleGroupItem visibleGroupItem in this.GetSchedule().VisibleGroupItems)
            this.GetGroups().Add(new DayTimelineView(this, this.VisibleDays, this.ruler, visibleGroupItem));
         // The ruler applies its layout here only when today is among the visible days.
         if (this.VisibleDays.Contains(DateTime.Today))
            this.ruler.ApplyLayout();
         base.RebuildLayout(rebuildDates);
         if (!hasFocus)
            return;
         foreach (ViewGroup child in this.GetGroups())
         {
            if (child.Group.IsSelected)
            {
               child.Focus();
               break;
            }
         }
      }

      private void CalculateLayout(Graphics graphics)
      {
         if (this.GetDayCount() == 0)
            return;
         // headerHeight comes from the first column's top row, and HeaderHeight from a sample
         // string measured in the day-name style plus padding and 2.
         int headerHeight = this.GetGroups()[0].Rows[0].Height;
         Size size = new TextElement(this.GetStyles().DayViewDayName).Measure(graphics, "12D");
          Thickness padding = this.GetStyles().DayViewDayName.Padding;
          this.HeaderHeight = size.Height + padding.Height + 2;

         int allDayHeight = 0;
         // The all-day height is the largest of BaseRowHeight and every column's measured tallest
         // cell.
         if (this.groupScrolling)
         {
            allDayHeight = GroupedScheduleView.BaseRowHeight;
            foreach (ViewGroup child in this.GetGroups())
            {
               int cellHeight = ((DayTimelineView)child).MeasureMaxCellHeight(allDayHeight);
               if (cellHeight > allDayHeight)
                  allDayHeight = cellHeight;
            }
         }
         else
            this.HeaderHeight += 2;
         int allDayAreaHeight = this.fixedGroupHeight == -1 ? allDayHeight : this.fixedGroupHeight;
         int availableHeight = ((Control)this.GetHostControl()).ClientSize.Height - headerHeight - this.HeaderHeight;
         // Example: client height 600, top row 30 and HeaderHeight 24 give 546 available; the
         // all-day area is capped at 182. A measured 250 then leaves 68 for
         // groupScrollBar.Maximum.
         if (allDayAreaHeight > availableHeight / 3)
            allDayAreaHeight = availableHeight / 3;
         int timeAreaHeight = availableHeight - allDayAreaHeight;
         // The slot height starts at the ruler's slot width and is raised so the slots fill the
         // time area; for example, 364 pixels over 24 slots gives at least 15.
         this.SlotRowHeight = this.ruler.GetSlotWidth();
         int slotCount = this.ruler.GetDates().Count - 1;
         int minSlotHeight = timeAreaHeight / slotCount;
         if (this.SlotRowHeight < minSlotHeight)
            this.SlotRowHeight = minSlotHeight;
         int totalHeight = Math.Max(this.SlotRowHeight * slotCount, timeAreaHeight);
         if (this.groupScrolling)
         {
            // The group bar spans the top row, the header and the all-day area, and the main bar
            // takes the rest of the height; each Maximum is the content height minus the visible
            // height.
            this.groupScrollBar.Height = headerHeight + this.HeaderHeight + allDayAreaHeight;
            this.groupScrollBar.Maximum = allDayHeight - allDayAreaHeight;
            this.groupScrollBar.Enabled = this.groupScrollBar.Maximum > 0;
            this.groupScrollBar.SmallChange = this.SlotRowHeight;

            scrollBar.Height = this.Height - this.groupScrollBar.Height;
            scrollBar.Maximum = totalHeight - scrollBar.Height;
         }
         else
         {
            // Without group scrolling the group bar collapses, and the main bar's range also
            // covers HeaderHeight.
            this.groupScrollBar.Height = 0;
            scrollBar.Height = this.Height;
            scrollBar.Maximum = totalHeight - scrollBar.Height + this.HeaderHeight;
         }
         scrollBar.SmallChange = this.SlotRowHeight;
         scrollBar.Enabled = scrollBar.Maximum > 0;

         int dayViewSplitterWidth = this.GetGroupSpacing();
         int remainingWidth = ((Control)this.GetHostControl()).ClientSize.Width - this.ruler.Width - scrollBar.Width;
         // Adding one spacing before dividing makes room for the n-1 gaps between n columns: 900
         // wide, spacing 4 and 3 groups give (904)/3-4 = 297.
         int columnWidth = (remainingWidth + dayViewSplitterWidth) / this.GetGroups().Count - dayViewSplitterWidth;
         if (columnWidth <= 0 || this.SlotRowHeight <= 0)
            return;
         foreach (DayTimelineView child in this.GetGroups())
         {
            // The last column takes the leftover width: after two columns of 297 plus spacing, 298
            // remain, so the third column is 298 wide.
            if (remainingWidth > columnWidth && (remainingWidth - columnWidth < columnWidth))
               columnWidth = remainingWidth;
            if (child.Width != columnWidth)
            {
               child.Resize(columnWidth, -1, 0);
               child.ResizeColumns(columnWidth);
            }
            remainingWidth -= columnWidth + dayViewSplitterWidth;

            child.Rows[1].Height = this.HeaderHeight;

            child.ApplyRowHeights(allDayAreaHeight, allDayHeight);
            child.ResizeRows(totalHeight);
         }
         // The ruler's top row matches the top row, header and all-day area of the columns, so its
         // slots line up with theirs.
         this.ruler.Rows[0].Height = headerHeight + this.HeaderHeight + allDayAreaHeight;
         this.ruler.SetContentSize(totalHeight);
      }

      protected override void MoveAppointmentBefore(C1.MisaVia.Appointment appointment)
      {
         // The scan goes from the last visible day backwards. The first day not after the target
         // is used, and the target moves onto it with its time of day kept. For example, with Mon,
         // Tue, Thu and Fri visible, Thu 9:00 moves to Tue 9:00.
         DateTime target = appointment.Start.AddDays(-1.0);
         for (int index = this.GetDayCount() - 1; index >= 0; --index)
         {
            if (this.VisibleDays[index] <= target.Date)
            {
               if (this.VisibleDays[index] < target.Date)
               {
                  int days = (int)(this.VisibleDays[index] - target.Date).TotalDays;
                  target = target.AddDays(days);
               }
               // When IsWorkingTime is false, the first visible day at or before the target is accepted.
               // Otherwise the search goes on until the target is an actual visible day.
               if (!this.GetHostControl().IsWorkingTime || this.VisibleDays.Contains(target.Date))
                  break;
               target = target.AddDays(-1.0);
            }
         }
         // If the target date is not visible, the appointment stays where it is.
         if (!this.VisibleDays.Contains(target.Date))
            return;
         appointment.Start = target;
      }

      protected override void MoveAppointmentAfter(C1.MisaVia.Appointment appointment)
      {
         // This mirrors MoveAppointmentBefore: the scan goes forward to the first visible day on
         // or after the day after the start, and the target moves onto it.
         DateTime target = appointment.Start.AddDays(1.0);
         for (int index = 0; index < this.GetDayCount(); ++index)
         {
            if (this.VisibleDays[index] >= target.Date)
            {
               if (this.VisibleDays[index] > target.Date)
               {
                  int days = (int)(this.VisibleDays[index] - target.Date).TotalDays;
                  target = target.AddDays(days);
               }
               if (!this.GetHostControl().IsWorkingTime || this.VisibleDays.Contains(target.Date))
                  break;
               target = target.AddDays(1.0);
            }
         }
         if (!this.VisibleDays.Contains(target.Date))
            return;
         appointment.Start = target;
      }

		protected override void MoveAppointmentToPrevious(C1.MisaVia.Appointment appointment)
		{
			// All-day events step by visible day; other appointments step by one TimeScale.
			if (appointment.AllDayEvent)
			{
				this.MoveAppointmentBefore(appointment);
				return;
			}
			this.ShiftAppointment(appointment, CalendarSettings.TimeScale.Negate());
		}

		protected override void MoveAppointmentToNext(C1.MisaVia.Appointment appointment)
		{
			if (appointment.AllDayEvent)
			{
				this.MoveAppointmentAfter(appointment);
				return;
			}
			this.ShiftAppointment(appointment, CalendarSettings.TimeScale);
		}

		private void ShiftAppointment(C1.MisaVia.Appointment appointment, TimeSpan offset)
		{
			DateTime newStart = appointment.Start.Add(offset);
			DateTime newEnd = appointment.End.Add(offset);
			// A ruler end time of midnight counts as the whole day. The shift is applied only if
			// the new span still overlaps the ruler's hours on some visible day. With hours
			// 8:00–17:00, moving 16:30–17:00 to 17:00–17:30 is refused.
			TimeSpan timeOfDay = this.ruler.LastDate().TimeOfDay;
			if (timeOfDay == TimeSpan.Zero)
			{
				timeOfDay = TimeSpan.FromDays(1.0);
			}
			foreach (DateTime day in this.VisibleDays)
			{
				if (!(newStart >= day.Add(timeOfDay)) && !(newEnd <= day.Add(this.ruler.FirstDate().TimeOfDay)))
				{
					appointment.Start = newStart;
					// After a shift is accepted, the first column scrolls to the new start.
					this.GetGroups()[0].ScrollToDate(newStart);
					return;
				}
			}
		}

      protected override bool ApplyDragPosition(AppointmentElement element, Point location, DateTime time)
      {
         // The drop time is kept at least one TimeScale before the end of the range.
         if (time >= this.GetEndOfRange())
            time = this.GetEndOfRange().Add(CalendarSettings.TimeScale.Negate());
         // A time whose date is the day after DateTime.MinValue takes its date from
         // LastAcceptedStart and keeps its own time of day.
         if (time.Date == DateTime.MinValue.AddDays(1.0))
            time = element.Appointment.LastAcceptedStart.Date.Add(time.TimeOfDay);
         bool changed = base.ApplyDragPosition(element, location, time);
         C1.MisaVia.Appointment appointment = element.Appointment;
         DateTime start = appointment.Start;
         bool allDayEvent = appointment.AllDayEvent;
         TimeSpan duration = appointment.Duration;
         TimeSpan lastAcceptedDuration = appointment.LastAcceptedDuration;
         DateTime dragStart = appointment.DragStartValue;
         if (dragStart == DateTime.MinValue)
            dragStart = element.StartTime;
         // Below the scroll origin the appointment becomes timed. One that was a day or longer is
         // reset to one TimeScale at the pointer time; a shorter one moves by how far the pointer
         // has moved since the drag started.
         if (location.Y > this.GetScrollOrigin().Y)
         {
            appointment.AllDayEvent = false;
            if (lastAcceptedDuration.TotalDays >= 1.0)
            {
               appointment.Duration = CalendarSettings.TimeScale;
               appointment.Start = time;
            }
            else
            {
               appointment.Start = appointment.LastAcceptedStart.Add(time.Subtract(dragStart));
            }
         }
         else if (element.ShowAtHeader)
         {
            // In the header, a single-day element becomes all-day at the pointer time when group
            // scrolling is on; otherwise it moves by the offset from the drag start.
            if (!element.IsMultiDay && this.groupScrolling)
            {
               appointment.Start = time;
               appointment.AllDayEvent = true;
            }
            else if (appointment.AllDayEvent)
            {
               appointment.Start = appointment.LastAcceptedStart.Date.Add(time.Subtract(dragStart.Date));
            }
            else
            {
               appointment.Start = appointment.LastAcceptedStart.Add(time.Subtract(dragStart));
            }
         }
         else
         {
            // A left-button drag of an element not in dragElements goes to the group under the mouse through
            // MoveAppointmentToGroup, and this method then reports no change.
            if (MouseButtons.Left == Control.MouseButtons && !dragElements.Contains(element))
            {
               element.Detach();
               BaseObject dstObject = null;
               ViewGroup targetGroup = this.GetGroupAt(location);
               if (targetGroup != null)
               {
                  dstObject = targetGroup.GetOwner();
               }
               this.MoveAppointmentToGroup(element.Appointment, dstObject);
               return false;
            }
            // The start moves from LastAcceptedStart's date by the pointer time measured from the
            // drag start's date.
            appointment.Start = appointment.LastAcceptedStart.Date.Add(time.Subtract(dragStart.Date));
         }
         // The method reports a change if the base call did, or if the start, the all-day flag or
         // the duration changed.
         return changed || appointment.Start != start || allDayEvent != appointment.AllDayEvent || duration != appointment.Duration;
      }
      #endregion //Internal Methods
      #region UI - Virtualized
      #region UI - NonVirtualized

      internal override void ApplyScrollBarStyles()
      {
         base.ApplyScrollBarStyles();
         // The group bar gets the host's scroll bar styling in addition to the base styling.
         this.GetHostControl().ApplyScrollBarElementStyles(this.groupScrollBar, true);
      }

      #endregion

      #region Native UI

      protected override void LayoutChildren(Graphics g)
      {
         Rectangle contentBounds = base.ContentBounds;
         Point location = contentBounds.Location;
         int dayViewSplitterWidth = this.GetGroupSpacing();
         foreach (Element element in this.Children)
         {
            // Auto-sized children are laid out first with alignment turned off, so their sizes are
            // known before any positions are set.
            if (element.AutoSize)
            {
               element.SetFlags(Element.ElementFlags.DisableAlignment, true);
               element.Layout(g);
            }
         }
         // Right-to-left places the scroll bars at the left and the ruler at the right;
         // left-to-right reverses that. In both cases the main bar sits under the group bar at the
         // same X, and the trailing spacing is taken back.
         if (base.RightToLeft)
         {
            this.groupScrollBar.Location = location;
            scrollBar.Location = new Point(location.X, location.Y + this.groupScrollBar.Height);
            location.Offset(this.groupScrollBar.Width, 0);
            foreach (ViewGroup child in this.GetGroups())
            {
               child.Location = location;
               if (child.Width > 0)
                  location.Offset(child.Width + dayViewSplitterWidth, 0);
            }
            location.Offset(-dayViewSplitterWidth, 0);
            this.ruler.Location = location;
         }
         else
         {
            this.ruler.Location = location;
            if (this.ruler.Width > 0)
               location.Offset(this.ruler.Width, 0);
            foreach (ViewGroup child in this.GetGroups())
            {
               child.Location = location;
               if (child.Width > 0)
                  location.Offset(child.Width + dayViewSplitterWidth, 0);
            }
            location.Offset(-dayViewSplitterWidth, 0);
            this.groupScrollBar.Location = location;
            scrollBar.Location = new Point(location.X, location.Y + this.groupScrollBar.Height);
         }
         ((DayTimeRuler)this.ruler).SetCurrentTimeMarkerLeft(this.ruler.Left);
         // Appointments are placed, the ruler refreshes, and the appointments are placed again.
         // Then only dirty parts are laid out, and the initial scroll is applied last.
         foreach (ViewGroup child in this.GetGroups())
            ((DayTimelineView)child).LayoutAppointments();
         this.ruler.RefreshLayout();
         foreach (ViewGroup child in this.GetGroups())
            child.LayoutAppointments();
         if (this.ruler.IsDirty)
            this.ruler.Layout(g);
         foreach (ViewGroup child in this.GetGroups())
         {
            if (child.IsDirty)
            {
               child.Layout(g);
               ((DayTimelineView)child).SetBottomScrollY(this.GetMainScrollOffset());
            }
         }
         foreach (Element element in this.Children)
         {
            if (element.IsDirty)
               element.Layout(g);
         }
         base.ApplyInitialScroll();
      }

      public override void Layout(Graphics g)
      {
         // Nothing is laid out until groups exist; the view is first resized to the host's client
         // area, and CalculateLayout runs after PrepareLayout.
         if (this.GetGroups().Count == 0)
            return;
         if (base.Size.Equals(((Control)this.GetHostControl()).ClientSize) == false)
            base.SizeToContent(g, false, ((Control)this.GetHostControl()).ClientSize);
         this.PrepareLayout(g);
         this.CalculateLayout(g);
         base.Layout(g);
      }

      public override Point GetScrollOrigin()
      {
         // The time area starts below the ruler's top row, which holds the header and the all-day
         // area.
         return new Point(0, this.ruler.Rows[0].Height);
      }

      public int GetScrollOffset()
      {
         // The offset is the negated bar value: a bar value of 68 gives -68, and the setter undoes
         // this.
         return -this.groupScrollBar.Value;
      }

      public void SetScrollOffset(int value)
      {
         this.groupScrollBar.Value = -value;
      }

      private void OnGroupScrollBarValueChanged(object sender, EventArgs e)
      {
         // Every column's header area scrolls together from the group bar.
         Point point = new Point(0, this.GetScrollOffset());
         foreach (ViewGroup child in this.GetGroups())
            ((DayTimelineView)child).SetHeaderScrollPosition(point);
      }

      private void OnScrollBarValueChanged(object sender, EventArgs e)
      {
         // The main bar moves every column's time area and the ruler by the same offset.
         Point point = new Point(0, this.GetMainScrollOffset());
         foreach (ViewGroup child in this.GetGroups())
            ((DayTimelineView)child).SetScrollPosition(point);
         this.ruler.ScrollTo(point);
      }

      internal override bool AutoScrollToMouse(MouseEventArgs args)
      {
         Rectangle scrollableRectangle = this.GetHostControl().ScrollableRectangle;
         Rectangle rectangle = scrollableRectangle;
         // A pointer within AppointmentHeight of the bottom moves the rectangle down, and one near
         // or above the top moves it up. Example: Y 100, height 300, AppointmentHeight 20 and a
         // pointer at 390 give Y 120, which passes an offset of -20.
         int scrollDistance = this.AppointmentHeight;
         if (args.Y >= rectangle.Bottom - scrollDistance)
            rectangle.Y += scrollDistance;
         if (args.Y < rectangle.Y)
            rectangle.Y = args.Y;
         else if (args.Y <= rectangle.Y + scrollDistance)
            rectangle.Y -= scrollDistance;
         if (rectangle == scrollableRectangle)
            return false;
         int offset = scrollableRectangle.Y - rectangle.Y;
         if (offset == 0)
            return false;
         base.OnScrollChanged(this.GetMainScrollOffset() + offset);
         this.RefreshColumns();
         return true;
      }

      internal override void ScrollToAppointment(C1.MisaVia.Appointment appointment)
      {
         // Timed appointments scroll the first column to their start. All-day and multi-day ones
         // scroll only when the group bar is visible, through the column that holds their first
         // element.
         if (!appointment.IsAllDayOrMultiDay)
         {
            this.GetGroups()[0].ScrollToDate(appointment.Start);
            return;
         }
         if (!this.groupScrollBar.Visible)
            return;
         List<AppointmentElement> elements = this.GetAppointmentElements(appointment);
         if (elements.Count <= 0)
            return;
         DayTimelineView view = elements[0].GetParentOfType(typeof(DayTimelineView)) as DayTimelineView;
         if (view == null)
            return;
         view.ScrollAppointmentIntoView(elements[0]);
      }

      #endregion
      #endregion //UI - Virtualized 
      #endregion //Methods 
      #region Static
      /// <summary>
      /// This is the smallest all-day height used when group scrolling is on; the field is static,
      /// so every instance shares it.
      /// </summary>
      internal static int BaseRowHeight = 50;
      #endregion //Static 
   }
}
