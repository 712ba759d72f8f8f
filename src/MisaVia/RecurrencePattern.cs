using System;
using System.Collections.Generic;

namespace C1.MisaVia
{
	/// <summary>
	/// How a recurring appointment repeats, with its changed and removed occurrences.
	/// </summary>
	public class RecurrencePattern
	{
		private DateTime _endDate = DateTime.MaxValue.Date;
		private int _occurrences;

		internal RecurrencePattern(Appointment parent)
		{
			ParentAppointment = parent;
			PatternStartDate = parent.Start.Date;
			RecurrenceType = RecurrenceTypeEnum.Weekly;
			Interval = 1;
			DayOfWeekMask = (WeekDaysEnum)(1 << (int)parent.Start.DayOfWeek);
			DayOfMonth = parent.Start.Day;
			MonthOfYear = parent.Start.Month;
			Instance = WeekOfMonthEnum.First;
			WeekStart = CalendarInfo.Culture.DateTimeFormat.FirstDayOfWeek;
			NoEndDate = true;
			Exceptions = new List<Appointment>();
			RemovedOccurrences = new List<Appointment>();
		}

		public Appointment ParentAppointment { get; private set; }

		public RecurrenceTypeEnum RecurrenceType { get; set; }

		/// <summary>
		/// Gets or sets the step in days, weeks, months or years.
		/// </summary>
		public int Interval { get; set; }

		/// <summary>
		/// Gets or sets the days of a weekly pattern, or the days counted by an Nth pattern.
		/// </summary>
		public WeekDaysEnum DayOfWeekMask { get; set; }

		public int DayOfMonth { get; set; }

		public int MonthOfYear { get; set; }

		/// <summary>
		/// Gets or sets which of the matching days in the month an Nth pattern takes.
		/// </summary>
		public WeekOfMonthEnum Instance { get; set; }

		public DateTime PatternStartDate { get; set; }

		// the first day of the week that weekly intervals count from
		internal DayOfWeek WeekStart { get; set; }

		/// <summary>
		/// Gets or sets the last date; with a count it is the date of the last occurrence, worked out from the pattern as it is now.
		/// </summary>
		public DateTime PatternEndDate
		{
			get
			{
				DateTime end = _endDate;
				if (_occurrences > 0)
					foreach (DateTime d in GetDates(DateTime.MaxValue.Date))
						end = d;
				return end;
			}
			set
			{
				_endDate = value.Date;
				_occurrences = 0;
				NoEndDate = false;
			}
		}

		/// <summary>
		/// Gets or sets the number of occurrences; 0 when the series ends by date or not at all.
		/// </summary>
		public int Occurrences
		{
			get { return _occurrences; }
			set
			{
				_occurrences = value;
				NoEndDate = false;
				_endDate = DateTime.MaxValue.Date;
			}
		}

		public bool NoEndDate { get; set; }

		/// <summary>
		/// Gets the changed or added occurrences.
		/// </summary>
		public List<Appointment> Exceptions { get; private set; }

		/// <summary>
		/// Gets the deleted occurrences (matched by date).
		/// </summary>
		public List<Appointment> RemovedOccurrences { get; private set; }

		internal void SetNoEndDate()
		{
			_endDate = DateTime.MaxValue.Date;
			_occurrences = 0;
			NoEndDate = true;
		}

		internal void CopyFrom(RecurrencePattern p)
		{
			RecurrenceType = p.RecurrenceType;
			Interval = p.Interval;
			DayOfWeekMask = p.DayOfWeekMask;
			DayOfMonth = p.DayOfMonth;
			MonthOfYear = p.MonthOfYear;
			Instance = p.Instance;
			WeekStart = p.WeekStart;
			PatternStartDate = p.PatternStartDate;
			_endDate = p._endDate;
			_occurrences = p._occurrences;
			NoEndDate = p.NoEndDate;
			Exceptions.Clear();
			RemovedOccurrences.Clear();
			foreach (Appointment a in p.Exceptions)
			{
				a.ParentRecurrence = ParentAppointment;
				Exceptions.Add(a);
			}
			foreach (Appointment a in p.RemovedOccurrences)
			{
				a.ParentRecurrence = ParentAppointment;
				RemovedOccurrences.Add(a);
			}
		}

		/// <summary>
		/// Returns whether the pattern has an occurrence on the date of day.
		/// </summary>
		public bool IncludesDate(DateTime day, CalendarInfo info)
		{
			day = day.Date;
			foreach (DateTime d in GetDates(day))
			{
				if (d == day)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the dates of the occurrences from start to end inclusive, up to info.LastDate.
		/// </summary>
		public List<DateTime> GetInclusiveDates(DateTime start, DateTime end, CalendarInfo info)
		{
			List<DateTime> list = new List<DateTime>();
			end = end.Date;
			if (info != null && end > info.LastDate)
				end = info.LastDate;
			foreach (DateTime d in GetDates(end))
			{
				if (d >= start.Date)
					list.Add(d);
			}
			return list;
		}

		/// <summary>
		/// Returns the occurrences and exceptions that overlap start..end, less the removed ones.
		/// </summary>
		internal List<Appointment> GetOccurrences(DateTime start, DateTime end, CalendarInfo info)
		{
			List<Appointment> list = new List<Appointment>();
			Appointment master = ParentAppointment;
			HashSet<DateTime> skip = new HashSet<DateTime>();
			foreach (Appointment a in RemovedOccurrences)
				skip.Add(a.Start.Date);
			foreach (Appointment a in Exceptions)
			{
				skip.Add(GetOriginalDate(a));
				if (a.Overlaps(start, end))
					list.Add(a);
			}
			DateTime from = start.Date - master.Duration - TimeSpan.FromDays(1);
			foreach (DateTime d in GetInclusiveDates(from, end, info))
			{
				Appointment o = skip.Contains(d) ? null : master.CreateOccurrence(d + master.Start.TimeOfDay);
				if (o != null && o.Overlaps(start, end))
					list.Add(o);
			}
			return list;
		}

		// the date of the occurrence an exception replaces
		internal static DateTime GetOriginalDate(Appointment a)
		{
			if (a.outlookShare != null && a.outlookShare.recurrenceOriginalDate != DateTime.MinValue)
				return a.outlookShare.recurrenceOriginalDate.Date;
			return a.Start.Date;
		}

		/// <summary>
		/// Notifies the parent appointment of the changed pattern.
		/// </summary>
		internal void OnPatternChanged()
		{
			ParentAppointment.OnChanged("RecurrencePattern");
		}

		// occurrence dates in order, up to the pattern end, the count and until
		private IEnumerable<DateTime> GetDates(DateTime until)
		{
			if (until > _endDate)
				until = _endDate;
			int n = 0;
			int step = Math.Max(1, Interval);
			DateTime first = PatternStartDate.Date;
			for (int k = 0; ; k++)
			{
				DateTime p;
				List<DateTime> dates = new List<DateTime>();
				switch (RecurrenceType)
				{
					case RecurrenceTypeEnum.Daily:
						p = first.AddDays((double)k * step);
						dates.Add(p);
						break;
					case RecurrenceTypeEnum.Weekly:
						p = first.AddDays(-(((int)first.DayOfWeek - (int)WeekStart + 7) % 7)).AddDays(7.0 * k * step);
						for (int i = 0; i < 7; i++)
						{
							if (HasDay(p.AddDays(i)))
								dates.Add(p.AddDays(i));
						}
						break;
					case RecurrenceTypeEnum.Monthly:
					case RecurrenceTypeEnum.MonthlyNth:
						p = first.AddDays(1 - first.Day).AddMonths(k * step);
						AddMonthDates(dates, p, RecurrenceType == RecurrenceTypeEnum.MonthlyNth);
						break;
					default:
						p = new DateTime(first.Year, 1, 1).AddYears(k * step);
						AddMonthDates(dates, p.AddMonths(MonthOfYear - 1), RecurrenceType == RecurrenceTypeEnum.YearlyNth);
						break;
				}
				if (p > until)
					yield break;
				foreach (DateTime d in dates)
				{
					if (d < first)
						continue;
					if (d > until || (_occurrences > 0 && n >= _occurrences))
						yield break;
					n++;
					yield return d;
				}
				if (p.Year >= 9998)
					yield break;
			}
		}

		private bool HasDay(DateTime d)
		{
			return (DayOfWeekMask & (WeekDaysEnum)(1 << (int)d.DayOfWeek)) != 0;
		}

		// adds the day of the month, or the Instance-th matching weekday, of the month starting at m
		private void AddMonthDates(List<DateTime> dates, DateTime m, bool nth)
		{
			int days = DateTime.DaysInMonth(m.Year, m.Month);
			if (!nth)
			{
				if (DayOfMonth <= days)
					dates.Add(m.AddDays(DayOfMonth - 1));
				return;
			}
			List<DateTime> match = new List<DateTime>();
			for (int i = 0; i < days; i++)
			{
				if (HasDay(m.AddDays(i)))
					match.Add(m.AddDays(i));
			}
			int index = Instance == WeekOfMonthEnum.Last ? match.Count - 1 : (int)Instance - 1;
			if (index >= 0 && index < match.Count)
				dates.Add(match[index]);
		}
	}

	/// <summary>
	/// Raw recurrence data of a VEVENT, kept while a file is read.
	/// </summary>
	internal class RecurrenceInfo
	{
		public List<RecurrenceRule> patterns = new List<RecurrenceRule>();
		public List<RecurrenceRule> exceptionRules = new List<RecurrenceRule>();
		public List<DateTime> recurrenceAdditions = new List<DateTime>();
		public List<DateTime> recurrenceExceptions = new List<DateTime>();
		public List<Period> rangeAdditions = new List<Period>();
		public List<Period> rangeExceptions = new List<Period>();
		public int sequence;
		public DateTime recurrenceOriginalDate = DateTime.MinValue;
		public int range;
		public string globalAppointmentID;
	}
}
