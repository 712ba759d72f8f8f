/*
 * Checks CalendarInfo settings one fact at a time: how time scales snap, how first and last dates
 * keep their order, which days and hours count as working, week numbering, the sorted work-day
 * list, localized week-of-month names and the time scale text converter. Each fact uses its own
 * CalendarInfo; only WorkDaysReplaceSortAndPrint touches shared state, the thread culture, and it
 * restores it in a finally block.
 */
using System;
using System.Globalization;
using System.Threading;
using C1.MisaVia;
using Xunit;

namespace MisaVia.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void TimeScaleSnapsToSupportedLengths()
		{
			var info = new CalendarInfo();
			// Snapping goes by these asserts: 7 minutes becomes 6, 50 becomes OneHour, 180 stays
			// as a member whose int value is 180, and 200 becomes TwoHours.
			info.TimeScale = TimeSpan.FromMinutes(7);
			Assert.Equal(6, info.TimeScale.TotalMinutes);
			info.TimeScale = TimeSpan.FromMinutes(50);
			Assert.Equal(TimeScaleEnum.OneHour, info.TimeInterval);
			info.TimeScale = TimeSpan.FromMinutes(180);
			Assert.Equal(180, (int)info.TimeInterval);
			info.TimeScale = TimeSpan.FromMinutes(200);
			Assert.Equal(TimeScaleEnum.TwoHours, info.TimeInterval);
			info.TimeInterval = TimeScaleEnum.FifteenMinutes;
			Assert.Equal(TimeSpan.FromMinutes(15), info.TimeScale);
		}

		[Fact]
		public void FirstAndLastDateKeepTheirOrder()
		{
			var info = new CalendarInfo();
			var first = new DateTime(2030, 5, 10, 13, 0, 0);
			info.FirstDate = first;
			// The 13:00 time is dropped, LastDate defaults to one month later, and LastTime is the
			// midnight after LastDate.
			Assert.Equal(first.Date, info.FirstDate);
			Assert.Equal(first.Date.AddMonths(1), info.LastDate);
			Assert.Equal(first.Date.AddMonths(1).AddDays(1), info.LastTime);
			// A LastDate before FirstDate is ignored, and the previous value stays.
			info.LastDate = new DateTime(2030, 1, 1);
			Assert.Equal(first.Date.AddMonths(1), info.LastDate);
			// DateTime.MinValue is replaced by the date one year before today.
			info.FirstDate = DateTime.MinValue;
			Assert.Equal(DateTime.Today.AddYears(-1), info.FirstDate);
		}

		[Fact]
		public void WorkingDaysHonourHolidaysAndWeekendExceptions()
		{
			var info = new CalendarInfo();
			var saturday = new DateTime(2026, 12, 12);
			var monday = new DateTime(2026, 12, 14);
			// The two dates are a Saturday and the following Monday; IsWorkingDay ignores the 9:00
			// time, and the added exception and holiday flip both days.
			Assert.False(info.IsWorkingDay(saturday));
			Assert.True(info.IsWorkingDay(monday.AddHours(9)));
			info.WeekendExceptions.Add(saturday);
			info.Holidays.Add(monday);
			Assert.True(info.IsWorkingDay(saturday));
			Assert.False(info.IsWorkingDay(monday));
		}

		[Fact]
		public void WorkingIntervalWrapsMidnight()
		{
			var info = new CalendarInfo();
			var day = new DateTime(2026, 12, 14);
			Assert.True(info.IsWorkingInterval(day.AddHours(7), day.AddHours(8)));
			Assert.False(info.IsWorkingInterval(day.AddHours(19), day.AddHours(20)));
			// With work from 22:00 to 6:00 the range wraps midnight, so 2:00 to 3:00 is inside and
			// noon is outside.
			info.StartDayTime = TimeSpan.FromHours(22);
			info.EndDayTime = TimeSpan.FromHours(6);
			Assert.True(info.IsWorkingInterval(day.AddHours(2), day.AddHours(3)));
			Assert.False(info.IsWorkingInterval(day.AddHours(12), day.AddHours(13)));
		}

		[Fact]
		public void WeekNumberAtYearEnd()
		{
			var info = new CalendarInfo { CultureInfo = CultureInfo.InvariantCulture, WeekStart = DayOfWeek.Monday };
			// Monday 29 Dec 2025 is day one of the week that holds 1 Jan 2026.
			Assert.Equal(1, info.GetWeekNumber(new DateTime(2025, 12, 29)));
			Assert.Equal(52, info.GetWeekNumber(new DateTime(2025, 12, 22)));
			// The week start drops the 10:00 time and goes back to the Monday before.
			Assert.Equal(new DateTime(2025, 12, 29), info.GetWeekStartDate(new DateTime(2026, 1, 1, 10, 0, 0)));
		}

		[Fact]
		public void WorkDaysReplaceSortAndPrint()
		{
			var info = new CalendarInfo();
			string changed = null;
			info.PropertyChanged += (s, e) => changed = e.PropertyName;
			// The list holds Sunday before Friday, whatever order they are added in, and it raises
			// PropertyChanged naming WorkDays.
			info.WorkDays.AddRange(new[] { DayOfWeek.Friday, DayOfWeek.Sunday });
			Assert.Equal(new[] { DayOfWeek.Sunday, DayOfWeek.Friday }, info.WorkDays.ToArray());
			Assert.Equal("WorkDays", changed);
			var old = Thread.CurrentThread.CurrentCulture;
			// ToString joins day names with commas under the current culture, so the invariant
			// culture is set here and restored afterwards.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try { Assert.Equal("Sunday,Friday", info.WorkDays.ToString()); }
			finally { Thread.CurrentThread.CurrentCulture = old; }
		}

		[Fact]
		public void InstanceNamesComeFromTheStrings()
		{
			Assert.Equal("second", CalendarInfo.GetInstanceName(WeekOfMonthEnum.Second, new CultureInfo("en-US")));
			Assert.Equal("last", CalendarInfo.GetInstanceName(WeekOfMonthEnum.Last, new CultureInfo("ja-JP")));
			// An English text under another culture counts as untranslated.
			Assert.Equal("3", CalendarInfo.GetInstanceName(WeekOfMonthEnum.Third, new CultureInfo("de-DE")));
			Assert.Equal("second", CalendarInfo.GetInstanceName(WeekOfMonthEnum.Second, new CultureInfo("fr-FR")));
		}

		[Fact]
		public void TimeScaleConverterTextRoundTrips()
		{
			var converter = new TimeScaleEnumConverter();
			foreach (TimeScaleEnum value in Enum.GetValues(typeof(TimeScaleEnum)))
			{
				string text = (string)converter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string));
				// Padding and upper case are accepted, so parsing trims the text and ignores case.
				Assert.Equal(value, converter.ConvertFrom(null, CultureInfo.InvariantCulture, " " + text.ToUpper() + " "));
			}
			Assert.Equal("15 minutes", converter.ConvertTo(null, CultureInfo.InvariantCulture, TimeScaleEnum.FifteenMinutes, typeof(string)));
			Assert.Equal(TimeScaleEnum.OneHour, converter.ConvertFrom(null, CultureInfo.InvariantCulture, "OneHour"));
		}
	}
}
