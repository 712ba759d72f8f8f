/*
 * Drives the day and work-week views of the MisaVia control on a Form. It checks slot layout, slot
 * styles from the palette and BeforeTimeFormat, grouping by resource, selection by mouse and keys,
 * drags, double-click creation, and how moved starts and ends are clamped. Each fact shows the
 * control on the Monday in Day and paints it before reading element bounds. Input goes either
 * through a group's IScrollOffsetTarget handlers or, by name through Call, to the ScheduleEngine's
 * handlers. Show, Add, Paint, Engine, Call and Mouse come from the statically imported Views
 * class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.MisaVia;
using C1.Win.MisaVia;
using C1.Win.MisaVia.UI;
using Xunit;
using static MisaVia.Tests.Views;

namespace MisaVia.Tests
{
	public class DayViewTests
	{
		// A Monday (not today), so the day has working hours (7:00 to 19:00 by default).
		static readonly DateTime Day = Monday(DateTime.Today.AddDays(7));

		static C1.Win.MisaVia.MisaVia Create(Form form)
		{
			return Show(form, new C1.Win.MisaVia.MisaVia(), Day);
		}

		/// <summary>
		/// Casts the i-th group of the current view to IScrollOffsetTarget, which gives cell lookup
		/// by time and mouse and key handlers. The cast throws if a group doesn't implement the
		/// interface.
		/// </summary>
		static IScrollOffsetTarget Group(C1.Win.MisaVia.MisaVia m, int i = 0)
		{
			return (IScrollOffsetTarget)m.View.GetGroups()[i];
		}

		[Fact]
		public void DayViewPlacesAppointmentsByTimeAndStylesSlots()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				Appointment timed = Add(m, Day.AddHours(9), 1);
				Appointment allDay = Add(m, Day, 24);
				allDay.AllDayEvent = true;
				Paint(m);
				List<AppointmentElement> t = m.View.GetAppointmentElements(timed), d = m.View.GetAppointmentElements(allDay);
				int row = m.View.SlotRowHeight;
				// Rows are 30 minutes: 9:00 lies 18 rows below midnight, and the one-hour
				// appointment spans 2 rows. The all-day one sits in the header, under another
				// parent element.
				Assert.Equal(18 * row, t[0].Top);
				Assert.Equal(2 * row, t[0].Height);
				Assert.True(d[0].ShowAtHeader);
				Assert.NotSame(t[0].Parent, d[0].Parent);
				Palette p = m.Theme.Palette;
				// Slots ending on the hour take the plain work or free style.
				Assert.Same(p.WorkSlot, Group(m).GetCellAtTime(Day.AddHours(8.5)).Style);
				Assert.Same(p.FreeSlot, Group(m).GetCellAtTime(Day.AddHours(3.5)).Style);
				// Another VisualStyle rebuilds the view with its palette; an edit of the shown Custom theme restyles it at once.
				m.VisualStyle = VisualStyle.Office2010Blue;
				Assert.Same(m.Theme.Palette.WorkSlot, Group(m).GetCellAtTime(Day.AddHours(8.5)).Style);
				m.VisualStyle = VisualStyle.Custom;
				p = m.Theme.Palette;
				p.WorkHour = Color.Coral;
				m.Theme.Palette = p;
				Assert.Equal(Color.Coral, Group(m).GetCellAtTime(Day.AddHours(8.5)).Style.BackColor);
			}
		}

		[Fact]
		public void GroupingGivesOneColumnPerResource()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				var r1 = new Resource { Text = "Room 1" };
				m.DataStorage.ResourceStorage.Resources.Add(r1);
				m.DataStorage.ResourceStorage.Resources.Add(new Resource { Text = "Room 2" });
				Add(m, Day.AddHours(9), 1).Resources.Add(r1);
				string header = null;
				// The handler keeps only the last header text, so "Room 2" shows the second
				// resource's header is the last one formatted.
				m.BeforeGroupHeaderFormat += (s, e) => header = e.Html;
				m.GroupBy = "Resources";
				Assert.Equal(2, m.View.GetGroups().Count);
				Assert.Single(m.View.GetGroups()[0].m_AppointmentItems);
				Assert.Empty(m.View.GetGroups()[1].m_AppointmentItems);
				Assert.Equal("Room 2", header);
			}
		}

		[Fact]
		public void MouseAndKeysMoveTheSelection()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				int changes = 0;
				m.SelectionChanged += (s, e) => changes++;
				IScrollOffsetTarget g = Group(m);
				// Pressing on the 9:00 cell and releasing on the 10:00 cell selects both whole
				// slots, 9:00 to 10:30. Down then moves the current slot to 9:30 and collapses the
				// selection to that slot, which ends at 10:00.
				g.HandleCellMouseDown(g.GetCellAtTime(Day.AddHours(9)), MouseButtons.Left);
				g.HandleCellMouseUp(g.GetCellAtTime(Day.AddHours(10)), MouseButtons.Left);
				Assert.Equal(Day.AddHours(9), m.SelectedInterval.Start);
				Assert.Equal(Day.AddHours(10.5), m.SelectedInterval.End);
				g.OnKeyDown(new KeyEventArgs(Keys.Down));
				Assert.Equal(Day.AddHours(9.5), m.CurrentDate);
				Assert.Equal(Day.AddHours(10), m.SelectionEnd);
				Paint(m);
				g.OnKeyDown(new KeyEventArgs(Keys.PageDown));
				Assert.True(m.CurrentDate > Day.AddHours(10));
				// In a one-day view, Right shifts the shown day from Monday to Tuesday.
				g.OnKeyDown(new KeyEventArgs(Keys.Right));
				Assert.Equal(Day.AddDays(1), m.View.FirstDate);
				// The dates shown are the dates selected; a date out of the calendar's range is pulled in.
				m.ShowDates(new[] { Day.AddDays(5), Day.AddDays(3) });
				Assert.Equal(2, m.View.GetDayCount());
				Assert.Equal(new[] { Day.AddDays(3), Day.AddDays(5) }, m.SelectedDates);
				m.GoToDate(m.CalendarInfo.LastDate.AddYears(1));
				Assert.Equal(new[] { m.CalendarInfo.LastDate }, m.SelectedDates);
				Assert.True(changes >= 2);
			}
		}

		[Fact]
		public void DraggingMovesAndDoubleClickCreates()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				Appointment a = Add(m, Day.AddHours(9), 1);
				Paint(m);
				ScheduleEngine e = Engine(m);
				Rectangle r = e.GetBounds(m.View.GetAppointmentElements(a)[0]);
				Point p = new Point(r.X + 20, r.Y + 5);
				int row = m.View.SlotRowHeight;
				// The press, the move two rows (one hour) down and the release on the appointment
				// shift its start from 9:00 to 10:00 and keep its one-hour length.
				m.View.OnHostMouse(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0), 0);
				m.View.OnHostMouse(new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y + 2 * row, 0), 1);
				m.View.OnHostMouse(new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y + 2 * row, 0), 2);
				Assert.Equal(Day.AddHours(10), a.Start);
				Assert.Equal(TimeSpan.FromHours(1), a.Duration);

				// The created appointment takes the selected 13:00 to 14:00 interval and the
				// reminder from Settings. It is at index 1 because the 10:00 one is at index 0.
				m.Settings.ReminderTimeBeforeStart = TimeSpan.FromMinutes(5);
				m.SetSelectionInterval(Day.AddHours(13), Day.AddHours(14));
				Paint(m);
				r = e.GetBounds(Group(m).GetCellAtTime(Day.AddHours(13)));
				Call(e, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, r.X + 5, r.Y + 5, 0));
				Appointment created = m.DataStorage.AppointmentStorage.Appointments[1];
				Assert.Equal(Day.AddHours(13), created.Start);
				Assert.Equal(Day.AddHours(14), created.End);
				Assert.True(created.ReminderSet);
				Assert.Equal(TimeSpan.FromMinutes(5), created.ReminderTimeBeforeStart);
			}
		}

		[Fact]
		public void KeysMoveTheClickedAppointment()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				Appointment a = Add(m, Day.AddHours(9), 1);
				Paint(m);
				Rectangle r = Engine(m).GetBounds(m.View.GetAppointmentElements(a)[0]);
				var click = new MouseEventArgs(MouseButtons.Left, 1, r.X + 20, r.Y + 5, 0);
				Call(Engine(m), "OnMouseDown", click);
				Call(Engine(m), "OnMouseUp", click);
				// Each Down moves the clicked appointment by one 30-minute slot, so two presses
				// take it from 9:00 to 10:00.
				Call(Engine(m), "OnKeyDown", new KeyEventArgs(Keys.Down));
				Call(Engine(m), "OnKeyDown", new KeyEventArgs(Keys.Down));
				Assert.Equal(Day.AddHours(10), a.Start);
				// Down moves an all-day appointment to the next day.
				m.ViewType = ScheduleViewEnum.WorkWeekView;
				Appointment d = Add(m, Day, 24);
				d.AllDayEvent = true;
				Paint(m);
				r = Engine(m).GetBounds(m.View.GetAppointmentElements(d)[0]);
				click = new MouseEventArgs(MouseButtons.Left, 1, r.X + 20, r.Y + 5, 0);
				Call(Engine(m), "OnMouseDown", click);
				Call(Engine(m), "OnMouseUp", click);
				Call(Engine(m), "OnKeyDown", new KeyEventArgs(Keys.Down));
				Assert.Equal(Day.AddDays(1), d.Start);
			}
		}

		[Fact]
		public void DragHeldAtTheBottomEdgeKeepsScrolling()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				Appointment a = Add(m, Day.AddHours(9), 1);
				Paint(m);
				Rectangle r = Engine(m).GetBounds(m.View.GetAppointmentElements(a)[0]);
				Mouse(m, new Point(r.X + 10, r.Y + 5), 0);
				Mouse(m, new Point(r.X + 10, Engine(m).ScrollableRectangle.Bottom - 2), 1);
				// The pointer rests 2 px above the scrollable area's bottom. The loop pumps
				// messages with Application.DoEvents for half a second, and the offset must then
				// be at least two appointment heights below its value after the first move.
				int once = m.View.GetMainScrollOffset();
				for (DateTime until = DateTime.Now.AddMilliseconds(500); DateTime.Now < until; System.Threading.Thread.Sleep(10))
					Application.DoEvents();
				Assert.True(m.View.GetMainScrollOffset() <= once - 2 * m.View.AppointmentHeight);
				Mouse(m, new Point(r.X + 10, Engine(m).ScrollableRectangle.Bottom - 2), 2);
			}
		}

		[Fact]
		public void DragKeepsTheLengthItBeganWith()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				Appointment a = Add(m, Day.AddHours(21), 2);
				Paint(m);
				// A large negative offset scrolls toward the end of the day so the 21:00 to 23:00
				// cells can be hit.
				m.View.OnScrollChanged(-10000);
				Paint(m);
				Func<double, Point> at = h =>
				{
					Rectangle c = Engine(m).GetBounds(Group(m).GetCellAtTime(Day.AddHours(h)));
					return new Point(c.X + 10, c.Y + 5);
				};
				Mouse(m, at(21), 0);
				Mouse(m, at(23), 1);
				// Dragged from 21:00 to 23:00, the two-hour appointment would end at 1:00 and is
				// cut to midnight. Dragged back to 21:30 it ends at 23:30 again, because the drag
				// keeps its starting length, not the cut one.
				Assert.Equal(Day.AddDays(1), a.End);
				Mouse(m, at(21.5), 1);
				Mouse(m, at(21.5), 2);
				Assert.Equal(Day.AddHours(21.5), a.Start);
				Assert.Equal(TimeSpan.FromHours(2), a.Duration);
			}
		}

		[Fact]
		public void BeforeTimeFormatChangesWorkTimeAndBackground()
		{
			using (Form f = new Form())
			{
				var m = new C1.Win.MisaVia.MisaVia();
				m.BeforeTimeFormat += (s, e) =>
				{
					if (e.Start.Hour == 10)
					{
						e.WorkTime = false;
						e.Background = Color.Red;
					}
				};
				f.Controls.Add(m);
				m.GoToDate(Day);
				Assert.Equal(Color.Red, Group(m).GetCellAtTime(Day.AddHours(10)).Style.BackColor);
				Assert.Same(m.Theme.Palette.WorkSlot, Group(m).GetCellAtTime(Day.AddHours(11.5)).Style);
			}
		}

		[Fact]
		public void WorkingHoursRulerKeepsToWholeHoursOfTheWorkingDay()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				m.CalendarInfo.StartDayTime = new TimeSpan(8, 30, 0);
				m.CalendarInfo.EndDayTime = new TimeSpan(17, 15, 0);
				Engine(m).IsWorkingTime = true;
				// 8:30 to 17:15 widens to the whole hours 8:00 to 18:00. That gives twenty
				// half-hour slot starts from 8:00 to 17:30, and the closing midnight boundary
				// makes 21 dates.
				List<DateTime> slots = ScheduleViewBase.Create(m.View).GetDates();
				Assert.Equal(new TimeSpan(8, 0, 0), slots[0].TimeOfDay);
				// 8:00 to 17:30, then the closing boundary at midnight.
				Assert.Equal(new TimeSpan(17, 30, 0), slots[slots.Count - 2].TimeOfDay);
				Assert.Equal(slots[0].Date.AddDays(1), slots[slots.Count - 1]);
				Assert.Equal(21, slots.Count);
			}
		}

		[Fact]
		public void DayViewClampsStartAndEnd()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				Appointment a = Add(m, Day.AddHours(9), 1);
				ViewBase v = m.View;
				// An end past midnight is cut to the next midnight, and a 10:10 end for a 10:00
				// start is lifted to 10:30. A 23:45 start comes back to 23:30, and a two-day
				// length from midnight still ends at the next midnight.
				Assert.Equal(Day.AddDays(1), Call(v, "ClampAppointmentEnd", a, Day.AddHours(22), Day.AddDays(1).AddHours(1)));
				Assert.Equal(Day.AddHours(10.5), Call(v, "ClampAppointmentEnd", a, Day.AddHours(10), Day.AddHours(10).AddMinutes(10)));
				Assert.Equal(Day.AddHours(23.5), Call(v, "AdjustAppointmentStart", a, Day.AddHours(23.75)));
				a.Duration = TimeSpan.FromDays(2);
				Assert.Equal(Day.AddDays(1), Call(v, "ClampAppointmentEnd", a, Day, Day.AddDays(2)));
			}
		}

		[Fact]
		public void WorkWeekShowsOnlyWorkingDays()
		{
			using (Form f = new Form())
			{
				var m = Create(f);
				m.CalendarInfo.Holidays.Add(Day.AddDays(2));
				m.ViewType = ScheduleViewEnum.WorkWeekView;
				// The Wednesday holiday drops out along with the weekend, leaving four days.
				Assert.Equal(new List<DateTime> { Day, Day.AddDays(1), Day.AddDays(3), Day.AddDays(4) }, m.View.VisibleDays);
			}
		}
	}
}
