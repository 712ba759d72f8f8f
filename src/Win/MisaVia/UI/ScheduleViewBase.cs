/*
 * Abstract grid panel that describes the time slots of a swimlane view and routes the user's
 * interaction with them. The static Create method builds the list of slot start times from the
 * host view's visible days and slot duration, optionally limited to working hours, and returns the
 * derived ruler that fits the host. Mouse presses, drags and releases are turned into a date
 * through the abstract GetDateAtPoint and passed on to the host's first group row, which updates
 * the selection. Scroll changes of the inner panel are reported to the parent view.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;

#endregion

namespace C1.Win.MisaVia.UI
{
	#region AppointmentViewSwimlaneBase

	/// <summary>
	/// Defines common services for <see cref="MisaViaControl"/> swimlane views.
	/// </summary>
	internal abstract class ScheduleViewBase : GridPanel
	{
		#region fields
		
		private bool _timeScaled;
		protected CalendarInfo calendarInfo;
		protected List<DateTime> dates;
		protected ScheduleEngine scheduleControl;
		protected ViewBase host;
		protected TextElement currentTimeMarker;
		protected ScrollablePanel scrollPanel;
		protected GridPanel headerPanel;
		protected Style primaryStyle;
		protected Style secondaryStyle;

		/// <summary>
		/// Width of a time slot.
		/// </summary>
		protected int slotWidth = 20;
		protected string amDesignator = "";
		protected string pmDesignator = "";
		#endregion

		#region abstract members

		internal abstract void RefreshLayout();

		internal abstract DateTime GetDateAtPoint(Point point);

		internal abstract void ApplyLayout();

		protected abstract void OnCultureChanged();

		internal abstract void SetContentSize(int size);

		#endregion

		#region common properties

		/// <summary>
		/// Gets begin date.
		/// </summary>
		internal DateTime FirstDate()
		{
			// Throws on an empty list; a list built by Create always holds at least one entry.
			return dates[0];
		}
		/// <summary>
		/// Gets end date.
		/// </summary>
		internal DateTime LastDate()
		{
			// This is the trailing boundary that Create appends, not the start of a slot.
			return dates[dates.Count - 1];
		}

		/// <summary>
		/// Gets if this view represents hourly based view.
		/// </summary>
		internal bool IsTimeScaled 
		{ 
			get 
			{
				return _timeScaled;
			} 
		}

		/// <summary>
		/// Gets inner collection of time slots.
		/// </summary>
		internal List<DateTime> GetDates()
		{
			return dates; 
		}

		/// <summary>
		/// Gets the width of a time slot.
		/// </summary>
		internal int GetSlotWidth()
		{
			return slotWidth;
		}

		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ScheduleViewBase"/> class.
		/// </summary>
		/// <param name="control">Related <see cref="MisaViaControl"/> instance.</param>
		/// <param name="slots">Start times of the represented time slots.</param>
		/// <param name="cols">Number of columns.</param>
		/// <param name="rows">Number of rows.</param>
		/// <param name="timeScaled">Indicates whether the slots are limited to the working hours.</param>
		protected ScheduleViewBase(ViewBase control, List<DateTime> slots, int cols, int rows, bool timeScaled)
			: base(cols, rows)
		{
			host = control;
			scheduleControl = host.GetHostControl();

			this.Style = new Style();
			this.Style.BackColor = scheduleControl.GetSchedule().BackColor;

			calendarInfo = scheduleControl.CalendarInfo;

			// OnCultureChanged is called here, during base construction and before any derived
			// constructor body runs, so an override must not rely on state that a derived
			// constructor sets.
			InitializeDesignators();

			dates = slots;
			_timeScaled = timeScaled;
			scrollPanel = new ScrollablePanel();
			scrollPanel.ScrollPositionChanged += new EventHandler(Scroller_ScrollPositionChanged);
			this.Focusable = true;
			this.HitTestable = true;
			this.ShowFocusRectangle = false;
		}
		#endregion

		#region common methods
		internal static ScheduleViewBase Create(ViewBase control)
		{
			List<DateTime> visibleDates = new List<DateTime>();
			TimeSpan interval = control.GetSlotDuration();
			List<DateTime> dates = control.VisibleDays;
			// special swimlane case
			if (control is GroupedScheduleView)
			{
				dates = new List<DateTime>();
				// A single day, one day after DateTime.MinValue, replaces the visible days, so the
				// slots cover the times of one day.
				dates.Add(DateTime.MinValue.AddDays(1));
			}
			CalendarInfo info = control.GetHostControl().CalendarInfo;
			DateTime start = dates[0];
			DateTime last = dates[dates.Count - 1];
			DateTime end = last.AddDays(1);
			// Slots are limited to working hours only when a slot is shorter than a day, the host
			// reports IsWorkingTime and the day's start and end times differ.
			bool timeScaled = (interval.TotalDays < 1) && control.GetHostControl().IsWorkingTime && info.StartDayTime != info.EndDayTime;

			if (timeScaled)
			{
				// The window is widened to whole hours. A start of 8:30 becomes 8:00, an end of
				// 17:15 becomes 18:00, and an end of 17:00 stays 17:00.
				TimeSpan minimalLabelTime = new TimeSpan(info.StartDayTime.Hours, 0, 0);
				TimeSpan maximalLabelTime = info.EndDayTime;
				maximalLabelTime = new TimeSpan(maximalLabelTime.Days, maximalLabelTime.Minutes > 0 ? maximalLabelTime.Hours + 1 : maximalLabelTime.Hours, 0,0);
				while (start < end)
				{
					if (!dates.Contains(start.Date))
					{
						// A day missing from the list is skipped by jumping straight to the next
						// midnight.
						start = start.Date.AddDays(1);
						continue;
					}

					DateTime slotEnd = start + interval;

					if (!IsLabelHour(start, slotEnd, minimalLabelTime, maximalLabelTime))
					{
						start = slotEnd;
						continue;
					}

					visibleDates.Add(start);
					start = slotEnd;
				}
			}
			else
			{
				while (start < end)
				{
					if (!dates.Contains(start.Date))
					{
						start = start.Date.AddDays(1);
						continue;
					}

					DateTime slotEnd = start + interval;

					visibleDates.Add(start);
					start = slotEnd;
				}
			}
			// The loop stops at or past the end, and that time is still added as the closing
			// boundary. Callers such as GroupDayRow therefore treat only Count - 1 entries as
			// slots.
			visibleDates.Add(start);
			if (control is GroupedScheduleView)
			{
				return new DayTimeRuler((GroupedScheduleView)control, visibleDates, timeScaled);
			}
			return new TimelineHeader((TimeLineView2)control, visibleDates, timeScaled);
		}

		private static bool IsLabelHour(DateTime dt, DateTime end, TimeSpan start, TimeSpan finish)
		{
			TimeSpan time = dt.TimeOfDay;
			// For a daytime window, a slot is kept when it overlaps [start, finish). A slot ending
			// at the next midnight counts as ending at 24:00. With an 8:00–18:00 window and
			// 30-minute slots, 7:30–8:00 is dropped and 17:30–18:00 is kept.
			if (finish > start)
			{
				TimeSpan e = end.TimeOfDay;
				if (e.TotalMinutes == 0 && end.Date > dt.Date)
				{
					e = e.Add(TimeSpan.FromDays(1));
				}
				return e > start && time < finish;
			}
			else
			{
				// When the window wraps past midnight, a slot is kept if it starts after the
				// window opens or ends before it closes.
				return time >= start || end.TimeOfDay <= finish;
			}
		}

		public override void OnDoubleClick(EventArgs e)
		{
			scheduleControl.GetSchedule().CreateAppointment();
			base.OnDoubleClick(e);
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			HandleMouse(e, false);
			base.OnMouseDown(e);
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				HandleMouse(e, true);
			}
			base.OnMouseUp(e);
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				HandleMouse(e, true);
			}
			base.OnMouseMove(e);
		}

		private void HandleMouse(MouseEventArgs e, bool extend)
		{
			// Only the first group row receives mouse input. A date no later than
			// DateTime.MinValue means no date was found at the point, and nothing happens.
			IScrollOffsetTarget view = host.GetGroups()[0] as IScrollOffsetTarget;
			if (view != null)
			{
				DateTime date = GetDate(e);
				if (date > DateTime.MinValue)
				{
					ViewCell cell = view.GetCellAtTime(date);
					view.Group.IsSelected = true;
					// A drag or a release extends the existing selection. A press starts a new
					// selection.
					if (extend)
					{
						view.HandleCellMouseUp(cell, e.Button);
						return;
					}
					view.HandleCellMouseDown(cell, e.Button);
				}
			}
		}

		private void InitializeDesignators()
		{
			DateTimeFormatInfo format = calendarInfo.CultureInfo.DateTimeFormat;
			amDesignator = format.AMDesignator;
			pmDesignator = format.PMDesignator;
			OnCultureChanged();
		}

		private DateTime GetDate(MouseEventArgs e)
		{
			return GetDateAtPoint(host.ToViewPoint(e.Location));
		}

		protected string FormatHour(TimeSpan chunk, string pattern, bool twelve)
		{
			if (pattern.ToLower().Contains("h"))
			{
				string p = pattern.ToLower().Contains("hh") ? "d2" : "d";
				int hours = chunk.Hours;
				// Without an upper-case H the hour is shown on a 12-hour clock. For example, 15
				// with pattern "h" gives "3", and 0 or 12 gives "12" when twelve is set.
				if (!pattern.Contains("H"))
				{
					if (twelve)
					{
						if (hours == 0 || hours == 12)
						{
							return "12";
						}
					}
					if (hours > 12)
					{
						return (hours - 12).ToString(p);
					}
				}
				return hours.ToString(p);
			}
			return "";
		}

		protected string FormatMinute(TimeSpan chunk, string pattern, bool twelve)
		{
			if (pattern.Contains("m"))
			{
				// On a 12-hour clock, exactly midnight or noon shows the AM or PM designator
				// instead of the minutes. TotalHours includes whole days, so 1.00:00 shows "00".
				if (twelve)
				{
					double totalHours = chunk.TotalHours;
					if (totalHours == 0)
					{
						return amDesignator;
					}
					else if (totalHours == 12)
					{
						return pmDesignator;
					}
				}
				return chunk.Minutes.ToString("d2");
			}
			return "";
		}
		#endregion

		private void Scroller_ScrollPositionChanged(object sender, EventArgs e)
		{
			// A grouped parent scrolls vertically and gets the Y offset. Any other parent is cast
			// to TimeLineView2 and gets the X offset.
			if (this.Parent is GroupedScheduleView)
			{
				((GroupedScheduleView)this.Parent).OnScrollChanged(scrollPanel.ScrollPosition.Y);
				return;
			}
			((TimeLineView2)this.Parent).OnScrollChanged(scrollPanel.ScrollPosition.X);
		}
		internal void ScrollTo(Point point)
		{
			scrollPanel.ScrollPosition = point;
		}
	}
	#endregion

}
