/*
 * Exercises the month view and the Office 2003 week view in en-US, with weeks starting on Sunday.
 * It checks paging within the calendar range, appointments split across week rows, lanes and the
 * more-appointments button, drags by whole days, week-tab text and selection, and the clamping of
 * moved multi-day appointments. Create shows the control on the 10th of the month after next
 * before it switches week style and view type. WeekStart gives the Sunday that most expected dates
 * are built from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;
using C1.Win.MisaVia;
using C1.Win.MisaVia.UI;
using Xunit;
using static MisaVia.Tests.Views;

namespace MisaVia.Tests
{
	public class MonthViewTests
	{
		// The 10th of the month after next: inside the default calendar range, not today.
		static readonly DateTime Day = new DateTime(DateTime.Today.AddMonths(2).Year, DateTime.Today.AddMonths(2).Month, 10);

		static C1.Win.MisaVia.MisaVia Create(Form form, ScheduleViewEnum type)
		{
			var m = new C1.Win.MisaVia.MisaVia();
			m.CalendarInfo.CultureInfo = new CultureInfo("en-US");
			m.CalendarInfo.WeekStart = DayOfWeek.Sunday;
			Show(form, m, Day);
			m.WeekViewStyle = WeekViewStyleEnum.Office2003;
			m.ViewType = type;
			return m;
		}

		/// <summary>
		/// DayOfWeek counts Sunday as 0, so subtracting it gives the Sunday on or before d; a
		/// Wednesday 12th gives Sunday the 9th.
		/// </summary>
		static DateTime WeekStart(DateTime d)
		{
			return d.AddDays(-(int)d.DayOfWeek);
		}

		[Fact]
		public void MonthViewShowsWeeksAndDragsByDays()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.MonthView);
				Appointment a = Add(m, Day.AddHours(9), 1);
				Paint(m);
				Assert.IsType<WeekTabMonthView>(m.View);
				// The page starts on the Sunday of the week holding the 1st and shows five weeks,
				// 35 days.
				Assert.Equal(WeekStart(Day.AddDays(1 - Day.Day)), m.View.FirstDate);
				Assert.Equal(35, m.View.VisibleDays.Count);
				ScheduleEngine e = Engine(m);
				Rectangle r = e.GetBounds(m.View.GetAppointmentElements(a)[0]);
				Assert.True(r.Width > 50);
				Point p = new Point(r.X + 5, r.Y + 5);
				// A press that moves less than 4 px (the host is scrolled here) is no drag.
				int moves = 0;
				m.AppointmentMoving += (s, ev) => moves++;
				Mouse(m, p, 0);
				Mouse(m, new Point(p.X + 1, p.Y + 1), 1);
				Mouse(m, new Point(p.X + 1, p.Y + 1), 2);
				Assert.Equal(0, moves);
				Mouse(m, p, 0);
				// A move of twice the appointment's width to the right lands two days later at
				// 9:00, with its hour length kept.
				Mouse(m, new Point(p.X + 2 * r.Width, p.Y), 1);
				Mouse(m, new Point(p.X + 2 * r.Width, p.Y), 2);
				Assert.Equal(Day.AddDays(2).AddHours(9), a.Start);
				Assert.Equal(TimeSpan.FromHours(1), a.Duration);
			}
		}

		[Fact]
		public void DragsAndWeekTabPressesSelectNoOtherDays()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.MonthView);
				Appointment a = Add(m, Day.AddHours(9), 1);
				Paint(m);
				ScheduleEngine e = Engine(m);
				Action<string, Rectangle, int> host = (name, r, dx) => Call(e, name, new MouseEventArgs(MouseButtons.Left, 1, r.X + 5 + dx, r.Y + 5, 0));
				Rectangle b = e.GetBounds(m.View.GetAppointmentElements(a)[0]);
				host("OnMouseDown", b, 0);
				host("OnMouseMove", b, 2 * b.Width);
				host("OnMouseUp", b, 2 * b.Width);
				Assert.Equal(Day.AddDays(2).AddHours(9), a.Start);
				// The drop moved the appointment, but the selection still ends at Day + 1, so the
				// days up to the drop point were not selected.
				Assert.Equal(Day.AddDays(1), m.SelectionEnd);
				// A week tab selects its week, and no day before that.
				var first = new List<DateTime>();
				m.SelectionChanged += (s, ev) => first.Add(ev.Selection[0]);
				var row = (MonthGroupRow)m.View.GetGroups()[0];
				// WeekColumn has a row for each week counted from the calendar's first date, so
				// the index is the number of whole weeks from that week's Sunday to Day's.
				b = e.GetBounds(row.WeekColumn[(WeekStart(Day) - WeekStart(m.CalendarInfo.FirstDate)).Days / 7, 0].Element);
				host("OnMouseDown", b, 0);
				host("OnMouseUp", b, 0);
				Assert.Equal(WeekStart(Day), first[0]);
			}
		}

		[Fact]
		public void Office2003WeekViewShowsTheWeekInDayBoxes()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.WeekView);
				Appointment a = Add(m, Day.AddHours(9), 1);
				Paint(m);
				Assert.IsType<WeekView>(m.View);
				Assert.Equal(WeekStart(Day), m.View.FirstDate);
				Assert.Equal(7, m.View.VisibleDays.Count);
				Assert.True(m.View.GetAppointmentElements(a)[0].Visible);
			}
		}

		[Fact]
		public void AppointmentCrossingRowsShowsAPieceInEachRow()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.MonthView);
				DateTime sat = WeekStart(Day).AddDays(6);
				// Friday 10:00 plus 74 hours ends Monday 12:00 and crosses into the next week row.
				// One piece runs Friday to Saturday, and the second starts in Sunday's cell.
				Appointment a = Add(m, sat.AddHours(-14), 74);
				Appointment own = Add(m, sat.AddDays(2).AddHours(14), 1);
				Paint(m);
				ScheduleEngine e = Engine(m);
				List<AppointmentElement> pieces = m.View.GetAppointmentElements(a);
				Assert.Equal(2, pieces.Count);
				Rectangle r = e.GetBounds(pieces[1]);
				Assert.True(e.GetBounds(FindCell(m, sat.AddDays(1))).Contains(r.Location));
				// Monday's own appointment takes the first lane that the piece leaves free.
				Assert.Equal(1, m.View.GetAppointmentElements(own)[0].Level);
				// A drag of the second piece by one day moves the appointment (cut at the end of its week).
				Point p = new Point(r.X + 5, r.Y + 5);
				Mouse(m, p, 0);
				// The second piece covers Sunday and Monday, so half its width is one day and the
				// start moves from Friday 10:00 to Saturday 10:00.
				Mouse(m, new Point(p.X + r.Width / 2, p.Y), 1);
				Mouse(m, new Point(p.X + r.Width / 2, p.Y), 2);
				Assert.Equal(sat.AddHours(10), a.Start);
				// Office 2003 week view: Friday and Saturday share a box, one over the other.
				m.ViewType = ScheduleViewEnum.WeekView;
				// Reset to Friday 10:00 for one day, ending Saturday 10:00.
				a.Start = sat.AddHours(-14);
				a.Duration = TimeSpan.FromDays(1);
				m.View.RefreshAppointments();
				Paint(m);
				pieces = m.View.GetAppointmentElements(a);
				Assert.Equal(2, pieces.Count);
				Assert.True(Engine(m).GetBounds(FindCell(m, sat)).Contains(Engine(m).GetBounds(pieces[1]).Location));
			}
		}

		[Fact]
		public void FullDayShowsTheMoreAppointmentsButton()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.MonthView);
				// Eight one-hour appointments from 8:00 to 15:00 overflow the day box, so some
				// elements are hidden and the more button is shown. Clicking it opens that day in
				// the day view.
				for (int i = 0; i < 8; i++)
					Add(m, Day.AddHours(8 + i), 1);
				Paint(m);
				var more = (MoreAppointmentsButton)FindCell(m, Day).Children[0];
				Assert.True(more.Visible);
				Assert.Contains(m.DataStorage.AppointmentStorage.Appointments, ap => !m.View.GetAppointmentElements(ap)[0].Visible);
				more.OnClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				Assert.Equal(ScheduleViewEnum.DayView, m.ViewType);
				Assert.Equal(new[] { Day }, m.SelectedDates);
			}
		}

		static ViewCell FindCell(C1.Win.MisaVia.MisaVia m, DateTime d)
		{
			// Gets the day's cell from the first group's FindDayCell, called by name.
			return (ViewCell)Call(m.View.GetGroups()[0], "FindDayCell", d);
		}

		[Fact]
		public void MonthKeepsItsPagesFullAndWithinTheCalendar()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.MonthView);
				var v = (WeekTabMonthView)m.View;
				m.GoToDate(Day.AddDays(20));
				Assert.Equal(WeekStart(Day.AddDays(20)), v.FirstDate);
				m.GoToDate(m.CalendarInfo.LastDate);
				// Going to the last date keeps a full five-week page by starting four weeks before
				// that date's week.
				Assert.Equal(WeekStart(m.CalendarInfo.LastDate).AddDays(-28), v.FirstDate);
				Assert.Equal(5, v.GetWeekCount());
				// A view that starts in December moves a January date to February.
				m.CalendarInfo.LastDate = new DateTime(2031, 1, 1);
				m.CalendarInfo.FirstDate = new DateTime(2029, 1, 1);
				// 1 January 2030 is a Tuesday, so its page starts on Sunday 29 December 2029.
				m.GoToDate(new DateTime(2030, 1, 1));
				m.View.ShiftPeriod(1);
				Assert.Equal(new DateTime(2030, 2, 1), m.CurrentDate);
				m.CalendarInfo.FirstDate = Day;
				m.CalendarInfo.LastDate = Day.AddDays(10);
				// Day through Day + 10 spans two weeks when Day is a Sunday and three when it is a
				// Saturday, and the page shrinks to exactly those weeks.
				int weeks = (WeekStart(Day.AddDays(10)).AddDays(7) - WeekStart(Day)).Days / 7;
				Assert.Equal(weeks, ((WeekTabMonthView)m.View).GetWeekCount());
				Assert.Equal(7 * weeks, m.View.VisibleDays.Count);
			}
		}

		[Theory]
		[InlineData(WeekTabFormat.WeekNumber, null)]
		[InlineData(WeekTabFormat.MonthAndWeekDay, "MMM d")]
		[InlineData(WeekTabFormat.DateRange, "M/d")]
		public void WeekTabsShowTheirFormat(WeekTabFormat format, string pattern)
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.MonthView);
				m.WeekTabFormat = format;
				var row = (MonthGroupRow)m.View.GetGroups()[0];
				DateTime ws = WeekStart(Day);
				int i = (ws - WeekStart(m.CalendarInfo.FirstDate)).Days / 7;
				string text = ((LabelElement)row.WeekColumn[i, 0].Element.Children[0]).Value;
				CultureInfo c = m.CalendarInfo.CultureInfo;
				// Within one month only the end day follows, as in "3/8 - 14". Across months both
				// ends use the pattern, as in "Mar 29 - Apr 4".
				string expected = pattern == null ? m.CalendarInfo.GetWeekNumber(ws).ToString() : ws.Month == ws.AddDays(6).Month
					? ws.ToString(pattern, c) + " - " + ws.AddDays(6).Day : ws.ToString(pattern, c) + " - " + ws.AddDays(6).ToString(pattern, c);
				Assert.Equal(expected, text);
			}
		}

		[Fact]
		public void SelectRangeOrdersClampsAndMovesByKeys()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.MonthView);
				var g = (DayRowBase)m.View.GetGroups()[0];
				// Arguments in reverse order still select Day through Day + 3 with Day as the
				// start. Down then moves a week, from Day + 3 to Day + 10, and drops the old
				// selection.
				g.SelectRange(Day.AddDays(3), Day);
				Assert.True(FindCell(m, Day).Selected && FindCell(m, Day.AddDays(3)).Selected);
				Assert.Equal(Day, m.SelectedInterval.Start);
				g.OnKeyDown(new KeyEventArgs(Keys.Down));
				Assert.Equal(Day.AddDays(10), m.CurrentDate);
				Assert.False(FindCell(m, Day).Selected);
				// Shift-click before the anchor selects from the clicked day to the anchor.
				g.SelectRange(Day, Day.AddDays(3));
				Paint(m);
				Rectangle b = Engine(m).GetBounds(FindCell(m, Day.AddDays(-2)));
				WithShift(() => Call(Engine(m), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, b.X + 5, b.Y + 5, 0)));
				Assert.Equal(Day.AddDays(-2), m.CurrentDate);
				Assert.False(FindCell(m, Day.AddDays(2)).Selected);
				m.CalendarInfo.FirstDate = Day;
				g = (DayRowBase)m.View.GetGroups()[0];
				// With the first date moved to Day, a range that begins two days earlier is cut to
				// begin at Day.
				g.SelectRange(Day.AddDays(-2), Day.AddDays(1));
				Assert.Equal(Day, m.CurrentDate);
				Assert.Equal(Day.AddDays(1), m.SelectionEnd);
				g.SelectRange(Day.AddDays(-1), Day);
				Assert.True(FindCell(m, Day).Selected);
			}
		}

		[Fact]
		public void ViewsClampMovedMultiDayAppointments()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.MonthView);
				Appointment a = Add(m, Day, 24);
				// ws is the Sunday of the week after Day's, and ws + 7 is that week's closing
				// midnight.
				DateTime ws = WeekStart(Day).AddDays(7);
				// Month view: within the week.
				Assert.Equal(ws.AddDays(7), Call(m.View, "ClampAppointmentEnd", a, ws.AddDays(3), ws.AddDays(9)));
				Assert.Equal(ws.AddDays(5), Call(m.View, "ClampAppointmentEnd", a, ws.AddDays(3), ws.AddDays(5)));
				m.ViewType = ScheduleViewEnum.WeekView;
				// Week view: two days from the sixth day of the week (the shared box), else one.
				Assert.Equal(ws.AddDays(1), Call(m.View, "ClampAppointmentEnd", a, ws, ws.AddDays(3)));
				// ws + 5 is Friday, whose box also holds Saturday, so its two days reach ws + 7.
				// From Monday, an end 50 hours later is cut to the one day ws + 2.
				Assert.Equal(ws.AddDays(7), Call(m.View, "ClampAppointmentEnd", a, ws.AddDays(5), ws.AddDays(7)));
				Assert.Equal(ws.AddDays(2), Call(m.View, "ClampAppointmentEnd", a, ws.AddDays(1), ws.AddDays(3).AddHours(2)));
			}
		}
	}
}
