/*
 * Drives a real MisaVia control through the Views helpers. Each fact shows the control docked in
 * an 800 by 600 form at a Monday a week or more ahead, sets a view type and paints it to a bitmap
 * so element bounds exist. It then feeds clicks, keys, wheel turns and drags, and checks dates,
 * groups and bounds. Private engine handlers are reached by reflection through Call, and private
 * fields through Field. One fact sets Mono's X11 mouse state to hold the left button and clears it
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using C1.MisaVia;
using C1.Win.MisaVia;
using C1.Win.MisaVia.UI;
using Xunit;
using static MisaVia.Tests.Views;

namespace MisaVia.Tests
{
	public class WeekTimelineTests
	{
		// A Monday a week or more ahead: working day, not today.
		static readonly DateTime Day = Monday(DateTime.Today.AddDays(7));

		static C1.Win.MisaVia.MisaVia Create(Form form, ScheduleViewEnum type)
		{
			var m = Show(form, new C1.Win.MisaVia.MisaVia(), Day);
			m.ViewType = type;
			return m;
		}

		static object Field(object target, string name)
		{
			// Walks up the base types until a private instance field of that name turns up; the
			// loop has no other exit, so callers name fields that exist.
			for (Type t = target.GetType(); ; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
				if (f != null)
					return f.GetValue(target);
			}
		}

		[Fact]
		public void WeekViewShowsSevenDaysWithTheAppointmentInItsDay()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.WeekView);
				DateTime start = m.CalendarInfo.GetWeekStartDate(Day);
				Assert.Equal(7, m.View.GetDayCount());
				Assert.Equal(start, m.View.VisibleDays[0]);
				Assert.Equal(start.AddDays(6), m.View.LastDate);
				Appointment a = Add(m, Day.AddDays(2).AddHours(9), 1);
				Paint(m);
				Rectangle r = Engine(m).GetBounds(m.View.GetAppointmentElements(a)[0]);
				// FindCellAt takes a time offset from the view's first date rather than a date,
				// hence the subtraction.
				Rectangle c = Engine(m).GetBounds(((IScrollOffsetTarget)m.View.GetGroups()[0]).FindCellAt(a.Start - m.View.FirstDate));
				Assert.Equal(c.Top, r.Top);
				// The element may sit up to 2 pixels right of the cell's left edge and end at most
				// 1 pixel past its right edge.
				Assert.InRange(r.Left, c.Left, c.Left + 2);
				Assert.InRange(r.Right, c.Left, c.Right + 1);
			}
		}

		[Fact]
		public void RightToLeftMirrorsTheDayColumnsAndLeftMovesToTheDayOnTheLeft()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.WeekView);
				m.RightToLeft = RightToLeft.Yes;
				Paint(m);
				var g = (IScrollOffsetTarget)m.View.GetGroups()[0];
				TimeSpan t = TimeSpan.FromHours(9);
				Rectangle first = Engine(m).GetBounds(g.FindCellAt(t)), second = Engine(m).GetBounds(g.FindCellAt(t.Add(TimeSpan.FromDays(1))));
				// Under right-to-left, the first day's 9:00 cell lies to the right of the second
				// day's.
				Assert.True(first.Left > second.Left);
				var click = new MouseEventArgs(MouseButtons.Left, 1, second.X + 5, second.Y + 5, 0);
				Call(Engine(m), "OnMouseDown", click);
				Call(Engine(m), "OnMouseUp", click);
				Call(Engine(m), "OnKeyDown", new KeyEventArgs(Keys.Left));
				// After a click in the second day, Left must land on a cell wholly left of it,
				// which is the next day in mirrored order.
				Assert.True(Engine(m).GetBounds(g.FindCellAt(m.CurrentDate - m.View.FirstDate)).Right <= second.Left);
				// The time line opens with the first visible time at its right edge.
				m.ViewType = ScheduleViewEnum.TimeLineView;
				Paint(m);
				Paint(m);
				var row = (GroupDayRow)m.View.GetGroups()[0];
				Rectangle start = Engine(m).GetBounds(row.GetCellAtTime(m.View.FirstDate.Add(m.CalendarInfo.StartDayTime)));
				Assert.Equal(Engine(m).GetBounds((C1.Framework.Element)Field(row, "m_TimeContext")).Right, start.Right);
			}
		}

		[Fact]
		public void AllDayDragInTheHeaderTakesTheDayUnderThePointerAndLeavesTheTimeAreaStill()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.WeekView);
				Appointment a = Add(m, Day, 24);
				a.AllDayEvent = true;
				Paint(m);
				int scroll = m.View.GetMainScrollOffset();
				Rectangle r = Engine(m).GetBounds(m.View.GetAppointmentElements(a)[0]);
				Mouse(m, new Point(r.X + 5, r.Y + 5), 0);
				// The pointer first passes down and right into the time slots, then moves up over
				// the day names one day to the right.
				Mouse(m, new Point(r.Right + 5, r.Bottom + 10), 1);
				// Over the day names: the time slots hidden under the header don't count.
				Mouse(m, new Point(r.Right + r.Width + 5, r.Y - 10), 1);
				Mouse(m, new Point(r.Right + r.Width + 5, r.Y - 10), 2);
				Assert.Equal(Day.AddDays(1), a.Start);
				Assert.Equal(TimeSpan.FromDays(1), a.Duration);
				Assert.True(a.AllDayEvent);
				Assert.Equal(scroll, m.View.GetMainScrollOffset());
			}
		}

		[Fact]
		public void WorkWeekWithoutWorkingDaysFallsBackToTheWorkDays()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.DayView);
				// All five weekdays from Day become holidays before the switch, so no working day
				// remains in that week, and the view still lists the five work days.
				for (int i = 0; i < 5; i++)
					m.CalendarInfo.Holidays.Add(Day.AddDays(i));
				m.ViewType = ScheduleViewEnum.WorkWeekView;
				Assert.Equal(new List<DateTime> { Day, Day.AddDays(1), Day.AddDays(2), Day.AddDays(3), Day.AddDays(4) }, m.View.VisibleDays);
			}
		}

		[Fact]
		public void TimeLinePlacesAppointmentsOverTheirSlotsInEachStyle()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.TimeLineView);
				m.Settings.AutoScrollToFirstAppointment = true;
				Appointment a = Add(m, Day.AddHours(9), 1);
				// Going to the day view and back rebuilds the timeline with the appointment and
				// the auto-scroll setting in place.
				m.ViewType = ScheduleViewEnum.DayView;
				m.ViewType = ScheduleViewEnum.TimeLineView;
				Paint(m);
				var g = (GroupDayRow)m.View.GetGroups()[0];
				ViewCell c9 = g.GetCellAtTime(Day.AddHours(9)), c10 = g.GetCellAtTime(Day.AddHours(10));
				// Timeline slots here are 30 minutes long, and the single shown day ends at the
				// next midnight.
				Assert.Equal(TimeSpan.FromMinutes(30), c9.EndTime - c9.StartTime);
				Assert.Equal(Day.AddDays(1), g.GetLastDate());
				AppointmentElement e = m.View.GetAppointmentElements(a)[0];
				// A one-hour appointment from 9:00 covers exactly the 9:00 and 9:30 slots, from
				// c9's left edge to c10's.
				Assert.Equal(c9.Left, e.Left);
				Assert.Equal(c10.Left - c9.Left, e.Width);
				// The view opens scrolled to the first appointment.
				Assert.Equal(-c9.Left, m.View.GetMainScrollOffset());

				// In the Days style, one cell covers the whole day.
				m.TimeLineStyle = TimeLineStyleEnum.Days;
				Paint(m);
				ViewCell day = ((GroupDayRow)m.View.GetGroups()[0]).GetCellAtTime(Day.AddHours(9));
				Assert.Equal(Day, day.StartTime);
				Assert.Equal(Day.AddDays(1), day.EndTime);
			}
		}

		[Fact]
		public void WorkingTimeWalkSkipsNonWorkingDaysBothWays()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.TimeLineView);
				m.ShowDates(new[] { Day.AddDays(3), Day.AddDays(4) });
				Engine(m).IsWorkingTime = true;
				// Thursday and Friday of Day's week are shown; with working time on, the walk asks
				// from Saturday, skips the weekend and takes two days from the next Monday.
				m.View.BuildVisibleDates(Day.AddDays(5));
				Assert.Equal(new List<DateTime> { Day.AddDays(7), Day.AddDays(8) }, m.View.VisibleDays);
				// Going back counts from the last shown day.
				m.View.BuildVisibleDates(Day.AddDays(6));
				Assert.Equal(new List<DateTime> { Day.AddDays(4), Day.AddDays(7) }, m.View.VisibleDays);
			}
		}

		[Fact]
		public void TimeLineKeysMoveFromTheClickedSlot()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.TimeLineView);
				Paint(m);
				// A press at x 400, 50 pixels below the first group's top; the cell under it is
				// noted first so that Right can be checked against its end.
				var click = new MouseEventArgs(MouseButtons.Left, 1, 400, Engine(m).GetBounds(m.View.GetGroups()[0]).Y + 50, 0);
				ViewCell c = m.View.GetCellAt(m.View.ToViewPoint(click.Location));
				Call(Engine(m), "OnMouseDown", click);
				Call(Engine(m), "OnMouseUp", click);
				Call(Engine(m), "OnKeyDown", new KeyEventArgs(Keys.Right));
				// Right moves the current date to the end of the clicked slot, which is the start
				// of the next slot.
				Assert.Equal(c.EndTime, m.CurrentDate);
				// Right moves an appointment that starts inside a slot to the next slot.
				Appointment a = Add(m, Day.AddHours(9).AddMinutes(10), 1);
				m.Settings.AutoScrollToFirstAppointment = true;
				m.ViewType = ScheduleViewEnum.DayView;
				m.ViewType = ScheduleViewEnum.TimeLineView;
				Paint(m);
				Rectangle r = Engine(m).GetBounds(m.View.GetAppointmentElements(a)[0]);
				click = new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + 5, 0);
				Call(Engine(m), "OnMouseDown", click);
				Call(Engine(m), "OnMouseUp", click);
				Call(Engine(m), "OnKeyDown", new KeyEventArgs(Keys.Right));
				// The 9:10 start lies in the 9:00 slot, so Right moves it to 9:30, the next slot's
				// start, rather than 30 minutes on to 9:40.
				Assert.Equal(Day.AddHours(9.5), a.Start);
			}
		}

		[Fact]
		public void TimeLineKeepsTheMinimumAppointmentWidth()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.TimeLineView);
				m.MinAppointmentWidth = 120;
				Appointment a = Add(m, Day.AddHours(9), 0.25), late = Add(m, Day.AddHours(23.9), 0.1);
				Paint(m);
				// A 15-minute appointment is widened to the 120-pixel minimum.
				Assert.Equal(120, m.View.GetAppointmentElements(a)[0].Width);
				AppointmentElement e = m.View.GetAppointmentElements(late)[0];
				// The 23:54 appointment would overflow the day, so its 120-pixel element is pulled
				// left to end at its parent's right edge.
				Assert.Equal(e.Parent.Width, e.Left + 120);
				// 120 px over 50 px slots of 30 minutes is 72 minutes.
				Assert.Equal(Day.AddHours(9).AddMinutes(72), Call(m.View, "ClampAppointmentEnd", a, Day.AddHours(9), Day.AddHours(9).AddMinutes(10)));
				// The same 72 minutes near the day's end: a start at 23:50 moves back to 22:48,
				// just as an end at 9:10 above is pushed to 10:12.
				Assert.Equal(Day.AddDays(1).AddMinutes(-72), Call(m.View, "AdjustAppointmentStart", a, Day.AddDays(1).AddMinutes(-10)));
			}
		}

		[Fact]
		public void GroupedTimeLineShowsEachAppointmentInItsContactsRow()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.TimeLineView);
				var c1 = new Contact { Text = "Ann" };
				var c2 = new Contact { Text = "Bob" };
				m.DataStorage.ContactStorage.Contacts.Add(c1);
				m.DataStorage.ContactStorage.Contacts.Add(c2);
				// Only the 9:00 appointment links a contact, Bob; the 11:00 one links none.
				Add(m, Day.AddHours(9), 1).Links.Add(c2);
				Add(m, Day.AddHours(11), 1);
				m.GroupBy = "Contacts";
				Assert.Equal(2, m.View.GetGroups().Count);
				// Ann's row holds nothing and Bob's holds the linked appointment, so the
				// appointment without a contact appears in neither row.
				Assert.Empty(m.View.GetGroups()[0].m_AppointmentItems);
				Assert.Single(m.View.GetGroups()[1].m_AppointmentItems);
			}
		}

		[Fact]
		public void SelectedGroupShowsOnItsTabThroughRebuildsAndTabPresses()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.WeekView);
				foreach (string name in new[] { "Ann", "Bob" })
					m.DataStorage.ContactStorage.Contacts.Add(new Contact { Text = name });
				m.GroupBy = "Contacts";
				// A group's tab counts as shown selected when its HTML element is hot.
				Func<int, bool> hot = i => ((C1.Framework.Element)Field(Field(m.View.GetGroups()[i], "_groupTab"), "htmlElement")).IsHot;
				Assert.True(hot(0));
				ScheduleGroupItem bob = m.VisibleGroupItems[1];
				m.SelectedGroupItem = bob;
				Assert.True(hot(1) && !hot(0));
				m.ViewType = ScheduleViewEnum.TimeLineView;
				// Switching to the timeline rebuilds the groups, and Bob must stay selected with
				// his tab hot.
				Assert.True(bob.IsSelected && hot(1) && !hot(0));
				// Scrolled across, a press on Bob's tab takes no slot hidden under it, and the keys go on from the slot.
				Paint(m);
				ScheduleEngine e = Engine(m);
				Call(e, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 400, 300, -120));
				Paint(m);
				Rectangle tab = e.GetBounds((C1.Framework.Element)Field(m.View.GetGroups()[1], "_groupTab"));
				Action<int> press = x => Call(e, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, tab.Y + 10, 0));
				// A press 100 pixels right of the tab picks a slot on the same row and makes it
				// the current date.
				press(tab.Right + 100);
				DateTime slot = m.CurrentDate;
				press(tab.X + 5);
				Assert.Equal(slot, m.CurrentDate);
				Call(e, "OnKeyDown", new KeyEventArgs(Keys.Right));
				Assert.Equal(slot + m.CalendarInfo.TimeScale, m.CurrentDate);
			}
		}

		[Fact]
		public void TimeLineScrollsAcrossByWheelAndItsRowsByTheBar()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.TimeLineView);
				for (int i = 0; i < 30; i++)
					m.DataStorage.ResourceStorage.Resources.Add(new Resource { Text = "R" + i });
				m.GroupBy = "Resources";
				Paint(m);
				int x = m.View.GetMainScrollOffset();
				Call(Engine(m), "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 400, 300, -120));
				// A wheel turn of -120 moves the timeline across, which lowers the main scroll
				// offset.
				Assert.True(m.View.GetMainScrollOffset() < x);
				var bar = (C1.Framework.ScrollBarElement)Field(m.View, "verticalScrollBar");
				bar.Value = bar.Maximum;
				Paint(m);
				ViewGroup last = m.View.GetGroups()[29];
				// With the bar at its maximum, the last of the 30 groups is painted in view, and a
				// point 10 pixels into it hits both that group and a cell.
				Point p = m.View.ToViewPoint(new Point(400, Engine(m).GetBounds(last).Y + 10));
				Assert.Same(last, m.View.GetGroupAt(p));
				Assert.NotNull(m.View.GetCellAt(p));
			}
		}

		[Fact]
		public void DragsToAnotherGroupMoveTheAppointmentThere()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.DayView);
				var r1 = new Resource { Text = "Room 1" };
				var r2 = new Resource { Text = "Room 2" };
				m.DataStorage.ResourceStorage.Resources.Add(r1);
				m.DataStorage.ResourceStorage.Resources.Add(r2);
				Appointment a = Add(m, Day.AddHours(9), 1);
				a.Resources.Add(r1);
				m.GroupBy = "Resources";
				Paint(m);
				// Into the time slots of Room 2.
				ScheduleEngine e = Engine(m);
				Rectangle r = e.GetBounds(m.View.GetAppointmentElements(a)[0]);
				// dx is the distance between the two groups' columns, so adding it carries the
				// pointer from Room 1 to the same place in Room 2.
				int dx = e.GetBounds(m.View.GetGroups()[1]).X - e.GetBounds(m.View.GetGroups()[0]).X;
				Mouse(m, new Point(r.X + 10, r.Y + 5), 0);
				// Two slot rows down moves the start from 9:00 to 10:00, so each row here is half
				// an hour.
				Mouse(m, new Point(r.X + 10 + dx, r.Y + 5 + 2 * m.View.SlotRowHeight), 1);
				Mouse(m, new Point(r.X + 10 + dx, r.Y + 5 + 2 * m.View.SlotRowHeight), 2);
				Assert.Equal(new[] { r2 }, a.Resources);
				Assert.Equal(Day.AddHours(10), a.Start);
				Assert.Single(m.View.GetGroups()[1].m_AppointmentItems);
				// Back into the all-day area of Room 1 (the header branch of the first commit).
				Paint(m);
				Rectangle from = e.GetBounds(m.View.GetAppointmentElements(a)[0]), to = e.GetBounds(m.View.GetGroups()[0].Rows[2]);
				// Under Mono, Control.MouseButtons reports the X mouse state: hold the left button.
				FieldInfo state = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("MouseState", BindingFlags.Static | BindingFlags.NonPublic);
				// Set before the drag and cleared in finally, so nothing after this block sees a
				// held button.
				state.SetValue(null, MouseButtons.Left);
				try
				{
					Mouse(m, new Point(from.X + 10, from.Y + 5), 0);
					Mouse(m, new Point(to.X + 20, to.Y + 5), 1);
					Mouse(m, new Point(to.X + 20, to.Y + 5), 2);
				}
				finally
				{
					state.SetValue(null, MouseButtons.None);
				}
				// Dropping in Room 1's all-day row moves the appointment's resource back to r1.
				Assert.Equal(new[] { r1 }, a.Resources);
				Assert.Empty(m.View.GetGroups()[1].m_AppointmentItems);
				Assert.Single(m.View.GetGroups()[0].m_AppointmentItems);
			}
		}

		[Fact]
		public void AppointmentLinksShowWhileNoneIsInViewAndGoToTheNearest()
		{
			using (Form f = new Form())
			{
				var m = Create(f, ScheduleViewEnum.TimeLineView);
				Add(m, Day.AddDays(-3).AddHours(9), 1);
				// One appointment lies three days before Day and two lie after it, at two and five
				// days ahead, so both links have a target and the nearer later one is the expected
				// jump.
				Appointment next = Add(m, Day.AddDays(2).AddHours(9), 1), later = Add(m, Day.AddDays(5).AddHours(9), 1);
				Paint(m);
				ViewGroup g = m.View.GetGroups()[0];
				var left = (DateLinkPanel)Field(g, "_previousLink");
				var right = (DateLinkPanel)Field(g, "_nextLink");
				Assert.True(left.Visible && left.Enabled && right.Visible);
				Assert.Equal(7, right.Children[2].Height);
				// The next link points at the appointment two days ahead, not the one five days
				// ahead.
				Assert.Equal(next.Start, right.GetDate());
				Rectangle r = Engine(m).GetBounds(right);
				var click = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
				Call(Engine(m), "OnMouseDown", click);
				Call(Engine(m), "OnMouseUp", click);
				// Clicking the next link makes that appointment's date the view's first date.
				Assert.Equal(Day.AddDays(2), m.View.FirstDate);
				// Right after the jump, with no paint in between, the group holds no _nextLink.
				Assert.Null(Field(m.View.GetGroups()[0], "_nextLink"));
			}
		}
	}
}
