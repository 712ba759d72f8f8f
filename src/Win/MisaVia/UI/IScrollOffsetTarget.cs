using System;
using System.Collections.Generic;
using System.Drawing;
using C1.Framework;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// A group of time slots (day column or time line row) that scrolls with its view.
	/// </summary>
	internal abstract class IScrollOffsetTarget : ViewGroup
	{
		protected ScheduleViewBase m_SlotContext;
		protected IList<DateTime> m_DayDates;
		protected ScrollablePanel m_TimeContext = new ScrollablePanel();
		protected GridTable m_TimeSlotsPanel;
		protected SortedList<DateTime, ViewCell> m_AllDayAppointmentItemStorage;
		protected TimeSpan SlotDuration;
		protected Style _title;

		protected IScrollOffsetTarget(ViewBase view, IList<DateTime> dates, ScheduleViewBase ruler, ScheduleGroupItem group, int rows, int cols)
			: base(view, rows, cols, group)
		{
			m_SlotContext = ruler;
			m_DayDates = dates;
			SlotDuration = view.GetSlotDuration();
			// Day columns have a title row on top when the schedule is grouped.
			if (rows > 1 && ScheduleControl.IsGrouped)
			{
				BeforeGroupHeaderFormatEventArgs e = new BeforeGroupHeaderFormatEventArgs(group, ScheduleStyles.CalendarTitle.Clone(), DisplaySettings.GroupTabStyle);
				ScheduleControl.OnBeforeGroupHeaderFormat(e);
				_title = e.Style;
				_groupTab = new GroupTab(e.Html, group, _title, ScheduleStyles.DayViewDayName, DisplaySettings.GroupTabStyle);
				this[0, 1].Element = _groupTab;
			}
		}

		/// <summary>
		/// Applies the view's scroll offset to the slot area.
		/// </summary>
		internal void SetScrollPosition(Point point)
		{
			m_TimeContext.ScrollPosition = point;
		}

		/// <summary>
		/// The appointment links sit at the edges of the visible slot area.
		/// </summary>
		internal override bool PositionNavigationButtons()
		{
			return PlaceLinks(m_TimeContext.GetBounds(Parent));
		}

		/// <summary>
		/// Gets the preferred size of the group title.
		/// </summary>
		internal Size MeasureTitle(Graphics g)
		{
			if (_title == null || Group == null)
				return Size.Empty;
			Size sz = new TextElement(_title).Measure(g, Group.Text);
			return new Size(sz.Width + _title.Padding.Width + _title.Border.Width + 12, sz.Height + _title.Padding.Height);
		}

		/// <summary>
		/// Gets the slot at the time.
		/// </summary>
		internal virtual ViewCell GetCellAtTime(DateTime value)
		{
			return FindCellAt(value - m_SchedulePanel.FirstDate);
		}

		/// <summary>
		/// Gets the slot at an offset from the view's first date.
		/// </summary>
		internal virtual ViewCell FindCellAt(TimeSpan offset)
		{
			DateTime t = m_SchedulePanel.FirstDate + offset;
			foreach (ViewCell c in m_DaySlotsStorage.Values)
				if (c.StartTime <= t && t < c.EndTime)
					return c;
			return null;
		}

		/// <summary>
		/// Fits the all-day cells to their appointments.
		/// </summary>
		protected void UpdateDayHeaders()
		{
			if (m_AllDayAppointmentItemStorage == null)
				return;
			foreach (DayCell c in m_AllDayAppointmentItemStorage.Values)
				c.OnControlChanged();
			m_SchedulePanel.SetDirty();
		}

		protected override void AddAppointmentElement(AppointmentElement element)
		{
			m_AppointmentsPanel.AddElement(element);
		}

		bool IsVertical
		{
			get { return m_TimeSlotsPanel.Rows.Count > 1; }
		}

		/// <summary>
		/// Scrolls the view so the slot at the time comes first.
		/// </summary>
		internal override void ScrollToDate(DateTime time)
		{
			ViewCell c = GetCellAtTime(time);
			if (c == null)
				return;
			Rectangle r = c.GetBounds(m_AppointmentsPanel);
			// Right to left, the first slot is the one at the right edge.
			m_SchedulePanel.OnScrollChanged(IsVertical ? -r.Top : RightToLeft ? m_TimeContext.ContentBounds.Width - r.Right : -r.Left);
		}

		/// <summary>
		/// Scrolls the view as little as needed to show the slot holding the time.
		/// </summary>
		internal void EnsureVisible(DateTime time)
		{
			ViewCell c = null;
			foreach (ViewCell v in m_DaySlotsStorage.Values)
				if (v.StartTime <= time && time < v.EndTime)
					c = v;
			if (c == null)
				return;
			Rectangle r = c.GetBounds(m_AppointmentsPanel);
			int pos = -m_SchedulePanel.GetMainScrollOffset();
			int start = IsVertical ? r.Top : r.Left, end = IsVertical ? r.Bottom : r.Right;
			int size = IsVertical ? m_TimeContext.ContentBounds.Height : m_TimeContext.ContentBounds.Width;
			if (start < pos)
				m_SchedulePanel.OnScrollChanged(-start);
			else if (end > pos + size)
				m_SchedulePanel.OnScrollChanged(size - end);
		}

		/// <summary>
		/// Finds the cell under a point in the coordinates of the scrolled slot content (time cells only).
		/// </summary>
		protected Element HitTestChildren(Point pt)
		{
			return HitTestCell(m_TimeSlotsPanel, pt);
		}
	}
}
