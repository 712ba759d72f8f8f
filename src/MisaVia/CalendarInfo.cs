/*
 * Stores a scheduling calendar's settings: the week start, working weekdays, working hours,
 * time-slot length, allowed date range, holidays, weekend exceptions, display formats, culture and
 * DateTime kind. Each setter normalizes its input and raises PropertyChanged, and changes to the
 * date range also raise SelectedDaysChanged. Internal helpers serve the views: week boundaries and
 * week numbers, whether a day or time is working, clamping dates to the range, converting between
 * storage time and display time, and localized day, month and ordinal names. FirstDate and
 * LastDate keep each other ordered, and LastTime is derived from LastDate. WorkDays is a list of
 * DayOfWeek that keeps a back-reference to its CalendarInfo, so a bulk replacement can notify it.
 */
using System;
using System.Globalization;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel.Design;
using C1.Win.MisaVia.Localization;
using C1.Win.MisaVia.Localization.Strings;
using C1.Localization;
using System.Runtime.CompilerServices;
using SmartAssembly.Attributes;
using MisaViaStrings = C1.Win.MisaVia.Localization.Strings.MisaVia.Strings;

namespace C1.MisaVia
{
	/// <summary>
	/// Holds information about working days and non-working days.
	/// </summary>
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	public class CalendarInfo : Component, INotifyPropertyChanged
	{
		/// <summary>
		/// Holds 7 as a marker meaning "use the culture's first day of week". Any other value is a
		/// DayOfWeek assigned through WeekStart.
		/// </summary>
		private int _weekStart;
		private TimeSpan _timeScale;
		private WorkDays _workDays;
		private TimeSpan _startDayTime;
		private TimeSpan _endDayTime;
		/// <summary>
		/// IsWorkingDay compares entries as whole DateTime values, so an entry matches a day only
		/// if it is at midnight.
		/// </summary>
		private List<DateTime> _holidays;
		private List<DateTime> _weekendExceptions;
		private string _dateFormatString;
		private string _timeFormatString;
		private DateTime _firstDate;
		/// <summary>
		/// True only when FirstDate was set to something other than DateTime.MinValue.
		/// ShouldSerializeFirstDate reads it, so the rolling default of today minus one year is not
		/// persisted.
		/// </summary>
		private bool _firstDateAssigned;
		private DateTime _lastDate;
		private bool _lastDateAssigned;
		/// <summary>
		/// The midnight after LastDate, kept in step by SetLastDate. It serves as an exclusive
		/// upper bound for time values.
		/// </summary>
		private DateTime _lastTime;
		private DateTimeKind _dateTimeKind;
        private CultureInfo _cultureInfo;
		/// <summary>
		/// Default culture shared by all instances and by the static name helpers. Culture fills it
		/// lazily.
		/// </summary>
		private static CultureInfo _culture;

		#region SelectedDaysChanged

		private EventHandler _selectedDaysChanged;

        /// <summary><b>SelectedDaysChanged</b> event fires when the range of selected days was changed.</summary>
		[C1Description("CalendarInfo.SelectedDaysChanged", "Fired when the range of selected days was changed.")]
		public event System.EventHandler SelectedDaysChanged
		{
			add { _selectedDaysChanged += value; }
			remove { _selectedDaysChanged -= value; }
		}
		/// <summary>
		/// Raised by FirstDate, LastDate and SetDateRange whenever the allowed date range moves.
		/// </summary>
		private void OnSelectedDaysChanged()
		{
			if (_selectedDaysChanged != null)
				_selectedDaysChanged(this, null);
		}

		#endregion

		#region  PropertyChanged event

		private PropertyChangedEventHandler _propertyChanged;

        /// <summary><b>PropertyChanged</b> event fires when the property of CalendarInfo object was changed.</summary>
		[C1Description("CalendarInfo.PropertyChanged", "Fired when the property of CalendarInfo object was changed.")]
		public event PropertyChangedEventHandler PropertyChanged
		{
			add { _propertyChanged += value; }
			remove { _propertyChanged -= value; }
		}
		/// <summary>
		/// Internal so the WorkDays collection can notify its owning calendar after bulk changes.
		/// </summary>
		internal void RaisePropertyChanged(string propName)
		{
			if (_propertyChanged != null)
				_propertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#endregion

		#region Ctor

        /// <summary>
        /// Creates new instance of the CalendarInfo object.
        /// </summary>
		internal CalendarInfo()
		{
			// 7 is not a DayOfWeek value, so WeekStart follows the CultureInfo until a day is
			// assigned.
			_weekStart = 7;
			_timeScale = TimeSpan.FromMinutes(30);
			_workDays = new WorkDays(this);
			_workDays.Add(DayOfWeek.Monday);
			// Starts from Monday and appends the day after the previous one on each pass, giving
			// Monday through Friday. The Saturday check wraps to Sunday because DayOfWeek.Saturday
			// + 1 is not a defined day.
			for (int i = 0; i < 4; i++)
			{
				if (_workDays[i] == DayOfWeek.Saturday)
					_workDays.Add(DayOfWeek.Sunday);
				else
					_workDays.Add(_workDays[i] + 1);
			}

			_startDayTime = TimeSpan.FromHours(7);
			_endDayTime = TimeSpan.FromHours(19);
            
			// The default allowed range is one year either side of today. SetLastDate is used
			// instead of the property, so no events fire and _lastDateAssigned stays false.
			_firstDate = DateTime.Today.AddYears(-1); 
			this.SetLastDate(DateTime.Today.AddYears(1));

			_holidays = new List<DateTime>();
			_weekendExceptions = new List<DateTime>();
			// Resolves through the instance CultureInfo property, which at this point falls back
			// to the static Culture.
			_dateFormatString = CultureInfo.DateTimeFormat.ShortDatePattern;
			_timeFormatString = "t";
		}

		#endregion

		#region Culture
        /// <summary>
        /// Gets or sets the default <see cref= "System.Globalization.CultureInfo"/> object used by <see cref="CalendarInfo"/> objects.
        /// </summary>
		public static CultureInfo Culture
		{
			// Captures the current culture on first read and keeps it, so later changes to the
			// thread culture are not picked up. Assigning null makes the next read capture it
			// again.
			get { if (_culture == null) _culture = CultureInfo.CurrentCulture; return _culture; }
			set { _culture = value; }
		}

        /// <summary>
        /// Holds culture-specific information used by MisaVia component.
        /// </summary>
		[C1Category("CalendarInfo")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(typeof(CultureInfo), "")]
		[C1Description("CalendarInfo.CultureInfo", "Holds culture-specific information used by MisaVia components.")]
		public CultureInfo CultureInfo
		{
            // An instance with no culture of its own follows the shared static Culture, so
            // changing Culture affects it.
            get { return _cultureInfo ?? Culture; }
			set 
            { 
                // Raises PropertyChanged even when the same culture is assigned again.
                _cultureInfo = value;
				RaisePropertyChanged("CultureInfo");
            }
		}

		#endregion

		#region DateFormatString

        /// <summary>
        /// Format string to display dates in appointments and built-in dialogs.
        /// </summary>
		[DefaultValue("d")]
		[C1Category("CalendarInfo")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[C1Description("CalendarInfo.DateFormatString", "Format string to display dates in appointments and built-in dialogs.")]
		public string DateFormatString
		{
			get { return _dateFormatString; }
			set 
			{
				if (_dateFormatString != value)
				{
					_dateFormatString = value;
					RaisePropertyChanged("DateFormatString");
				}
			}
		}

		#endregion

		#region TimeFormatString

        /// <summary>
        /// Format string to display time in appointments and built-in dialogs.
        /// </summary>
		[C1Category("CalendarInfo")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue("t")]
		[C1Description("CalendarInfo.TimeFormatString", "Format string to display times in appointments and built-in dialogs.")]
		public string TimeFormatString
		{
			get { return _timeFormatString; }
			set 
			{
				if (_timeFormatString != value)
				{
					_timeFormatString = value;
					RaisePropertyChanged("TimeFormatString");
				}
			}
		}

		#endregion

		#region WeekStart

        /// <summary>
        /// Gets or sets the day considered as the start of the week.
        /// </summary>
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.WeekStart", "The first working day of the week.")]
		[TypeConverter(typeof(DayOfWeekConverter))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public DayOfWeek WeekStart
		{
			get
			{
				// With no explicit start stored, the culture's FirstDayOfWeek is used, so the
				// result changes with CultureInfo.
				if (_weekStart == 7)
					return CultureInfo.DateTimeFormat.FirstDayOfWeek;
				return (DayOfWeek)_weekStart;
			}
			set
			{
				if (_weekStart != (int)value)
				{
					_weekStart = (int)value;
					RaisePropertyChanged("WeekStart");
				}
			}
		}

		/// <summary>
		/// Walks back at most six days from the date's midnight to the nearest WeekStart day. For
		/// example, with WeekStart Monday a Thursday returns the Monday three days earlier, and a
		/// Monday returns itself.
		/// </summary>
		internal DateTime GetWeekStartDate(DateTime date)
		{
			date = date.Date;
			while (date.DayOfWeek != this.WeekStart)
				date = date.AddDays(-1);
			return date;
		}

		/// <summary>
		/// Gets the last day of the date's week.
		/// </summary>
		internal DateTime GetWeekEnd(DateTime date)
		{
			return GetWeekStartDate(date).AddDays(6);
		}

		/// <summary>
		/// Gets the date without time, kept within FirstDate and LastDate.
		/// </summary>
		internal DateTime NormalizeDate(DateTime date)
		{
			date = date.Date;
			// Drops the time of day, then clamps to FirstDate..LastDate inclusive, so any moment
			// on LastDate returns LastDate.
			return date < FirstDate ? FirstDate : date > LastDate ? LastDate : date;
		}

		#endregion

		#region WorkDays

        /// <summary>
        /// Gets or sets the collection of the week days considered as working.
        /// </summary>
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.WorkDays", "The list of working days of a week.")]
		[RefreshProperties(RefreshProperties.All)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public WorkDays WorkDays
		{
			// Recreates an empty collection bound to this calendar whenever the field is null, so
			// readers never get null.
			get { return _workDays ?? (_workDays = new WorkDays(this)); }
			set
			{
				// Compares references, so assigning the same collection object again does nothing
				// even if its contents were edited.
				if (_workDays != value)
				{
					_workDays = value;
					if (value != null)
					{
						// Sorting orders the days by enum value, Sunday first. The back-reference
						// lets the collection's AddRange notify this calendar.
						_workDays.Sort();
						_workDays.calendar = this;
					}
					RaisePropertyChanged("WorkDays");
				}
			}
		}

		/// <summary>
		/// Gets or sets the value determinig whether there are non-working days or not.
		/// </summary>
		[DefaultValue(false)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool NoWorkingDays
		{
			// Reads true only for an empty collection. Setting false is ignored; setting true
			// clears all working days and raises WorkDays explicitly, because List.Clear reports
			// nothing.
			get { return WorkDays.Count == 0; }
			set 
			{
				if (value)
				{
					WorkDays.Clear();
					RaisePropertyChanged("WorkDays");
				}
			}
		}

		#endregion

		#region TimeScale

        /// <summary>
        /// Gets or sets time interval for displaying time slots.
        /// </summary>
		[Browsable(false)]
		public TimeSpan TimeScale
		{
			get { return _timeScale; }
			set
			{
				if (_timeScale != value)
				{
					// Snaps the requested span to a supported slot length: for example, 12 minutes
					// gives 10, 40 gives 30 and 90 gives 60.
					double minutes = value.TotalMinutes;
					int min = 120;
					if (minutes < 5.5)
						min = 5;
					else if (minutes < 8)
						min = 6;
					else if (minutes < 13.5)
						min = 10;
					else if (minutes < 17.5)
						min = 15;
					else if (minutes < 25)
						min = 20;
					else if (minutes < 45)
						min = 30;
					else if (minutes < 120)
						min = 60;
					else
						if (1440 % (int)minutes == 0)
							min = (int)minutes;

					// From 120 minutes up, a truncated whole-minute value that divides a day
					// evenly is kept, and anything else falls back to 120. For example, 180 stays
					// 180, but 150 becomes 120 because 1440 % 150 is 90. Only the snapped value is
					// compared, so a request that snaps to the current scale raises nothing.
					if (_timeScale.TotalMinutes != min)
					{
						_timeScale = TimeSpan.FromMinutes(min);
						RaisePropertyChanged("TimeScale");
					}
				}
			}
		}

        /// <summary>
        /// Gets or sets time interval for displaying time slots.
        /// </summary>
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.TimeInterval", "The default time interval for displaying time slots.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(TimeScaleEnumConverter))]
		[DefaultValue(TimeScaleEnum.ThirtyMinutes)]
		public TimeScaleEnum TimeInterval
		{
			// Uses the enum's numeric values as minute counts in both directions.
			get { return (TimeScaleEnum)(int)_timeScale.TotalMinutes; }
			set
			{
				if (_timeScale.TotalMinutes != (int)value)
				{
					// Applies none of TimeScale's snapping, and reports the change under the name
					// TimeScale.
					_timeScale = TimeSpan.FromMinutes((int)value);
					RaisePropertyChanged("TimeScale");
				}
			}
		}
		#endregion

		#region StartDayTime

        /// <summary>
        /// Gets or sets the start time of the work day.
        /// </summary>
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.StartDayTime", "The start time of the working day.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public TimeSpan StartDayTime
		{
			get { return _startDayTime; }
			set
			{
				if (_startDayTime != value)
				{
					_startDayTime = value;
					RaisePropertyChanged("StartDayTime");
				}
			}
		}

		#endregion

		#region EndDayTime

        /// <summary>
        /// Gets or sets the end time of the work day.
        /// </summary>
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.EndDayTime", "The end time of the working day.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public TimeSpan EndDayTime
		{
			get { return _endDayTime; }
			set
			{
				if (_endDayTime != value)
				{
					_endDayTime = value;
					RaisePropertyChanged("EndDayTime");
				}
			}
		}

		#endregion

		#region FirstDate

        /// <summary>
        /// Gets or sets the first date displayed on the SchedulView.
        /// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.FirstDate", "The minimum date allowed.")]
		public DateTime FirstDate
		{
			get { return _firstDate; }
			set
			{
				// Drops the time of day before comparing, so assigning another moment on the
				// current first date does nothing.
				DateTime d = value.Date;
				if (_firstDate != d)
				{
					// DateTime.MinValue acts as a reset: it clears the assigned flag and restores
					// the default of today minus one year.
					_firstDateAssigned = value != DateTime.MinValue;
					if (value == DateTime.MinValue)
						d = DateTime.Today.AddYears(-1);
					// Keeps FirstDate strictly before LastDate. For example, a new FirstDate five
					// days after the current LastDate moves LastDate to one month after the new
					// FirstDate, through LastDate's own setter and events, before _firstDate is
					// stored.
					if (LastDate <= d)
						LastDate = d.AddMonths(1);
					_firstDate = d;
					OnSelectedDaysChanged();
					RaisePropertyChanged("FirstDate");
				}
			}
		}

		/// <summary>
		/// Follows the designer's ShouldSerialize convention: FirstDate is written only when
		/// explicitly assigned, not while it holds the rolling default.
		/// </summary>
		[DoNotObfuscate]
		protected internal bool ShouldSerializeFirstDate()
		{
			return _firstDateAssigned;
		}

		#endregion

		#region LastDate

        /// <summary>
        /// Gets or sets the last date displayed on the SchedulView.
        /// </summary>
		[C1Description("CalendarInfo.LastDate", "The maximum date allowed.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[C1Category("CalendarInfo")]
		public DateTime LastDate
		{
			get { return _lastDate; }
			set
			{
				DateTime d = value.Date;
				if (_lastDate != d)
				{
					_lastDateAssigned = value != DateTime.MinValue;
					// MinValue resets to today plus one year and clears the assigned flag.
					if (d == DateTime.MinValue)
						d = DateTime.Today.AddYears(1);
					// A date before FirstDate becomes one month after FirstDate. A date equal to
					// FirstDate is accepted, giving a one-day range.
					if (d < _firstDate)
						d = _firstDate.AddMonths(1);
					SetLastDate(d);
					OnSelectedDaysChanged();
					RaisePropertyChanged("LastDate");
				}
			}
		}

		[DoNotObfuscate]
		protected internal bool ShouldSerializeLastDate()
		{
			return _lastDateAssigned;
		}

		/// <summary>
		/// Every change of the last date goes through here, so _lastTime stays the midnight after
		/// it.
		/// </summary>
		private void SetLastDate(DateTime d)
		{
			_lastDate = d.Date;
			_lastTime = _lastDate.AddDays(1);
		}

		internal DateTime LastTime
		{
			get { return _lastTime; }
		}

		/// <summary>
		/// Sets both ends without the properties' ordering checks, defaults, assigned flags or
		/// PropertyChanged. SelectedDaysChanged fires at most once, and only if either end actually
		/// changed.
		/// </summary>
		internal void SetDateRange(DateTime firstDate, DateTime lastDate)
		{
			bool fire = false;
			if (_firstDate != firstDate.Date)
			{
				_firstDate = firstDate.Date;
				fire = true;
			}
			if (_lastDate != lastDate.Date)
			{
				SetLastDate(lastDate);
				fire = true;
			}
			if (fire)
				OnSelectedDaysChanged();
		}

		#endregion

		#region Holidays

        /// <summary>
        /// Gets or sets the collection of holidays.
        /// </summary>
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.Holidays", "The list of holidays.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<DateTime> Holidays
		{
			get { return _holidays; }
		}
        
		#endregion
        
		#region WeekendExceptions

        /// <summary>
        /// Gets or sets the collection of week rest days considered as a working days.
        /// </summary>
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.WeekendExceptions", "The list of working weekend days.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<DateTime> WeekendExceptions
		{
			get { return _weekendExceptions; }
		}

		#endregion

		#region DateTimeKind

        /// <summary>
        /// Gets or sets a value indicating whether a DateTime object represents a time based on the local time, Coordinated Universal Time (UTC), or neither.
        /// </summary>
		[DefaultValue(DateTimeKind.Unspecified)]
		[C1Category("CalendarInfo")]
		[C1Description("CalendarInfo.DateTimeKind", "DateTime kind.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public DateTimeKind DateTimeKind
		{
			get { return _dateTimeKind; }
			set 
			{
				if (_dateTimeKind != value)
				{
					_dateTimeKind = value;
					RaisePropertyChanged("DateTimeKind");
				}
			}
		}

		internal int GetWeekNumber(DateTime date)
		{
			CultureInfo ci = this.CultureInfo;			
			// Uses the culture's calendar and week rule, but this calendar's WeekStart.
			int weekNumber = ci.Calendar.GetWeekOfYear(date.Date, ci.DateTimeFormat.CalendarWeekRule, this.WeekStart);
			// Week 53 can belong to the next year. If the date seven days later is week 2, this
			// date already lies in the next year's first week, so 1 is returned; a late-December
			// date numbered 53 whose following week is numbered 2 reports 1.
			if (weekNumber > 52)
			{
				// day before next year's first week starts
				if (ci.Calendar.GetWeekOfYear(date.Date.AddDays(7), ci.DateTimeFormat.CalendarWeekRule, this.WeekStart) == 2)
					weekNumber = 1;
			}
			return weekNumber;
		}
        
		[DoNotObfuscate]
        internal bool IsWorkingDay(DateTime day)
		{
			day = day.Date;
			// A day is working if its weekday is in WorkDays or the date is in WeekendExceptions.
			// Being listed in Holidays overrides both. Entries that carry a time of day never
			// match.
			if (!WorkDays.Contains(day.DayOfWeek) && !_weekendExceptions.Contains(day))
				return false;
			if (_holidays.Contains(day))
				return false;
			return true;
		}
        
		[DoNotObfuscate]
        internal bool IsWorkingInterval(DateTime start, DateTime end)
		{
			// Tests only start's time of day. When the end time is after the start time, the
			// window is [start, end); otherwise it wraps midnight, so with 22:00 to 06:00 both
			// 23:00 and 03:00 are working and 12:00 is not. Equal start and end times make every
			// time working.
			TimeSpan s = start.TimeOfDay;
			if (_endDayTime > _startDayTime)
				return s >= _startDayTime && s < _endDayTime;
			return s >= _startDayTime || s < _endDayTime;
		}

		internal DateTime ToStorageTime(DateTime value)
		{
			// consider value as UTC time
			if (DateTimeKind == DateTimeKind.Utc)
			{
				// convert value to local time and then to UTC
				if (value.Kind == DateTimeKind.Unspecified)
					DateTime.SpecifyKind(value, DateTimeKind.Local);
				// ToUniversalTime treats Unspecified values as local time. When DateTimeKind is
				// not Utc, values are stored unchanged.
				return value.ToUniversalTime();
			}
			// consider value as local time
			return value;
		}

		internal DateTime ToDisplayTime(DateTime value)
		{
			DateTime res = value;
			// domain table contain DateTime value without Kind specified
			if (value.Kind == DateTimeKind.Unspecified)
			{
				// consider value as UTC
				if (DateTimeKind == DateTimeKind.Utc)
					res = DateTime.SpecifyKind(value, DateTimeKind.Utc);
				else // consider value as local
					res = DateTime.SpecifyKind(value, DateTimeKind.Local);
			}
			return res.ToLocalTime();
		}

		#endregion

        /// <summary>
        /// Copies backing fields directly and skips the setters: no TimeScale snapping, no
        /// date-order checks, no per-property events and no SelectedDaysChanged. A single
        /// PropertyChanged with an empty name is raised at the end.
        /// </summary>
        internal void CopyFrom(CalendarInfo info)
		{
			// Copies the resolved week start, so a source that follows its culture gives a fixed
			// day here.
			_weekStart = (int)info.WeekStart;
			_timeScale = info.TimeScale;
			_dateTimeKind = info.DateTimeKind;
			this.WorkDays.Clear();
			// info.WorkDays is a WorkDays, not an array, so List.AddRange runs, with no sorting
			// and no WorkDays notification.
			this.WorkDays.AddRange(info.WorkDays);
			_startDayTime = info.StartDayTime;
			_endDayTime = info.EndDayTime;
			_firstDate = info.FirstDate;

			this.Holidays.Clear();
			// Copies the contents element by element, so the two calendars do not share lists.
			this.Holidays.AddRange(info.Holidays);
			this.WeekendExceptions.Clear();
			this.WeekendExceptions.AddRange(info.WeekendExceptions);
			_dateFormatString = info.DateFormatString;
			_timeFormatString = info.TimeFormatString;
			SetLastDate(info.LastDate);
			// Copies the resolved culture, pinning this instance to it even if the source was
			// following the static Culture.
			_cultureInfo = info.CultureInfo;
			RaisePropertyChanged("");
		}

		#region DayOfWeek

		[DoNotObfuscate]
		internal static string GetDayOfWeekName(DayOfWeek day)
		{
			// Uses the shared static Culture rather than any instance's CultureInfo.
			return GetDayOfWeekName(day, CalendarInfo.Culture);
		}

		[DoNotObfuscate]
		internal static string GetDayOfWeekName(DayOfWeek day, CultureInfo culture)
		{
			return culture.DateTimeFormat.GetDayName(day);
		}

		[DoNotObfuscate]
		internal static string GetMonthName(int month)
		{
			return GetMonthName(month, CalendarInfo.Culture);
		}

		[DoNotObfuscate]
		internal static string GetMonthName(int month, CultureInfo culture)
		{
			return culture.DateTimeFormat.GetMonthName(month);
		}

		[DoNotObfuscate]
		internal static string GetGenitiveMonthName(int month, CultureInfo culture)
		{
			// Genitive names are indexed from zero, so month 1 selects the first entry. A month
			// outside the array throws IndexOutOfRangeException.
			return culture.DateTimeFormat.MonthGenitiveNames[month - 1];
		}

		[DoNotObfuscate]
		internal string GetGenitiveMonthName(int month)
		{
			return GetGenitiveMonthName(month, CultureInfo);
		}

		#endregion

		#region GetInstanceName

		[DoNotObfuscate]
		internal static string GetInstanceName(WeekOfMonthEnum instance)
		{
			// Uses the thread's current culture, not CalendarInfo.Culture.
			return GetInstanceName(instance, Thread.CurrentThread.CurrentCulture);
		}

		[DoNotObfuscate]
		internal static string GetInstanceName(WeekOfMonthEnum instance, CultureInfo culture)
		{
			string lang = culture.TwoLetterISOLanguageName;
			string strEn = "";
			string str = "";
			// The first switch gets the English word, which is used only for comparison. Any value
			// other than the five handled returns an empty string.
			switch (instance)
			{
				case WeekOfMonthEnum.First:
					strEn = "first";
					break;
				case WeekOfMonthEnum.Second:
					strEn = "second";
					break;
				case WeekOfMonthEnum.Third:
					strEn = "third";
					break;
				case WeekOfMonthEnum.Fourth:
					strEn = "fourth";
					break;
				case WeekOfMonthEnum.Last:
					strEn = "last";
					break;
				default:
					return "";
			}
			// The second switch fetches the localized word for the same value.
			switch (instance)
			{
				case WeekOfMonthEnum.First:
					str = MisaViaStrings.Item("First", culture);
					break;
				case WeekOfMonthEnum.Second:
					str = MisaViaStrings.Item("Second", culture);
					break;
				case WeekOfMonthEnum.Third:
					str = MisaViaStrings.Item("Third", culture);
					break;
				case WeekOfMonthEnum.Fourth:
					str = MisaViaStrings.Item("Fourth", culture);
					break;
				case WeekOfMonthEnum.Last:
					str = MisaViaStrings.Item("Last", culture);
					break;
			}
			// In French the localized word can equal the English "second", so it is kept rather
			// than treated as untranslated.
			if (str == "second" && lang == "fr")
				return str;	// string is "second", not "seconde"
			// For languages other than English and Japanese, a localized word equal to the English
			// one is treated as untranslated and replaced by the enum's numeric value as text.
			if (lang != "en" && lang != "ja" && str.Equals(strEn))
				return ((int)instance).ToString();
			return str;
		}

		#endregion

		internal static DateTime ParseDate(string strValue)
		{
			// Parses with the invariant culture, so the text format does not depend on user
			// settings. The result is tagged Local whatever the text said, and malformed text
			// throws FormatException from DateTime.Parse.
			return DateTime.SpecifyKind(DateTime.Parse(strValue, CultureInfo.InvariantCulture), DateTimeKind.Local);
		}
	}

    /// <summary>
    /// Contains collection of working days of the week.
    /// </summary>
	public class WorkDays : List<DayOfWeek>
	{
        /// <summary>
        /// Binds the collection to its calendar so that AddRange can raise WorkDays on it.
        /// </summary>
        internal WorkDays(CalendarInfo info)
		{
			calendar = info;
		}

        /// <summary>
        /// Creates an empty instance of WorkDays collection.
        /// </summary>
        public WorkDays()
		{
		}

        /// <summary>
        /// Replaces the contents of the WorkDays with the elements of the specified array.
        /// </summary>
		public new void AddRange(DayOfWeek[] items)
		{
			// Replaces the contents instead of appending: it clears, adds the array items, then
			// sorts by DayOfWeek value. Duplicates in the array are kept.
			Clear();
			foreach(DayOfWeek item in items)
				Add(item);
			Sort();
			// Only a collection bound to a calendar notifies. One made with the public constructor
			// stays silent until it is assigned to CalendarInfo.WorkDays.
			if (calendar != null)
			calendar.RaisePropertyChanged("WorkDays");
		}

        /// <summary>
        /// Returns comma separated list of days.
        /// </summary>
		public override string ToString()
		{
			char separator = ',';
			DayOfWeekConverter converter = new DayOfWeekConverter();
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
			foreach (DayOfWeek day in this)
			{
				// Renders each day through DayOfWeekConverter in the thread culture and joins the
				// days with commas and no spaces. The trailing comma is removed, and an empty
				// collection gives an empty string.
				strBuild.Append((string)converter.ConvertTo(null, culture, day, typeof(string)));
				strBuild.Append(separator);
			}
			if (strBuild.Length > 0)
				strBuild.Remove(strBuild.Length - 1, 1);
			return strBuild.ToString();
		}

		/// <summary>
		/// Back-reference to the owning calendar, set by the internal constructor and by
		/// CalendarInfo.WorkDays. It is null for stand-alone collections.
		/// </summary>
		internal CalendarInfo calendar;
	}	
}
