/*
 * Turns appointments into iCalendar text and reads iCalendar values back. Writing goes from
 * WriteEvent to WriteVEvent, which writes one VEVENT for the appointment and, for a master, one
 * per changed occurrence that shares the master's UID; WriteRecurrence adds RRULE, EXDATE and
 * RDATE, and TimeZoneBlock writes the local zone. Reading is done piece by piece: property values
 * go to TryParseDateTime, TryParseDuration, RecurrenceRuleParser and PeriodListParser. The two
 * CanParse methods each take the reader and consume a VALARM or VTIMEZONE block up to its END
 * line. Dates are written and parsed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace C1.MisaVia
{
	/// <summary>
	/// Writes and parses the iCalendar lines of events, dates and alarms.
	/// </summary>
	internal static class CalendarStreamHelper
	{
		/// <summary>
		/// Local date-time with seconds and no Z suffix; the parser also accepts it without
		/// seconds, and accepts the date-only DateFormat.
		/// </summary>
		private const string DateTimeFormat = "yyyyMMdd'T'HHmmss";
		private const string DateFormat = "yyyyMMdd";
		/// <summary>
		/// Indexed by (int)DayOfWeek with Sunday first; index i is also the bit 1 &lt;&lt; i in the
		/// WeekDaysEnum masks built and read here.
		/// </summary>
		internal static readonly string[] DayCodes = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

		#region ** writing

		/// <summary>
		/// Writes a VEVENT for the appointment, and one for each changed occurrence of a master.
		/// </summary>
		public static void WriteEvent(StreamWriter sw, Appointment appointment)
		{
			// For a master, each exception that stands in for a regular occurrence follows as its
			// own VEVENT; other exceptions appear only as RDATE values inside the master's VEVENT.
			WriteVEvent(sw, appointment, null);
			if (!appointment.IsRecurring)
				return;
			RecurrencePattern pattern = appointment.GetRecurrencePattern();
			foreach (Appointment e in pattern.Exceptions)
			{
				if (IsChangedOccurrence(pattern, e))
					WriteVEvent(sw, e, appointment);
			}
		}

		// an exception that replaces an occurrence, as opposed to an added date (RDATE)
		private static bool IsChangedOccurrence(RecurrencePattern pattern, Appointment e)
		{
			// True when the exception has an original date (EndEdit of an occurrence sets one), or
			// when the pattern's IncludesDate accepts its current start.
			return (e.outlookShare != null && e.outlookShare.recurrenceOriginalDate != DateTime.MinValue)
				|| pattern.IncludesDate(e.Start, null);
		}

		private static void WriteVEvent(StreamWriter sw, Appointment a, Appointment master)
		{
			sw.WriteLine("BEGIN:VEVENT");
			// An exception reuses the master's Id as its UID and gets SEQUENCE 1 and a
			// RECURRENCE-ID, which together tie it to the occurrence it replaces.
			sw.WriteLine("UID:" + (master ?? a).Id.ToString("D"));
			sw.WriteLine("SEQUENCE:" + (master == null ? "0" : "1"));
			// The RECURRENCE-ID is the original date plus the master's time of day, so a series at
			// 09:30 gives a T093000 time part.
			if (master != null)
				sw.WriteLine("RECURRENCE-ID:" + FormatDate(RecurrencePattern.GetOriginalDate(a) + master.Start.TimeOfDay, false));
			// All-day events write both values as ;VALUE=DATE with no time part.
			sw.WriteLine("DTSTART" + FormatValue(a.Start, a.AllDayEvent));
			sw.WriteLine("DTEND" + FormatValue(a.End, a.AllDayEvent));
			WriteText(sw, "SUMMARY", a.Subject);
			WriteText(sw, "DESCRIPTION", a.Body);
			WriteText(sw, "LOCATION", a.Location);
			sw.WriteLine(a.Private ? "CLASS:PRIVATE" : "CLASS:PUBLIC");
			// Importance maps to the iCalendar priority scale: High is 1, Low is 9, anything else
			// is 5.
			sw.WriteLine("PRIORITY:" + (a.Importance == ImportanceEnum.High ? "1" : a.Importance == ImportanceEnum.Low ? "9" : "5"));
			WriteList(sw, "CATEGORIES", a.Categories);
			WriteList(sw, "RESOURCES", a.Resources);
			foreach (Contact c in a.Links)
				sw.WriteLine("CONTACT:" + c.Text);
			// Written as the Id in D format (hyphenated, no braces), a colon, then the Text.
			if (a.Label != null)
				sw.WriteLine("X-C1-LABEL:" + a.Label.Id.ToString("D") + ":" + a.Label.Text);
			if (a.BusyStatus != null)
			{
				sw.WriteLine("X-C1-STATUS:" + a.BusyStatus.Id.ToString("D") + ":" + a.BusyStatus.Text);
				// Only a status of type Free marks the time as transparent; any other status,
				// custom ones included, is opaque.
				sw.WriteLine(a.BusyStatus.StatusType == StatusTypeEnum.Free ? "TRANSP:TRANSPARENT" : "TRANSP:OPAQUE");
			}
			WriteText(sw, "X-C1-CUSTOMDATA", a.CustomData);
			WriteText(sw, "X-C1-APPTYPE", a.AppointmentType);
			// Tag is written as COMMENT only when CustomData is also non-empty, and its ToString
			// text goes through the same escaping.
			if (a.Tag != null && !String.IsNullOrEmpty(a.CustomData))
				WriteText(sw, "COMMENT", a.Tag.ToString());
			// Recurrence lines go only on the series' own VEVENT; an exception written with a
			// master never gets RRULE, EXDATE or RDATE.
			if (master == null && a.IsRecurring)
				WriteRecurrence(sw, a);
			// Reminder is non-null only while ReminderSet is true.
			if (a.Reminder != null)
			{
				TimeSpan lead = a.ReminderTimeBeforeStart;
				sw.WriteLine("BEGIN:VALARM");
				// A positive lead means before the start and gets a leading minus: 15 minutes
				// gives -PT15M, while -10 minutes gives PT10M. The cast drops partial minutes, so
				// 90 seconds is written as PT1M.
				sw.WriteLine("TRIGGER:" + (lead >= TimeSpan.Zero ? "-" : "") + "PT" + (long)Math.Abs(lead.TotalMinutes) + "M");
				sw.WriteLine("ACTION:DISPLAY");
				sw.WriteLine("DESCRIPTION:Reminder");
				sw.WriteLine("END:VALARM");
			}
			sw.WriteLine("END:VEVENT");
		}

		private static void WriteRecurrence(StreamWriter sw, Appointment a)
		{
			RecurrencePattern p = a.GetRecurrencePattern();
			sw.WriteLine("RRULE:" + RecurrenceRule.Format(p, a.AllDayEvent));
			// moved collects the original dates of changed occurrences; added collects the starts
			// of extra dates, which are written as RDATE.
			List<DateTime> moved = new List<DateTime>();
			List<string> added = new List<string>();
			foreach (Appointment e in p.Exceptions)
			{
				if (IsChangedOccurrence(p, e))
					moved.Add(RecurrencePattern.GetOriginalDate(e));
				else
					added.Add(FormatDate(e.Start, false));
			}
			List<string> removed = new List<string>();
			foreach (Appointment r in p.RemovedOccurrences)
			{
				// A removed occurrence whose date is one of the moved original dates is left out,
				// because its RECURRENCE-ID event already replaces it; the others become EXDATE
				// values at the master's time of day.
				if (!moved.Contains(r.Start.Date))
					removed.Add(FormatDate(r.Start.Date + a.Start.TimeOfDay, false));
			}
			if (removed.Count > 0)
				sw.WriteLine("EXDATE:" + String.Join(",", removed.ToArray()));
			if (added.Count > 0)
				sw.WriteLine("RDATE:" + String.Join(",", added.ToArray()));
		}

		private static void WriteText(StreamWriter sw, string name, string text)
		{
			// Null or empty text writes no line. Commas, semicolons, CR and LF become backslash
			// sequences, so a,b is written as a\,b and a two-line body stays on one line.
			if (!String.IsNullOrEmpty(text))
				sw.WriteLine(name + ":" + text.Replace(",", "\\,").Replace(";", "\\;").Replace("\r", "\\r").Replace("\n", "\\n"));
		}

		private static void WriteList<T>(StreamWriter sw, string name, List<T> items) where T : BaseObject
		{
			// Item texts are joined with commas and are not escaped; an empty list writes no line.
			List<string> texts = new List<string>();
			foreach (T item in items)
				texts.Add(item.Text);
			if (texts.Count > 0)
				sw.WriteLine(name + ":" + String.Join(",", texts.ToArray()));
		}

		internal static string FormatDate(DateTime d, bool dateOnly)
		{
			return d.ToString(dateOnly ? DateFormat : DateTimeFormat, CultureInfo.InvariantCulture);
		}

		// ";VALUE=DATE:date" or ":date-time"
		private static string FormatValue(DateTime d, bool dateOnly)
		{
			return (dateOnly ? ";VALUE=DATE:" : ":") + FormatDate(d, dateOnly);
		}

		/// <summary>
		/// Ends the calendar and flushes the writer.
		/// </summary>
		public static void WriteEnd(StreamWriter sw)
		{
			sw.WriteLine("END:VCALENDAR");
			sw.Flush();
		}

		/// <summary>
		/// Copies the whole written calendar to the destination; the file is plain text.
		/// </summary>
		public static void Zip(Stream source, Stream destination)
		{
			// Seeks the source back to its start, so the source must be seekable; all of its
			// content is copied unchanged.
			source.Seek(0, SeekOrigin.Begin);
			source.CopyTo(destination);
			destination.Flush();
		}

		/// <summary>
		/// Copies a plain calendar file into the destination and rewinds it.
		/// </summary>
		public static void Unzip(Stream source, Stream destination)
		{
			// Copies from the source's current position, then rewinds the destination so a reader
			// starts at its first line.
			source.CopyTo(destination);
			destination.Position = 0;
		}

		#endregion

		#region ** parsing

		/// <summary>
		/// Parses a DATE or DATE-TIME value; Z means UTC and a TZID parameter names the zone.
		/// </summary>
		public static bool TryParseDateTime(string value, string parameters, out DateTime result)
		{
			// Z is tested after upper-casing, so a lower-case z also means UTC.
			value = value.Trim().ToUpperInvariant();
			bool utc = value.EndsWith("Z");
			if (utc)
				value = value.Substring(0, value.Length - 1);
			if (!DateTime.TryParseExact(value, new string[] { DateTimeFormat, "yyyyMMdd'T'HHmm", DateFormat },
				CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
			{
				result = DateTime.MinValue;
				return false;
			}
			// UTC values become local clock time with Kind Unspecified, so T090000Z in a UTC+2
			// local zone becomes 11:00. Other date-times are converted only when the TZID names a
			// known zone; date-only values without Z are never converted.
			if (utc)
				result = DateTime.SpecifyKind(DateTime.SpecifyKind(result, DateTimeKind.Utc).ToLocalTime(), DateTimeKind.Unspecified);
			else if (value.Length > 8)
			{
				TimeZoneInfo zone = FindZone(parameters);
				if (zone != null)
					result = TimeZoneInfo.ConvertTime(result, zone, TimeZoneInfo.Local);
			}
			return true;
		}

		/// <summary>
		/// Parses a comma-separated list of DATE or DATE-TIME values into target.
		/// </summary>
		public static bool TryParseDateTime(string values, List<DateTime> target, string parameters)
		{
			// Returns false at the first bad value, but values already parsed stay in target.
			foreach (string v in values.Split(','))
			{
				DateTime d;
				if (!TryParseDateTime(v, parameters, out d))
					return false;
				target.Add(d);
			}
			return true;
		}

		// the zone named by a TZID parameter, if this system knows it
		private static TimeZoneInfo FindZone(string parameters)
		{
			// Only a parameter string that starts with TZID=, in any case, names a zone; the rest,
			// with quotes trimmed, must be a system zone id such as the one WriteVTimeZone writes.
			if (parameters == null || !parameters.ToUpperInvariant().StartsWith("TZID="))
				return null;
			try
			{
				return TimeZoneInfo.FindSystemTimeZoneById(parameters.Substring(5).Trim('"'));
			}
			catch (Exception)
			{
				// FindSystemTimeZoneById throws for an unknown id; returning null leaves the time
				// unconverted.
				return null;
			}
		}

		/// <summary>
		/// Parses a duration such as -PT15M or P1DT2H.
		/// </summary>
		internal static bool TryParseDuration(string value, out TimeSpan result)
		{
			result = TimeSpan.Zero;
			value = value.Trim().ToUpperInvariant();
			int sign = value.StartsWith("-") ? -1 : 1;
			value = value.TrimStart('+', '-');
			// The sign is removed first, and at least three characters are needed, as in P1D.
			if (!value.StartsWith("P") || value.Length < 3)
				return false;
			bool time = false;
			// n stays -1 until a digit is seen, so a unit letter with no number before it fails.
			long n = -1;
			foreach (char c in value.Substring(1))
			{
				if (char.IsDigit(c))
				{
					n = Math.Max(n, 0) * 10 + (c - '0');
					continue;
				}
				// T switches to the time part only once; W and D are valid only before it, and H,
				// M and S only after it, so P1M (months) fails.
				if (c == 'T' && !time)
				{
					time = true;
					continue;
				}
				if (n < 0)
					return false;
				if (c == 'W' && !time)
					result += TimeSpan.FromDays(7 * n);
				else if (c == 'D' && !time)
					result += TimeSpan.FromDays(n);
				else if (c == 'H' && time)
					result += TimeSpan.FromHours(n);
				else if (c == 'M' && time)
					result += TimeSpan.FromMinutes(n);
				else if (c == 'S' && time)
					result += TimeSpan.FromSeconds(n);
				else
					return false;
				n = -1;
			}
			// Digits with no unit after them make the value invalid. For example, -PT15M gives 15
			// minutes negated, and P1DT2H gives 26 hours.
			if (n >= 0)
				return false;
			if (sign < 0)
				result = result.Negate();
			return true;
		}

		/// <summary>
		/// Reads a VALARM through its END line and sets the reminder as a lead time before the start.
		/// </summary>
		public static bool CanParse(StreamReader sr, Appointment appointment)
		{
			bool ok = true;
			for (string str = sr.ReadLine(); str != null; str = sr.ReadLine())
			{
				string upper = str.ToUpperInvariant();
				if (upper.StartsWith("END:VALARM"))
					return ok;
				if (!upper.StartsWith("TRIGGER"))
					continue;
				int colon = str.IndexOf(':');
				TimeSpan offset;
				// An absolute DATE-TIME trigger only turns the reminder on and keeps the existing
				// lead. A duration trigger is negated, so -PT15M sets a 15-minute lead.
				if (colon < 0)
					ok = false;
				else if (upper.Substring(0, colon).Contains("VALUE=DATE-TIME"))
					appointment.ReminderSet = true;
				else if (TryParseDuration(str.Substring(colon + 1), out offset))
				{
					appointment.ReminderTimeBeforeStart = offset.Negate();
					appointment.ReminderSet = true;
				}
				else
					ok = false;
			}
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Writes the VTIMEZONE block of the local zone and skips those of a file.
	/// </summary>
	internal static class TimeZoneBlock
	{
		public static void WriteVTimeZone(StreamWriter sw)
		{
			TimeZoneInfo zone = TimeZoneInfo.Local;
			sw.WriteLine("BEGIN:VTIMEZONE");
			// TZID is the system zone id, the same form FindZone resolves when reading.
			sw.WriteLine("TZID:" + zone.Id);
			// the offset changes of this year, found hour by hour
			DateTime u = new DateTime(DateTime.Today.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			TimeSpan from = zone.GetUtcOffset(u);
			bool changes = false;
			// Checks every hour of the current year in UTC; each offset change becomes one block,
			// DAYLIGHT when the offset grows and STANDARD when it shrinks.
			for (DateTime end = u.AddYears(1); u < end; u = u.AddHours(1))
			{
				TimeSpan to = zone.GetUtcOffset(u);
				if (to == from)
					continue;
				// The onset is the local wall time just before the change, measured with the old
				// offset.
				DateTime onset = DateTime.SpecifyKind(u + from, DateTimeKind.Unspecified);
				// A day in the month's last seven days gives -1 (last); any other day gives (day -
				// 1) / 7 + 1. Day 26 of a 31-day month gives -1, and day 9 gives 2, written as
				// BYDAY=2SU for a Sunday.
				int week = onset.Day > DateTime.DaysInMonth(onset.Year, onset.Month) - 7 ? -1 : (onset.Day - 1) / 7 + 1;
				WriteBlock(sw, to > from ? "DAYLIGHT" : "STANDARD", onset, from, to,
					"RRULE:FREQ=YEARLY;BYMONTH=" + onset.Month + ";BYDAY=" + week + CalendarStreamHelper.DayCodes[(int)onset.DayOfWeek]);
				from = to;
				changes = true;
			}
			// A zone with no change this year gets one STANDARD block with equal offsets and no
			// rule.
			if (!changes)
				WriteBlock(sw, "STANDARD", new DateTime(1970, 1, 1), from, from, null);
			sw.WriteLine("END:VTIMEZONE");
		}

		private static void WriteBlock(StreamWriter sw, string name, DateTime start, TimeSpan from, TimeSpan to, string rule)
		{
			sw.WriteLine("BEGIN:" + name);
			sw.WriteLine("DTSTART:" + CalendarStreamHelper.FormatDate(start, false));
			sw.WriteLine("TZOFFSETFROM:" + FormatOffset(from));
			sw.WriteLine("TZOFFSETTO:" + FormatOffset(to));
			if (rule != null)
				sw.WriteLine(rule);
			sw.WriteLine("END:" + name);
		}

		private static string FormatOffset(TimeSpan offset)
		{
			// The sign, then the hours and minutes of the magnitude: -5 hours gives -0500 and 5:30
			// gives +0530.
			return (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().ToString("hhmm", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads a VTIMEZONE block through its END line; false when the file ends first.
		/// </summary>
		public static bool CanParse(StreamReader sr, MisaViaStorage storage)
		{
			// Expects the BEGIN:VTIMEZONE line to be already read. Nested blocks raise depth, and
			// the first END at depth 0 stops the scan, which returns true only for END:VTIMEZONE.
			int depth = 0;
			for (string str = sr.ReadLine(); str != null; str = sr.ReadLine())
			{
				string upper = str.Trim().ToUpperInvariant();
				if (upper.StartsWith("BEGIN:"))
					depth++;
				else if (upper.StartsWith("END:"))
				{
					if (depth == 0)
						return upper == "END:VTIMEZONE";
					depth--;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// One RRULE or EXRULE.
	/// </summary>
	internal class RecurrenceRule
	{
		/// <summary>
		/// Zero, MinValue and a WeekStart of -1 mean the part was absent; Ordinal holds the number
		/// in front of a BYDAY day code.
		/// </summary>
		public string Freq;
		public int Interval = 1;
		public int Count;
		public DateTime Until = DateTime.MinValue;
		public WeekDaysEnum Days;
		public int Ordinal;
		public int ByMonthDay;
		public int ByMonth;
		public int BySetPos;
		public int WeekStart = -1;

		/// <summary>
		/// Sets up the pattern of an appointment whose Start is final.
		/// </summary>
		public void UpdatePattern(RecurrencePattern pattern, CalendarInfo info)
		{
			DateTime start = pattern.ParentAppointment.Start;
			// BYSETPOS takes precedence over a BYDAY ordinal; a position together with days
			// selects the Nth monthly or yearly types.
			int pos = BySetPos != 0 ? BySetPos : Ordinal;
			bool nth = pos != 0 && Days != WeekDaysEnum.None;
			pattern.PatternStartDate = start.Date;
			pattern.WeekStart = WeekStart >= 0 ? (DayOfWeek)WeekStart : info.WeekStart;
			pattern.Interval = Interval;
			// Without BYDAY the mask is the bit of the start's own weekday, so a Wednesday start
			// gives 1 << 3.
			pattern.DayOfWeekMask = Days != WeekDaysEnum.None ? Days : (WeekDaysEnum)(1 << (int)start.DayOfWeek);
			pattern.DayOfMonth = ByMonthDay > 0 ? ByMonthDay : start.Day;
			pattern.MonthOfYear = ByMonth > 0 ? ByMonth : start.Month;
			// Positions below 0 or above 4 map to Last, and 0 maps to 1; BYSETPOS=-1 gives Last,
			// and 2TU gives (WeekOfMonthEnum)2.
			pattern.Instance = pos < 0 || pos > 4 ? WeekOfMonthEnum.Last : (WeekOfMonthEnum)Math.Max(pos, 1);
			switch (Freq)
			{
				case "DAILY":
					// DAILY with BYDAY becomes a weekly pattern on those days; an unknown FREQ
					// such as HOURLY falls back to Daily.
					pattern.RecurrenceType = Days != WeekDaysEnum.None ? RecurrenceTypeEnum.Weekly : RecurrenceTypeEnum.Daily;
					break;
				case "WEEKLY":
					pattern.RecurrenceType = RecurrenceTypeEnum.Weekly;
					break;
				case "MONTHLY":
					pattern.RecurrenceType = nth ? RecurrenceTypeEnum.MonthlyNth : RecurrenceTypeEnum.Monthly;
					break;
				case "YEARLY":
					pattern.RecurrenceType = nth ? RecurrenceTypeEnum.YearlyNth : RecurrenceTypeEnum.Yearly;
					break;
				default:
					pattern.RecurrenceType = RecurrenceTypeEnum.Daily;
					break;
			}
			// COUNT takes precedence over UNTIL; with neither, the pattern has no end.
			if (Count > 0)
				pattern.Occurrences = Count;
			else if (Until != DateTime.MinValue)
				pattern.PatternEndDate = Until;
			else
				pattern.SetNoEndDate();
		}

		/// <summary>
		/// Returns the RRULE value of a pattern.
		/// </summary>
		public static string Format(RecurrencePattern p, bool allDay)
		{
			StringBuilder sb = new StringBuilder("FREQ=");
			RecurrenceTypeEnum type = p.RecurrenceType;
			sb.Append(type == RecurrenceTypeEnum.Daily ? "DAILY" : type == RecurrenceTypeEnum.Weekly ? "WEEKLY"
				: type == RecurrenceTypeEnum.Monthly || type == RecurrenceTypeEnum.MonthlyNth ? "MONTHLY" : "YEARLY");
			sb.Append(";INTERVAL=").Append(p.Interval);
			// BYMONTH is written for the yearly types and BYMONTHDAY for plain monthly and yearly;
			// the weekly and Nth types write BYDAY, and Daily writes neither.
			if (type == RecurrenceTypeEnum.Yearly || type == RecurrenceTypeEnum.YearlyNth)
				sb.Append(";BYMONTH=").Append(p.MonthOfYear);
			if (type == RecurrenceTypeEnum.Monthly || type == RecurrenceTypeEnum.Yearly)
				sb.Append(";BYMONTHDAY=").Append(p.DayOfMonth);
			else if (type != RecurrenceTypeEnum.Daily)
			{
				List<string> days = new List<string>();
				for (int i = 0; i < 7; i++)
				{
					if ((p.DayOfWeekMask & (WeekDaysEnum)(1 << i)) != 0)
						days.Add(CalendarStreamHelper.DayCodes[i]);
				}
				sb.Append(";BYDAY=").Append(String.Join(",", days.ToArray()));
				// Weekly rules add WKST. Nth rules add BYSETPOS, with -1 for Last, which
				// UpdatePattern reads back as the same instance.
				if (type == RecurrenceTypeEnum.Weekly)
					sb.Append(";WKST=").Append(CalendarStreamHelper.DayCodes[(int)p.WeekStart]);
				else
					sb.Append(";BYSETPOS=").Append(p.Instance == WeekOfMonthEnum.Last ? -1 : (int)p.Instance);
			}
			// A timed series writes UNTIL as 23:59:59 on PatternEndDate, and an all-day series
			// writes the date alone. Parse keeps only the date of UNTIL, so either form reads back
			// as PatternEndDate.
			if (p.Occurrences > 0)
				sb.Append(";COUNT=").Append(p.Occurrences);
			else if (!p.NoEndDate)
				sb.Append(";UNTIL=").Append(CalendarStreamHelper.FormatDate(allDay ? p.PatternEndDate : p.PatternEndDate.AddDays(1).AddSeconds(-1), allDay));
			return sb.ToString();
		}
	}

	/// <summary>
	/// Parses RRULE and EXRULE values.
	/// </summary>
	internal static class RecurrenceRuleParser
	{
		/// <summary>
		/// Parses a rule such as FREQ=WEEKLY;BYDAY=MO,WE;COUNT=5 and adds it to target.
		/// </summary>
		public static bool Parse(string rule, List<RecurrenceRule> target)
		{
			RecurrenceRule r = new RecurrenceRule();
			// Parts without exactly one = are skipped and unknown keys are ignored; keys and
			// values are upper-cased.
			foreach (string part in rule.Split(';'))
			{
				string[] kv = part.Split('=');
				if (kv.Length != 2)
					continue;
				string key = kv[0].Trim().ToUpperInvariant();
				string value = kv[1].Trim().ToUpperInvariant();
				int n = 0;
				bool ok = true;
				switch (key)
				{
					case "FREQ":
						r.Freq = value;
						break;
					case "INTERVAL":
						ok = int.TryParse(value, out r.Interval) && r.Interval > 0;
						break;
					case "COUNT":
						ok = int.TryParse(value, out r.Count);
						break;
					case "UNTIL":
						// UNTIL is parsed with no zone and cut to its date; a Z value is moved to
						// local time first.
						ok = CalendarStreamHelper.TryParseDateTime(value, "", out r.Until);
						r.Until = r.Until.Date;
						break;
					case "BYMONTHDAY":
						// Only the first value of a comma list is kept for BYMONTHDAY, BYMONTH and
						// BYSETPOS.
						ok = int.TryParse(value.Split(',')[0], out r.ByMonthDay);
						break;
					case "BYMONTH":
						ok = int.TryParse(value.Split(',')[0], out r.ByMonth);
						break;
					case "BYSETPOS":
						ok = int.TryParse(value.Split(',')[0], out r.BySetPos);
						break;
					case "WKST":
						// An unknown day code gives -1, so UpdatePattern falls back to the
						// calendar's week start.
						r.WeekStart = Array.IndexOf(CalendarStreamHelper.DayCodes, value);
						break;
					case "BYDAY":
						foreach (string day in value.Split(','))
						{
							n = 0;
							// Each item ends in a two-letter day code, optionally preceded by a
							// signed number, so -1FR sets bit 5 and Ordinal -1. A bad code or
							// number rejects the whole rule, and the last non-zero number wins.
							int i = Array.IndexOf(CalendarStreamHelper.DayCodes, day.Length < 2 ? "" : day.Substring(day.Length - 2));
							if (i < 0 || (day.Length > 2 && !int.TryParse(day.Substring(0, day.Length - 2), out n)))
								return false;
							r.Days |= (WeekDaysEnum)(1 << i);
							if (n != 0)
								r.Ordinal = n;
						}
						break;
				}
				if (!ok)
					return false;
			}
			// A rule without FREQ is rejected, and a rejected rule is never added to target.
			if (r.Freq == null)
				return false;
			target.Add(r);
			return true;
		}
	}

	/// <summary>
	/// A PERIOD value: a start and an end or duration.
	/// </summary>
	internal class Period
	{
		private readonly DateTime _start;
		private readonly DateTime _end;

		public Period(DateTime start, DateTime end)
		{
			_start = start;
			_end = end;
		}

		public DateTime GetStart()
		{
			return _start;
		}

		public DateTime GetEnd()
		{
			return _end;
		}
	}

	/// <summary>
	/// Parses comma-separated PERIOD values.
	/// </summary>
	internal static class PeriodListParser
	{
		public static bool Parse(string value, List<Period> target, string parameters)
		{
			foreach (string item in value.Split(','))
			{
				// Each item is start/end or start/duration, with the duration form tried first, so
				// T090000/PT1H ends one hour after the start.
				string[] parts = item.Split('/');
				DateTime start, end;
				TimeSpan length;
				// A bad item returns false but leaves the periods parsed before it in target.
				if (parts.Length != 2 || !CalendarStreamHelper.TryParseDateTime(parts[0], parameters, out start))
					return false;
				if (CalendarStreamHelper.TryParseDuration(parts[1], out length))
					end = start + length;
				else if (!CalendarStreamHelper.TryParseDateTime(parts[1], parameters, out end))
					return false;
				target.Add(new Period(start, end));
			}
			return true;
		}
	}
}
