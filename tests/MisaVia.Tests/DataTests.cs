/*
 * Round-trips appointments through iCalendar export and import, and reads a calendar written by
 * another program that has a time zone, an alarm, a series and a moved occurrence. It also checks
 * the localized error for unreadable input, and expands monthly and edited series. Each fact
 * builds its own MisaViaStorage and writes any input through TempFile. Recurrence is judged by the
 * starts GetAppointments yields for a date range, not by the pattern's fields.
 */
using System;
using System.IO;
using System.Linq;
using C1.MisaVia;
using Xunit;
using Strings = C1.Win.MisaVia.Localization.Strings;

namespace MisaVia.Tests
{
	public class DataTests
	{
		/// <summary>
		/// Path.GetTempFileName creates an empty file and returns its path. Given text, that file
		/// is overwritten with each "\n" written as "\r\n", the line ending of iCalendar content
		/// lines.
		/// </summary>
		private static string TempFile(string text = null)
		{
			string file = Path.GetTempFileName();
			if (text != null)
				File.WriteAllText(file, text.Replace("\n", "\r\n"));
			return file;
		}

		[Fact]
		public void ExportThenImportGivesTheSameAppointments()
		{
			var storage = new MisaViaStorage();
			var work = new Category { Text = "Work" };
			var room = new Resource { Text = "Room 1" };
			var ann = new Contact { Text = "Ann" };
			storage.CategoryStorage.Categories.Add(work);
			storage.ResourceStorage.Resources.Add(room);
			storage.ContactStorage.Contacts.Add(ann);
			// The subject's comma and the body's semicolon and line break are characters iCalendar
			// escapes in text values, so getting them back unchanged checks the escaping both
			// ways.
			var single = new Appointment { Subject = "Plan, review", Body = "a;b\r\nc", Location = "Hall",
				Start = new DateTime(2026, 3, 2, 9, 30, 0), Importance = ImportanceEnum.High, Private = true,
				Label = storage.LabelStorage.Labels[2], BusyStatus = storage.StatusStorage.Statuses[StatusTypeEnum.Tentative],
				ReminderSet = true, ReminderTimeBeforeStart = TimeSpan.FromMinutes(10) };
			single.Duration = TimeSpan.FromHours(2);
			single.Categories.Add(work);
			single.Resources.Add(room);
			single.Links.Add(ann);
			var weekly = new Appointment { Subject = "Sync", Start = new DateTime(2026, 3, 2, 14, 0, 0) };
			RecurrencePattern p = weekly.GetRecurrencePattern();
			// The count holds for the pattern changed after it.
			p.Occurrences = 8;
			// Every third week on Monday and Thursday from Monday 2 March gives the eight starts:
			// 2, 5, 23 and 26 March, 13 and 16 April, 4 and 7 May.
			p.Interval = 3;
			p.DayOfWeekMask = WeekDaysEnum.Monday | WeekDaysEnum.Thursday;
			var removed = weekly.Clone();
			removed.Start = new DateTime(2026, 3, 5, 14, 0, 0);
			p.RemovedOccurrences.Add(removed);
			var added = weekly.Clone();
			added.Start = new DateTime(2026, 3, 11, 14, 0, 0);
			p.Exceptions.Add(added);
			storage.AppointmentStorage.Appointments.Add(single);
			storage.AppointmentStorage.Appointments.Add(weekly);
			string file = TempFile();
			storage.Export(file, FileFormatEnum.iCal);

			var copy = new MisaViaStorage();
			copy.Import(file, FileFormatEnum.iCal);
			Assert.Equal(2, copy.AppointmentStorage.Appointments.Count);
			// Looking up by the original Id needs the import to keep each Id. The Assert.Same
			// below needs the status to be the copy's own Tentative object, not a new one.
			Appointment s = copy.AppointmentStorage.Appointments[single.Id];
			Assert.Equal(new[] { single.Subject, single.Body, single.Location, "Business", "Tentative", "Work", "Room 1", "Ann" },
				new[] { s.Subject, s.Body, s.Location, s.Label.Text, s.BusyStatus.Text, s.Categories.Single().Text, s.Resources.Single().Text, s.Links.Single().Text });
			Assert.Same(copy.StatusStorage.Statuses[StatusTypeEnum.Tentative], s.BusyStatus);
			Assert.Equal(new object[] { single.Start, single.End, true, ImportanceEnum.High, TimeSpan.FromMinutes(10) },
				new object[] { s.Start, s.End, s.Private, s.Importance, s.ReminderTimeBeforeStart });
			Assert.NotNull(s.Reminder);
			Assert.True(copy.AppointmentStorage.Appointments[weekly.Id].IsRecurring);

			// Nine starts from March to May. The single at 9:30 on 2 March sorts before the
			// series' first start, hence index 1. Then come the eight series starts, less 5 March,
			// plus the 11 March exception.
			DateTime from = new DateTime(2026, 3, 1), to = new DateTime(2026, 6, 1);
			var expected = storage.GetAppointments(from, to).Select(a => a.Start).ToList();
			Assert.Equal(new DateTime(2026, 3, 2, 14, 0, 0), expected[1]);
			Assert.DoesNotContain(removed.Start, expected);
			Assert.Contains(added.Start, expected);
			Assert.Equal(9, expected.Count);
			Assert.Equal(expected, copy.GetAppointments(from, to).Select(a => a.Start).ToList());
		}

		[Fact]
		public void ImportsAFileOfAnotherCalendarProgram()
		{
			// SUMMARY is folded onto a second line, and unfolding drops the break and one leading
			// space, giving "May Day". The last event shares the series' UID, and its
			// RECURRENCE-ID moves the 5 May 10:00 occurrence to 6 May 12:00.
			string file = TempFile(@"BEGIN:VCALENDAR
PRODID:-//Other//Calendar 1.0//EN
VERSION:2.0
BEGIN:VTIMEZONE
TZID:Office Time
BEGIN:STANDARD
DTSTART:19701025T030000
TZOFFSETFROM:+0200
TZOFFSETTO:+0100
END:STANDARD
END:VTIMEZONE
BEGIN:VEVENT
UID:holiday-1@other.example
DTSTART;VALUE=DATE:20260501
SUMMARY:May
  Day
BEGIN:VALARM
TRIGGER:-PT30M
ACTION:DISPLAY
END:VALARM
END:VEVENT
BEGIN:VEVENT
UID:series-2@other.example
SEQUENCE:2
DTSTART;TZID=Office Time:20260504T100000
DTEND;TZID=Office Time:20260504T110000
RRULE:FREQ=DAILY;COUNT=3
TRANSP:TRANSPARENT
SUMMARY:Stand-up
END:VEVENT
BEGIN:VEVENT
UID:series-2@other.example
SEQUENCE:3
RECURRENCE-ID;TZID=Office Time:20260505T100000
DTSTART;TZID=Office Time:20260506T120000
DTEND;TZID=Office Time:20260506T130000
SUMMARY:Stand-up moved
END:VEVENT
END:VCALENDAR
");
			var storage = new MisaViaStorage();
			storage.Import(file, FileFormatEnum.iCal);

			// A DATE-only DTSTART with no DTEND makes a one-day all-day event that ends at
			// midnight on 2 May. TRIGGER:-PT30M becomes a 30-minute reminder.
			Appointment day = storage.AppointmentStorage.Appointments.Single(a => a.Subject == "May Day");
			Assert.True(day.AllDayEvent);
			Assert.Equal(new DateTime(2026, 5, 2), day.End);
			Assert.NotNull(day.Reminder);
			Assert.Equal(TimeSpan.FromMinutes(30), day.ReminderTimeBeforeStart);
			// TRANSP:TRANSPARENT maps to Free. COUNT=3 gives 4, 5 and 6 May at 10:00, and the 5
			// May one is replaced by the moved occurrence, so 6 May shows two entries.
			Appointment series = storage.AppointmentStorage.Appointments.Single(a => a.Subject == "Stand-up");
			Assert.Equal(StatusTypeEnum.Free, series.BusyStatus.StatusType);
			var shown = storage.GetAppointments(new DateTime(2026, 5, 4), new DateTime(2026, 5, 8))
				.Where(a => a.Subject.StartsWith("Stand-up")).Select(a => a.Start.ToString("dd HH")).ToArray();
			Assert.Equal(new[] { "04 10", "06 10", "06 12" }, shown);
		}

		[Fact]
		public void InvalidFileRaisesTheLocalizedError()
		{
			var storage = new MisaViaStorage();
			string file = TempFile("This is not a calendar\n");
			// Text with no VCALENDAR block fails with the message looked up under the storage's
			// culture, and export to XML is refused.
			var e = Assert.Throws<ApplicationException>(() => storage.Import(file, FileFormatEnum.iCal));
			Assert.Equal(Strings.MisaVia.Exceptions["InvalidVCALInformation", storage.Info.CultureInfo], e.Message);
			Assert.Throws<NotSupportedException>(() => storage.Export(file, FileFormatEnum.XML));
		}

		[Fact]
		public void MonthlyPatternsGiveTheirOccurrencesInARange()
		{
			var storage = new MisaViaStorage();
			// Monthly from 31 January skips months without a 31st, so only 31 January, 31 March
			// and 31 May fall before June.
			var monthEnd = new Appointment { Start = new DateTime(2026, 1, 31, 8, 0, 0) };
			monthEnd.GetRecurrencePattern().RecurrenceType = RecurrenceTypeEnum.Monthly;
			// Three last Fridays from Thursday 1 January: 30 January, 27 February and 27 March.
			// The start day is no occurrence, and PatternEndDate is the third date.
			var lastFriday = new Appointment { Start = new DateTime(2026, 1, 1, 17, 0, 0) };
			RecurrencePattern p = lastFriday.GetRecurrencePattern();
			p.RecurrenceType = RecurrenceTypeEnum.MonthlyNth;
			p.DayOfWeekMask = WeekDaysEnum.Friday;
			p.Instance = WeekOfMonthEnum.Last;
			p.Occurrences = 3;
			storage.AppointmentStorage.Appointments.Add(monthEnd);
			storage.AppointmentStorage.Appointments.Add(lastFriday);

			var starts = storage.GetAppointments(new DateTime(2026, 1, 1), new DateTime(2026, 6, 1))
				.Select(a => a.Start.ToString("MM-dd HH")).ToArray();
			Assert.Equal(new[] { "01-30 17", "01-31 08", "02-27 17", "03-27 17", "03-31 08", "05-31 08" }, starts);
			Assert.Equal(new DateTime(2026, 3, 27), p.PatternEndDate);
		}

		[Fact]
		public void MovedOccurrenceBecomesAnExceptionOfItsSeries()
		{
			var storage = new MisaViaStorage();
			var daily = new Appointment { Start = new DateTime(2026, 3, 2, 8, 0, 0), Duration = TimeSpan.FromHours(1) };
			daily.GetRecurrencePattern().RecurrenceType = RecurrenceTypeEnum.Daily;
			storage.AppointmentStorage.Appointments.Add(daily);
			// Moving the Tuesday instance between BeginEdit and EndEdit turns it into an
			// exception. Monday and Wednesday stay at 8:00, and the 5 March 00:00 bound leaves out
			// that day's 8:00 occurrence.
			Appointment tuesday = storage.GetAppointments(new DateTime(2026, 3, 3), new DateTime(2026, 3, 4)).Single();
			tuesday.BeginEdit();
			tuesday.Start = new DateTime(2026, 3, 3, 14, 0, 0);
			tuesday.EndEdit();

			var starts = storage.GetAppointments(new DateTime(2026, 3, 2), new DateTime(2026, 3, 5))
				.Select(a => a.Start.ToString("dd HH")).ToArray();
			Assert.Equal(new[] { "02 08", "03 14", "04 08" }, starts);
			Assert.Equal(RecurrenceStateEnum.Exception, tuesday.RecurrenceState);
		}
	}
}
