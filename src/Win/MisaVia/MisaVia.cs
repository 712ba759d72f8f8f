using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using C1.MisaVia;
using C1.Win.MisaVia.UI;

namespace C1.Win.MisaVia
{
	/// <summary>
	/// Scheduler control: shows the appointments of its storage in day, week and time line views.
	/// </summary>
	public class MisaVia : Control
	{
		ScheduleEngine engine;
		MisaViaStorage storage;
		MisaViaSettings settings = new MisaViaSettings();
		ScheduleTheme theme;
		ScheduleViewEnum viewType = ScheduleViewEnum.DayView;
		WeekViewStyleEnum weekViewStyle = WeekViewStyleEnum.Office2007;
		TimeLineStyleEnum timeLineStyle = TimeLineStyleEnum.TimeSlots;
		WeekTabFormat weekTabFormat;
		bool showWeekends = true;
		DateTime currentDate = DateTime.Today, selectionEnd = DateTime.Today.AddDays(1);
		DateTime[] selectedDates = new DateTime[] { DateTime.Today };
		ScheduleGroupItemCollection visibleGroupItems = new ScheduleGroupItemCollection();
		ScheduleGroupItem selectedGroupItem;
		string groupBy = "";
		BoldedDateCollection boldedDates = new BoldedDateCollection();
		bool initialized;

		/// <summary>
		/// Creates the control with an empty storage and the System theme.
		/// </summary>
		public MisaVia()
		{
			SetStyle(ControlStyles.Selectable, true);
			engine = new ScheduleEngine(this);
			engine.Dock = DockStyle.Fill;
			Controls.Add(engine);
			Theme = ScheduleTheme.GetTheme(VisualStyle.System);
			SetStorage(new MisaViaStorage());
			initialized = true;
			CreateView();
		}

		#region ** events
		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
		public event EventHandler BoldedDatesChanged;
		public event EventHandler<BeforeTimeFormatEventArgs> BeforeTimeFormat;
		public event EventHandler<BeforeGroupHeaderFormatEventArgs> BeforeGroupHeaderFormat;
		public event EventHandler<CancelAppointmentEventArgs> AppointmentMoving;
		public event EventHandler<AppointmentEventArgs> AppointmentChanged;

		internal void OnBeforeTimeFormat(BeforeTimeFormatEventArgs e)
		{
			if (BeforeTimeFormat != null)
				BeforeTimeFormat(this, e);
		}

		internal void OnBeforeGroupHeaderFormat(BeforeGroupHeaderFormatEventArgs e)
		{
			if (BeforeGroupHeaderFormat != null)
				BeforeGroupHeaderFormat(this, e);
		}

		/// <summary>
		/// Raises AppointmentMoving; owner is the group object the appointment goes to, if any.
		/// </summary>
		internal void OnAppointmentMoving(object sender, CancelAppointmentEventArgs e, BaseObject owner, bool timeChanged, bool ownerChanged)
		{
			if (AppointmentMoving != null)
				AppointmentMoving(sender, e);
		}

		/// <summary>
		/// Called after a vetoed move was rolled back: redraws the appointment where it was.
		/// </summary>
		internal void OnAppointmentChangingCancel(object sender, AppointmentEventArgs e)
		{
			RefreshAppointments();
			if (AppointmentChanged != null)
				AppointmentChanged(sender, e);
		}
		#endregion

		#region ** data and looks
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public MisaViaStorage DataStorage
		{
			get { return storage; }
		}

		public CalendarInfo CalendarInfo
		{
			get { return storage.Info; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public MisaViaSettings Settings
		{
			get { return settings; }
		}

		/// <summary>
		/// Gets or sets the theme; setting another VisualStyle replaces it with that predefined theme.
		/// </summary>
		public ScheduleTheme Theme
		{
			get { return theme; }
			set
			{
				if (value != null && value != theme)
				{
					// One handler, on the theme shown: an edit of it restyles the view.
					if (theme != null)
						theme.ThemeChanged -= theme_ThemeChanged;
					theme = value;
					theme.ThemeChanged += theme_ThemeChanged;
					CreateView();
				}
			}
		}

		void theme_ThemeChanged(object sender, PropertyChangedEventArgs e)
		{
			CreateView();
		}

		protected override void Dispose(bool disposing)
		{
			theme.ThemeChanged -= theme_ThemeChanged;
			base.Dispose(disposing);
		}

		public VisualStyle VisualStyle
		{
			get { return theme.VisualStyle; }
			set { Theme = value == VisualStyle.Custom ? theme.Clone() : ScheduleTheme.GetTheme(value); }
		}

		void SetStorage(MisaViaStorage value)
		{
			storage = value;
			storage.AppointmentStorage.Appointments.ListChanged += (s, e) => RefreshAppointments();
			storage.Info.PropertyChanged += (s, e) => CreateView();
		}
		#endregion

		#region ** view
		public ScheduleViewEnum ViewType
		{
			get { return viewType; }
			set
			{
				if (viewType != value)
				{
					viewType = value;
					CreateView();
				}
			}
		}

		public WeekViewStyleEnum WeekViewStyle
		{
			get { return weekViewStyle; }
			set { weekViewStyle = value; CreateView(); }
		}

		public TimeLineStyleEnum TimeLineStyle
		{
			get { return timeLineStyle; }
			set { timeLineStyle = value; CreateView(); }
		}

		/// <summary>
		/// Gets or sets whether the month view shows the days off of the week.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowWeekends
		{
			get { return showWeekends; }
			set { showWeekends = value; CreateView(); }
		}

		/// <summary>
		/// Gets or sets the text of the month view's week tabs.
		/// </summary>
		public WeekTabFormat WeekTabFormat
		{
			get { return weekTabFormat; }
			set { weekTabFormat = value; CreateView(); }
		}

		/// <summary>
		/// Minimal width of an appointment in the time line; -1 takes the width of a header slot.
		/// </summary>
		[DefaultValue(-1)]
		public int MinAppointmentWidth { get; set; } = -1;

		[DefaultValue(0)]
		public int MinSlotWidth { get; set; }

		[DefaultValue(0)]
		public int MinDaySlotWidth { get; set; }

		[DefaultValue(22)]
		public int AppointmentHeight { get; set; } = 22;

		internal bool IsDesignMode
		{
			get { return DesignMode; }
		}

		internal bool IsInitialized
		{
			get { return initialized; }
		}

		/// <summary>
		/// Builds the view for ViewType around the current date.
		/// </summary>
		void CreateView()
		{
			if (!initialized)
				return;
			BuildGroupItems();
			engine.Palette = theme.Palette;
			engine.BackColor = BackColor;
			ViewBase view;
			CalendarInfo info = CalendarInfo;
			switch (viewType)
			{
				case ScheduleViewEnum.TimeLineView:
					// The time line shows the selected days.
					view = new TimeLineView2(engine, info, (DateTime[])selectedDates.Clone(), timeLineStyle);
					break;
				case ScheduleViewEnum.WorkWeekView:
					view = new GroupedScheduleView(engine, info, currentDate, GroupedScheduleView.ViewMode.WorkWeek);
					break;
				case ScheduleViewEnum.DayView:
					view = new GroupedScheduleView(engine, info, currentDate, GroupedScheduleView.ViewMode.Day);
					break;
				case ScheduleViewEnum.MonthView:
					view = new WeekTabMonthView(engine, info, currentDate);
					break;
				default:
					if (weekViewStyle == WeekViewStyleEnum.Office2003)
						view = new WeekView(engine, info, currentDate);
					else
						view = new GroupedScheduleView(engine, info, currentDate, GroupedScheduleView.ViewMode.Week);
					break;
			}
			engine.SetView(view);
			UpdateSelectedDates();
		}

		internal ViewBase View
		{
			get { return engine.View; }
		}

		/// <summary>
		/// Recreates the appointment elements of the view from the storage.
		/// </summary>
		internal void RefreshAppointments()
		{
			UpdateBoldedDates();
			if (View != null && !View.IsDragging)
				View.RefreshAppointments();
		}

		/// <summary>
		/// Shows exactly the given dates (as day columns, or in the time line) and selects them.
		/// </summary>
		public void ShowDates(DateTime[] dates)
		{
			if (dates == null || dates.Length == 0)
				return;
			List<DateTime> list = new List<DateTime>();
			foreach (DateTime d in dates)
				if (!list.Contains(d.Date))
					list.Add(d.Date);
			list.Sort();
			if (viewType != ScheduleViewEnum.TimeLineView)
				viewType = ScheduleViewEnum.DayView;
			currentDate = list[0];
			selectionEnd = list[list.Count - 1].AddDays(1);
			if (viewType == ScheduleViewEnum.TimeLineView)
				engine.SetView(new TimeLineView2(engine, CalendarInfo, list.ToArray(), timeLineStyle));
			else
				engine.SetView(new GroupedScheduleView(engine, CalendarInfo, list.ToArray()));
			UpdateSelectedDates(list);
		}

		/// <summary>
		/// Shows the date in the current view type and selects it.
		/// </summary>
		public void GoToDate(DateTime date)
		{
			date = CalendarInfo.NormalizeDate(date);
			SetSelectionInterval(date.Date, date.Date.AddDays(1));
			if (View is GroupedScheduleView && ((GroupedScheduleView)View).GetViewMode() == GroupedScheduleView.ViewMode.Day && View.GetDayCount() > 1)
				CreateView();
			else if (View != null)
				View.NavigateToDate(date.Date, false);
		}
		#endregion

		#region ** selection
		/// <summary>
		/// Gets the start (anchor) of the selection.
		/// </summary>
		public DateTime CurrentDate
		{
			get { return currentDate; }
		}

		public DateTime SelectionEnd
		{
			get { return selectionEnd; }
			set { SetSelectionInterval(currentDate, value); }
		}

		/// <summary>
		/// Gets or sets the selected time range.
		/// </summary>
		public DateRange SelectedInterval
		{
			get { return currentDate <= selectionEnd ? new DateRange(currentDate, selectionEnd) : new DateRange(selectionEnd, currentDate); }
			set { SetSelectionInterval(value.Start, value.End); }
		}

		public DateTime[] SelectedDates
		{
			get { return selectedDates; }
		}

		public void SetSelectionInterval(DateTime start, DateTime end)
		{
			currentDate = start;
			selectionEnd = end;
			UpdateSelectedDates();
		}

		// the days of the selected interval, or the days ShowDates shows
		void UpdateSelectedDates(List<DateTime> list = null)
		{
			DateRange r = SelectedInterval;
			if (list == null)
			{
				list = new List<DateTime>();
				for (DateTime d = r.Start.Date; d < r.End || d == r.Start.Date; d = d.AddDays(1))
					list.Add(d);
			}
			if (list.Count == selectedDates.Length && list[0] == selectedDates[0] && list[list.Count - 1] == selectedDates[selectedDates.Length - 1])
				return;
			selectedDates = list.ToArray();
			if (SelectionChanged != null)
				SelectionChanged(this, new SelectionChangedEventArgs(selectedDates));
		}

		/// <summary>
		/// Creates an appointment over the selection in the selected group and adds it to the storage.
		/// </summary>
		public void CreateAppointment()
		{
			DateRange r = SelectedInterval;
			Appointment a = new Appointment();
			a.Start = r.Start;
			a.Duration = r.End > r.Start ? r.End - r.Start : CalendarInfo.TimeScale;
			a.AllDayEvent = r.Start.TimeOfDay.Ticks == 0 && r.End.TimeOfDay.Ticks == 0 && r.End > r.Start;
			a.ReminderSet = settings.SetReminder;
			a.ReminderTimeBeforeStart = settings.ReminderTimeBeforeStart;
			ScheduleGroupItem g = SelectedGroupItem;
			if (g != null && g.Owner != null)
				g.AddTo(a);
			storage.AppointmentStorage.Appointments.Add(a);
		}

		/// <summary>
		/// True when the data holds an appointment.
		/// </summary>
		internal bool HasSupportedItems(IDataObject data)
		{
			return data != null && data.GetDataPresent(typeof(Appointment));
		}
		#endregion

		#region ** groups
		/// <summary>
		/// Gets or sets the grouping: "" (none), "Owner", "Contacts", "Resources" or "Category".
		/// </summary>
		[DefaultValue("")]
		public string GroupBy
		{
			get { return groupBy; }
			set
			{
				groupBy = value ?? "";
				CreateView();
			}
		}

		internal bool IsGrouped
		{
			get { return groupBy.Length > 0; }
		}

		public ScheduleGroupItemCollection VisibleGroupItems
		{
			get { return visibleGroupItems; }
		}

		public ScheduleGroupItem SelectedGroupItem
		{
			get { return selectedGroupItem; }
			set
			{
				if (selectedGroupItem == value)
					return;
				selectedGroupItem = value;
				if (View != null)
					View.OnGroupSelectionChanged();
			}
		}

		/// <summary>
		/// Makes the group items anew; an item of an owner still shown is kept, and so is the selection, else the first item is selected.
		/// </summary>
		void BuildGroupItems()
		{
			List<ScheduleGroupItem> old = new List<ScheduleGroupItem>(visibleGroupItems);
			visibleGroupItems.Clear();
			System.Collections.IEnumerable objects = null;
			switch (groupBy)
			{
				case "Owner": objects = storage.OwnerStorage.Contacts; break;
				case "Contacts": objects = storage.ContactStorage.Contacts; break;
				case "Resources": objects = storage.ResourceStorage.Resources; break;
				case "Category": objects = storage.CategoryStorage.Categories; break;
			}
			if (objects != null)
				foreach (BaseObject o in objects)
					visibleGroupItems.Add(old.Find(i => i.Owner == o) ?? new ScheduleGroupItem(this, o));
			if (visibleGroupItems.Count == 0)
				visibleGroupItems.Add(old.Find(i => i.Owner == null) ?? new ScheduleGroupItem(this, null));
			if (!visibleGroupItems.Contains(selectedGroupItem))
				selectedGroupItem = visibleGroupItems[0];
		}
		#endregion

		#region ** bolded dates
		/// <summary>
		/// Gets the dates holding appointments (occurrences are counted within a year around the current date).
		/// </summary>
		public BoldedDateCollection BoldedDates
		{
			get { return boldedDates; }
		}

		void UpdateBoldedDates()
		{
			List<DateTime> list = new List<DateTime>();
			foreach (Appointment a in storage.GetAppointments(currentDate.Date.AddDays(-366), currentDate.Date.AddDays(366)))
				for (DateTime d = a.Start.Date; d < a.End || d == a.Start.Date; d = d.AddDays(1))
					if (!list.Contains(d))
						list.Add(d);
			list.Sort();
			boldedDates.Items = list;
			if (BoldedDatesChanged != null)
				BoldedDatesChanged(this, EventArgs.Empty);
		}
		#endregion

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			CreateView();
		}

		protected override void OnRightToLeftChanged(EventArgs e)
		{
			base.OnRightToLeftChanged(e);
			CreateView();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			engine.Focus();
		}
	}

	/// <summary>
	/// A time range; End is exclusive.
	/// </summary>
	public class DateRange
	{
		public DateRange(DateTime start, DateTime end)
		{
			Start = start;
			End = end;
		}

		public DateTime Start { get; private set; }

		public DateTime End { get; private set; }

		public bool Contains(DateTime date)
		{
			return date >= Start && date < End;
		}
	}

	/// <summary>
	/// The bolded dates of a schedule.
	/// </summary>
	public class BoldedDateCollection
	{
		public List<DateTime> Items { get; internal set; } = new List<DateTime>();
	}
}
