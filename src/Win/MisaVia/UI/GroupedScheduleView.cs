using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using C1.MisaVia;

using C1.Framework;
using C1.Win.MisaVia.UI;

namespace C1.Win.MisaVia.UI
{
   internal class GroupedScheduleView : global::ScheduleViewBase
   {
      #region Group Type Enum
      internal enum ViewMode
      {
         Day,
         WorkWeek,
         Week
      }
      #endregion //Group Type Enum
      #region Fields
      private ViewMode viewMode;
      private bool groupScrolling;
      private ScrollBarElement groupScrollBar;
      private int fixedGroupHeight = -1;
      #endregion // Fields 
      #region Instantiation & Disposing
      internal GroupedScheduleView(b control, v storage, DateTime date, ViewMode mode) : base(control, storage)
      {
         bool scrollGroups = control.m();
         this.groupScrolling = scrollGroups;

         this.viewMode = mode;
         this.NavigateToDate(date, false);
      }

      internal GroupedScheduleView(b control, v storage, DateTime[] dates) : base(control, storage)
      {
         this.a(dates);

         bool scrollGroups = control.m();
         this.groupScrolling = scrollGroups;

         this.viewMode = ViewMode.Day;

         ((g)this).a(dates[0]);

         this.RebuildColumns(false);
      }
      #endregion //Instantiation & Disposing 

      #region Methods
      #region Internal Properties
      internal ViewMode GetViewMode()
      {
         return this.viewMode;
      }

      internal void SetViewMode(ViewMode mode)
      {
         if (this.viewMode != mode)
         {
            this.viewMode = mode;
            this.VisibleDays = null;
            this.NavigateToDate(this.q().CurrentDate, false);
         }
      }


      internal bool GetGroupScrolling()
      {
         return this.groupScrolling;
      }

      internal void SetGroupScrolling(bool value)
      {
         if (this.groupScrolling != value)
         {
            this.groupScrolling = value;
            this.RebuildColumns(true);
         }
      }

      #endregion // Internal Properties

      #region Internal Methods

      protected override DateTime GetEndOfRange()
      {
         if (this.g())
            return this.n().Add(CalendarSettings.EndDayTime);
         else
            return base.GetEndOfRange();
      }

      /// <summary>
      /// For appointments shorter than a day, a start later than the time of the second-to-last
      /// ruler date is pulled back to that time on the same date, so the appointment begins inside
      /// the last visible slot instead of past the ruler.
      /// </summary>
      protected override DateTime AdjustAppointmentStart(C1.MisaVia.Appointment appointment, DateTime start)
		{
			if (appointment.Duration.TotalHours < 24.0)
			{
				TimeSpan timeOfDay = start.TimeOfDay;
				DateTime dateTime = ng.GetDates()[ng.GetDates().Count - 2];
				if (timeOfDay > dateTime.TimeOfDay)
				{
					dateTime = start.Date;
					start = dateTime.Add(ng.GetDates()[ng.GetDates().Count - 2].TimeOfDay);
				}
			}
			return base.AdjustAppointmentStart(appointment, start);
		}

		/// <summary>
		/// Appointments shorter than a day are kept on their start date and at least one TimeScale
		/// long. Longer ones are capped at the day after n(), with all-day events capped only once
		/// they pass GetEndOfRange().
		/// </summary>
		protected override DateTime ClampAppointmentEnd(C1.MisaVia.Appointment appointment, DateTime start, DateTime end)
		{
			if (appointment.Duration.TotalHours < 24.0)
			{
				if (end.Date != start.Date)
				{
					// An end on a later date becomes midnight after the start date, e.g. 22:00 to
					// 01:00 the next day becomes 22:00 to 24:00.
					end = start.Date.AddDays(1.0);
				}
				if (end.Subtract(start) < CalendarSettings.TimeScale)
				{
					// Keeps a dragged or resized appointment from shrinking below one slot. With a
					// 30-minute TimeScale, 10:00 to 10:10 becomes 10:00 to 10:30.
					end = start.Add(CalendarSettings.TimeScale);
				}
			}
			else
			{
				if (appointment.AllDayEvent && end > this.GetEndOfRange())
				{
					return this.n().AddDays(1.0);
				}
				if (!appointment.AllDayEvent && end > this.n().AddDays(1.0))
				{
					return this.n().AddDays(1.0);
				}
			}
			return base.ClampAppointmentEnd(appointment, start, end);
		}

		internal override void RefreshColumns()
		{
			base.RefreshColumns();
			foreach (h child in this.s())
				child.ax();

		}

      internal override void ResetDisplayDates(DateTime[] dates)
      {
         this.viewMode = ViewMode.Day;
         base.ResetDisplayDates(dates);
      }

      /// <summary>
      /// In WorkWeek and Week mode, navigating to a date that is already shown keeps the current
      /// dates, so the week does not get rebuilt.
      /// </summary>
      internal override void NavigateToDate(DateTime date, bool update)
      {
         if (this.VisibleDays != null && this.GetViewMode() != ViewMode.Day && this.VisibleDays.Contains(date.Date))
            return;
         base.NavigateToDate(date, update);
      }

      /// <summary>
      /// Fills VisibleDays for the current mode. Dates after CalendarSettings.LastTime are clamped
      /// to LastDate. VisibleDays is replaced only when the count or first date changes, so an
      /// unchanged list is left as it is.
      /// </summary>
      protected override void BuildDateList(DateTime date)
      {
         date = date.Date;
         if (date > CalendarSettings.LastTime)
            date = CalendarSettings.LastDate;
         List<DateTime> values = new List<DateTime>();
         int arrayLength = this.aq();
         if (this.GetViewMode() != ViewMode.Day)
         {
            // Week modes always start from the seven days beginning at DateHelper.e(date) and then
            // drop days from that set.
            date = DateHelper.e(date);
            for (int index = 0; index < 7; ++index)
               values.Add(date.AddDays(index));

            if (!CalendarSettings.NoWorkingDays && this.GetViewMode() == ViewMode.WorkWeek)
            {
               List<DateTime> list = new List<DateTime>(values);
               for (int index = 6; index >= 0; --index)
               {
                  if (!CalendarSettings.IsWorkingDay(values[index]))
                     values.RemoveAt(index);
               }
               // If no day of this week counts as a working day, for example when every day is an
               // exception, the view falls back to the plain WorkDays weekday list so the work
               // week is never empty.
               if (values.Count == 0)
               {
                  values = list;
                  for (int index = 6; index >= 0; --index)
                  {
                     if (!CalendarSettings.WorkDays.Contains(values[index].DayOfWeek))
                        values.RemoveAt(index);
                  }
               }
            }
         }
         else if (this.g() && !CalendarSettings.NoWorkingDays && arrayLength > 0)
         {
            TimeSpan timeSpan = date.Subtract(this.VisibleDays[0]);
            int dayOffset = (int)timeSpan.TotalDays;
            // Going backwards counts from the last visible day so the dates stay ordered after the
            // sort below.
            date = ((dayOffset < 0 ? this.VisibleDays[arrayLength - 1] : this.VisibleDays[0]).AddDays(dayOffset));
            int step = dayOffset < 0 ? -1 : 1;
            for (int index = 0; index < arrayLength; ++index)
            {
               while (!CalendarSettings.IsWorkingDay(date))
                  date = date.AddDays(step);
               values.Add(date);
               date = date.AddDays(step);
            }
         }
         else
         {
            int count = arrayLength > 0 ? arrayLength : 1;
            for (int index = 0; index < count; ++index)
               values.Add(date.AddDays(index));
         }
         // The backward walk collects dates in descending order, so they are sorted before use.
         values.Sort();
         if (arrayLength != values.Count || this.VisibleDays[0] != values[0])
            this.VisibleDays = values;
         ((g)this).a(this.VisibleDays[0]);
      }

      /// <summary>
      /// Scroll bars are created only once and reused. Group columns and the ruler are recreated
      /// from VisibleGroupItems on every call. If no dates are visible, the view ends up with no
      /// columns.
      /// </summary>
      internal override void RebuildColumns(bool rebuildDates)
      {
         base.b();
         // Focus is read before the children are replaced, so it can be given back to the selected
         // column afterwards.
         bool hasFocus = !this.q().IsDesignMode && this.ContainsFocus;
         if (this.groupScrollBar == null)
         {
            this.groupScrollBar = new ScrollBarElement(false);
            this.groupScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            ((ArrayList)((Element)this).Children).Add(this.groupScrollBar);
            this.groupScrollBar.ValueChanged += new EventHandler(this.OnGroupScrollBarValueChanged);
         }
         if (ni == null)
         {
            ni = new ScrollBarElement(false);
            ni.Width = SystemInformation.VerticalScrollBarWidth;
            ((ArrayList)((Element)this).Children).Add(ni);
            ni.ValueChanged += new EventHandler(this.OnScrollBarValueChanged);
         }
         this.ApplyScrollBarStyles();

         ((g)this).f();
         if (rebuildDates)
            this.BuildDateList(this.o());
         if (this.aq() == 0)
            return;
         this.ng = C1.Win.MisaVia.UI.ScheduleViewBase.Create((g)this);
         ((ArrayList)((Element)this).Children).Add(this.ng);
         foreach (ScheduleGroupItem visibleGroupItem in this.q().VisibleGroupItems)
            this.s().Add(new DayTimelineView(this, this.VisibleDays, this.ng, visibleGroupItem));
         // The ruler layout is applied only when today is visible.
         if (this.VisibleDays.Contains(DateTime.Today))
            this.ng.ApplyLayout();
         base.RebuildColumns(rebuildDates);
         if (!hasFocus)
            return;
         foreach (h child in this.s())
         {
            if (child.e().IsSelected)
            {
               ((Element)child).Focus();
               break;
            }
         }
      }

      /// <summary>
      /// Works out the header, the all-day area and the time-slot area, then shares the client
      /// width among the group columns.
      /// </summary>
      private void CalculateLayout(Graphics graphics)
      {
         if (this.aq() == 0)
            return;
         int headerHeight = ((Element)this.s()[0].Rows[0]).Height;
         Size size = ((Element)new TextElement(this.p().DayViewDayName)).Measure(graphics, "12D");
          Thickness padding = this.p().DayViewDayName.Padding;
          this.ie = size.Height + padding.Height + 2;

         int allDayHeight = 0;
         if (this.groupScrolling)
         {
            // With group scrolling, the all-day area grows to the tallest column's content, never
            // below BaseRowHeight.
            allDayHeight = GroupedScheduleView.BaseRowHeight;
            foreach (h child in this.s())
            {
               int cellHeight = ((DayTimelineView)child).MeasureMaxCellHeight(allDayHeight);
               if (cellHeight > allDayHeight)
                  allDayHeight = cellHeight;
            }
         }
         else
            this.ie += 2;
         // A fixedGroupHeight of -1 means the measured height is used.
         int allDayAreaHeight = this.fixedGroupHeight == -1 ? allDayHeight : this.fixedGroupHeight;
         int availableHeight = ((Control)this.r()).ClientSize.Height - headerHeight - this.ie;
         // The all-day area never takes more than a third of the space left under the headers.
         // With 600 px available, it is capped at 200 px and 400 px is left for the time slots.
         if (allDayAreaHeight > availableHeight / 3)
            allDayAreaHeight = availableHeight / 3;
         int timeAreaHeight = availableHeight - allDayAreaHeight;
         this.ig = this.ng.GetSlotWidth();
         int slotCount = this.ng.GetDates().Count - 1;
         // Slots are stretched so they fill the time area when there are too few to fill it. With
         // 400 px and 20 slots, each slot is at least 20 px.
         int minSlotHeight = timeAreaHeight / slotCount;
         if (this.ig < minSlotHeight)
            this.ig = minSlotHeight;
         int totalHeight = Math.Max(this.ig * slotCount, timeAreaHeight);
         if (this.groupScrolling)
         {
            ((Element)this.groupScrollBar).Height = headerHeight + this.ie + allDayAreaHeight;
            // The header scroll bar covers only the all-day content that does not fit, and it is
            // disabled when everything fits.
            this.groupScrollBar.Maximum = allDayHeight - allDayAreaHeight;
            ((Element)this.groupScrollBar).Enabled = this.groupScrollBar.Maximum > 0;
            this.groupScrollBar.SmallChange = this.ig;

            ((Element)ni).Height = ((Element)this).Height - ((Element)this.groupScrollBar).Height;
            ni.Maximum = totalHeight - ((Element)ni).Height;
         }
         else
         {
            ((Element)this.groupScrollBar).Height = 0;
            ((Element)ni).Height = ((Element)this).Height;
            // Without group scrolling, the whole view scrolls vertically, so the extra header
            // height is added to the range.
            ni.Maximum = totalHeight - ((Element)ni).Height + this.ie;
         }
         ni.SmallChange = this.ig;
         ((Element)ni).Enabled = ((ScrollBarElement)ni).Maximum > 0;

         int dayViewSplitterWidth = this.m();
         int remainingWidth = ((Control)this.r()).ClientSize.Width - ((Element)this.ng).Width - ((Element)ni).Width;
         // Splitters sit only between columns. With 1000 px, 3 columns and 4 px splitters: (1000 +
         // 4) / 3 - 4 = 330.
         int columnWidth = (remainingWidth + dayViewSplitterWidth) / this.s().Count - dayViewSplitterWidth;
         if (columnWidth <= 0 || this.ig <= 0)
            return;
         foreach (DayTimelineView child in this.s())
         {
            // When less than two column widths remain, the current column takes all the rest, so
            // rounding leftovers go to the last column.
            if (remainingWidth > columnWidth && (remainingWidth - columnWidth < columnWidth))
               columnWidth = remainingWidth;
            if (((Element)child).Width != columnWidth)
            {
               child.a(columnWidth, -1, 0);
               child.ResizeColumns(columnWidth);
            }
            remainingWidth -= columnWidth + dayViewSplitterWidth;

            ((Element)child.Rows[1]).Height = this.ie;

            child.ApplyRowHeights(allDayAreaHeight, allDayHeight);
            child.ResizeRows(totalHeight);
         }
         ((Element)this.ng.Rows[0]).Height = headerHeight + this.ie + allDayAreaHeight;
         this.ng.SetColumnCount(totalHeight);
      }

      /// <summary>
      /// Moves the start to the nearest visible day before the previous day, keeping the time of
      /// day. If no visible day matches, the appointment is not changed.
      /// </summary>
      protected override void MoveAppointmentBefore(C1.MisaVia.Appointment appointment)
      {
         DateTime target = appointment.Start.AddDays(-1.0);
         for (int index = this.aq() - 1; index >= 0; --index)
         {
            if (this.VisibleDays[index] <= target.Date)
            {
               if (this.VisibleDays[index] < target.Date)
               {
                  // This jumps back across a gap of hidden days in one step.
                  int days = (int)(this.VisibleDays[index] - target.Date).TotalDays;
                  target = target.AddDays(days);
               }
               // When g() is false, the first visible day at or before the target is accepted.
               // Otherwise the search goes on until the target is an actual visible day.
               if (!this.g() || this.VisibleDays.Contains(target.Date))
                  break;
               target = target.AddDays(-1.0);
            }
         }
         if (!this.VisibleDays.Contains(target.Date))
            return;
         DateTime newStart = target;
         appointment.Start = newStart;
      }

      /// <summary>
      /// The mirror of MoveAppointmentBefore: moves to the nearest visible day after the next day.
      /// </summary>
      protected override void MoveAppointmentAfter(C1.MisaVia.Appointment appointment)
      {
         DateTime target = appointment.Start.AddDays(1.0);
         for (int index = 0; index < this.aq(); ++index)
         {
            if (this.VisibleDays[index] >= target.Date)
            {
               if (this.VisibleDays[index] > target.Date)
               {
                  int days = (int)(this.VisibleDays[index] - target.Date).TotalDays;
                  target = target.AddDays(days);
               }
               if (!this.g() || this.VisibleDays.Contains(target.Date))
                  break;
               target = target.AddDays(1.0);
            }
         }
         if (!this.VisibleDays.Contains(target.Date))
            return;
         DateTime newStart = target;
         appointment.Start = newStart;
      }

		protected override void MoveAppointmentToPrevious(C1.MisaVia.Appointment appointment)
		{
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
				return;
			}
			this.ShiftAppointment(appointment, CalendarSettings.TimeScale);
		}

		/// <summary>
		/// Applies the shift only if the moved appointment still overlaps the ruler's time range on
		/// some visible day, then scrolls the first column to the new start.
		/// </summary>
		private void ShiftAppointment(C1.MisaVia.Appointment appointment, TimeSpan offset)
		{
			DateTime dateTime = appointment.Start.Add(offset);
			DateTime dateTime2 = appointment.End.Add(offset);
			TimeSpan timeOfDay = this.ng.LastDate().TimeOfDay;
			// A last ruler time of midnight means the range runs to the end of the day.
			if (timeOfDay == TimeSpan.Zero)
			{
				timeOfDay = TimeSpan.FromDays(1.0);
			}
			foreach (DateTime dateTime3 in this.VisibleDays)
			{
				if (!(dateTime >= dateTime3.Add(timeOfDay)) && !(dateTime2 <= dateTime3.Add(this.ng.FirstDate().TimeOfDay)))
				{
					appointment.Start = dateTime;
					this.s()[0].ScrollToDate(dateTime);
					return;
				}
			}
		}

      protected override bool DragAppointment(AppointmentElement element, Point location, DateTime time)
      {
         // Keeps the drop time at least one slot before the end of the range.
         if (time >= this.GetEndOfRange())
            time = this.GetEndOfRange().Add(CalendarSettings.TimeScale.Negate());
         // A date of MinValue plus one day carries only a time of day. It is placed on the date of
         // the last accepted start.
         if (time.Date == DateTime.MinValue.AddDays(1.0))
            time = element.k().LastAcceptedStart.Date.Add(time.TimeOfDay);
         bool changed = base.DragAppointment(element, location, time);
         C1.MisaVia.Appointment appointment = element.k();
         DateTime start = appointment.Start;
         bool allDayEvent = appointment.AllDayEvent;
         TimeSpan duration = appointment.Duration;
         TimeSpan lastAcceptedDuration = appointment.LastAcceptedDuration;
         DateTime dateTime = appointment.DragStartValue;
         if (dateTime == DateTime.MinValue)
            dateTime = element.n();
         // A drop below the scroll origin is in the timed area, so the appointment stops being
         // all-day. An appointment a day or longer becomes one slot long at the drop time. Shorter
         // ones keep their offset from where the drag began.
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
               appointment.Start = appointment.LastAcceptedStart.Add(time.Subtract(dateTime));
            }
         }
         else if (element.j())
         {
            if (!element.o() && this.groupScrolling)
            {
               appointment.Start = time;
               appointment.AllDayEvent = true;
            }
            else if (appointment.AllDayEvent)
            {
               appointment.Start = appointment.LastAcceptedStart.Date.Add(time.Subtract(dateTime.Date));
            }
            else
            {
               appointment.Start = appointment.LastAcceptedStart.Add(time.Subtract(dateTime));
            }
         }
         else
         {
            // A left-button drag of an element not in hz goes to the group under the mouse through
            // a(), and this method then reports no change.
            if (MouseButtons.Left == Control.MouseButtons && !hz.Contains(element))
            {
               element.a();
               BaseObject dstObject = null;
               h uIResourceTableGroup = this.d(location);
               if (uIResourceTableGroup != null)
               {
                  dstObject = uIResourceTableGroup.f();
               }
               this.a(element.k(), dstObject);
               return false;
            }
            appointment.Start = appointment.LastAcceptedStart.Date.Add(time.Subtract(dateTime.Date));
         }
         // Reports a change when the base drag or any property this method sets has changed.
         return changed || appointment.Start != start || allDayEvent != appointment.AllDayEvent || duration != appointment.Duration;
      }
      #endregion //Internal Methods
      #region UI - Virtualized
      #region UI - NonVirtualized

      internal override void ApplyScrollBarStyles()
      {
         base.ApplyScrollBarStyles();
         this.r().j().ApplyScrollBarElementStyles(this.groupScrollBar, true);
      }

      #endregion

      #region Native UI

      protected override void LayoutChildren(Graphics g)
      {
         Rectangle contentBounds = base.ContentBounds;
         Point location = contentBounds.Location;
         int dayViewSplitterWidth = this.m();
         foreach (Element element in (ArrayList)((Element)this).Children)
         {
            if (element.AutoSize)
            {
               element.SetFlags(Element.ElementFlags.DisableAlignment, true);
               element.Layout(g);
            }
         }
         // In right-to-left layout the scroll bars come first and the ruler sits last, on the
         // right. The trailing splitter offset is taken back before the last element is placed.
         if (base.RightToLeft)
         {
            ((Element)this.groupScrollBar).Location = location;
            ((Element)ni).Location = new Point(location.X, location.Y + ((Element)this.groupScrollBar).Height);
            location.Offset(((Element)this.groupScrollBar).Width, 0);
            foreach (h child in this.s())
            {
               ((Element)child).Location = location;
               if (((Element)child).Width > 0)
                  location.Offset(((Element)child).Width + dayViewSplitterWidth, 0);
            }
            location.Offset(-dayViewSplitterWidth, 0);
            ((Element)this.ng).Location = location;
         }
         else
         {
            ((Element)this.ng).Location = location;
            if (((Element)this.ng).Width > 0)
               location.Offset(((Element)this.ng).Width, 0);
            foreach (h child in this.s())
            {
               ((Element)child).Location = location;
               if (((Element)child).Width > 0)
                  location.Offset(((Element)child).Width + dayViewSplitterWidth, 0);
            }
            location.Offset(-dayViewSplitterWidth, 0);
            ((Element)this.groupScrollBar).Location = location;
            ((Element)ni).Location = new Point(location.X, location.Y + ((Element)this.groupScrollBar).Height);
         }
         ((DayTimeRuler)this.ng).SetCurrentTimeMarkerLeft(((Element)this.ng).Left);
         // Columns have to be refreshed before the dirty ones are laid out, and their bottom
         // scroll position is set again after layout.
         foreach (h child in this.s())
            ((DayTimelineView)child).ax();
         this.ng.RefreshLayout();
         foreach (h child in this.s())
            child.RefreshLayout();
         if (((Element)this.ng).IsDirty)
            ((Element)this.ng).Layout(g);
         foreach (h child in this.s())
         {
            if (((Element)child).IsDirty)
            {
               ((Element)child).Layout(g);
               ((DayTimelineView)child).SetBottomScrollY(this.f());
            }
         }
         foreach (Element element in (ArrayList)((Element)this).Children)
         {
            if (element.IsDirty)
               element.Layout(g);
         }
         base.c();
      }

      public override void Layout(Graphics g)
      {
         if (this.s().Count == 0)
            return;
         if (base.Size.Equals(((Control)this.r()).ClientSize) == false)
            base.SizeToContent(g, false, ((Control)this.r()).ClientSize);
         this.b(g);
         this.CalculateLayout(g);
         base.Layout(g);
      }

      public override Point GetScrollOrigin()
      {
         return new Point(0, ((Element)this.ng.Rows[0]).Height);
      }

      /// <summary>
      /// The scroll bar value is stored negated. A value of 40 gives a header offset of -40, which
      /// moves the all-day content up.
      /// </summary>
      public int GetScrollOffset()
      {
         return -this.groupScrollBar.Value;
      }

      public void SetScrollOffset(int value)
      {
         this.groupScrollBar.Value = -value;
      }

      private void OnGroupScrollBarValueChanged(object sender, EventArgs e)
      {
         Point point = new Point(0, this.GetScrollOffset());
         foreach (h child in this.s())
            ((DayTimelineView)child).SetHeaderScrollPosition(point);
      }

      private void OnScrollBarValueChanged(object sender, EventArgs e)
      {
         Point point = new Point(0, this.f());
         foreach (h child in this.s())
            ((IScrollOffsetTarget)(DayTimelineView)child).a(point);
         this.ng.ScrollTo(point);
      }

      /// <summary>
      /// Scrolls by id pixels when the mouse is within id of the top or bottom edge, or jumps to
      /// the mouse when it is above the area. Returns false when nothing moved.
      /// </summary>
      internal override bool AutoScrollToMouse(MouseEventArgs args)
      {
         Rectangle scrollableRectangle = ((C1.Framework.ScrollableControl)this.r()).ScrollableRectangle;
         Rectangle rectangle = scrollableRectangle;
         int scrollDistance = this.id;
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
         base.a(this.f() + offset);
         this.RefreshColumns();
         return true;
      }

      /// <summary>
      /// Timed appointments are scrolled into view in the time area. All-day or multi-day ones only
      /// move the header area, and only when the group scroll bar is visible.
      /// </summary>
      internal override void ScrollToAppointment(C1.MisaVia.Appointment appointment)
      {
         if (!appointment.IsAllDayOrMultiDay)
         {
            this.s()[0].ScrollToDate(appointment.Start);
            return;
         }
         if (!((Element)this.groupScrollBar).Visible)
            return;
         List<AppointmentElement> elements = this.e(appointment);
         if (elements.Count <= 0)
            return;
         DayTimelineView view = ((Element)elements[0]).GetParentOfType(typeof(DayTimelineView)) as DayTimelineView;
         if (view == null)
            return;
         view.ScrollAppointmentIntoView(elements[0]);
      }

      #endregion
      #endregion //UI - Virtualized 
      #endregion //Methods 
      #region Static
      internal static int BaseRowHeight = 50;
      #endregion //Static 
   }
}
