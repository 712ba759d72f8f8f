/*
 * Tests for C1Calendar that drive the control through its protected WinForms handlers, called by
 * reflection, and find day cells by sweeping the calendar's own hit test. Each test builds a
 * calendar with Create, sends wheel, mouse or drag-drop input or sets properties, and then checks
 * the display range, selected and bolded dates, size or theme. Month(n) returns the first of a
 * month relative to today, so the expected dates follow the current date. One test links a MisaVia
 * schedule and checks that both controls share calendar info, bolded dates and selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using C1.MisaVia;
using C1.Win.C1Themes;
using C1.Win.MisaVia;
using C1.Win.MisaVia.UI;
using Xunit;

namespace MisaVia.Tests
{
	public class CalendarTests
	{
		/// <summary>
		/// The months count goes to CalendarDimensions. The fixed 700 by 220 size gives PointOf a
		/// known area to sweep.
		/// </summary>
		private static C1Calendar Create(int months = 1)
		{
			C1Calendar c = new C1Calendar();
			c.CalendarDimensions = months;
			c.Size = new Size(700, 220);
			return c;
		}

		/// <summary>
		/// Calls the protected Control handler with this name by reflection, passing one click and
		/// the wheel delta, so tests can send input without real mouse events.
		/// </summary>
		private static void Mouse(Control c, string name, Point p, MouseButtons b = MouseButtons.Left, int delta = 0)
		{
			typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(c, new object[] { new MouseEventArgs(b, 1, p.X, p.Y, delta) });
		}

		// The client point of a day cell, found through the calendar's own hit test.
		private static Point PointOf(C1Calendar c, DateTime day)
		{
			CalendarElement e = (CalendarElement)c.Element;
			// Samples every third pixel. The first non-trailing day element with the date wins, so
			// a trailing day of a neighbouring month with the same date is skipped. The method
			// throws if the day is not shown.
			for (int y = 0; y < c.Height; y += 3)
				for (int x = 0; x < c.Width; x += 3)
				{
					DayElement d = e.HitTest(new Point(x, y)) as DayElement;
					if (d != null && d.Date == day && !d.IsTrailing)
						return new Point(x, y);
				}
			throw new ArgumentException("day not shown: " + day);
		}

		private static DateTime Month(int add)
		{
			// For example, on 20 March, Month(1) is 1 April and Month(-1) is 1 February.
			return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(add);
		}

		[Fact]
		public void WheelMovesDisplayOneMonth()
		{
			using (C1Calendar c = Create())
			{
				List<DateTime> starts = new List<DateTime>();
				c.DisplayRangeChanged += (s, e) => starts.Add(e.Start);
				// Mono passes a plain MouseEventArgs to OnMouseWheel.
				Mouse(c, "OnMouseWheel", new Point(20, 20), MouseButtons.None, -120);
				Assert.Equal(new[] { Month(1) }, starts);
				Assert.Equal(Month(1), c.GetDisplayRange(true).Start);
			}
		}

		[Fact]
		public void DisplayRangeSpansTheShownMonths()
		{
			using (C1Calendar c = Create(3))
			{
				// With three months and offset 1, the current month is the middle one. The shown
				// range runs from the first of last month to the day before Month(2). The grid
				// range starts on the week start and covers the shown range.
				c.CurrentMonthDisplayOffset = 1;
				SelectionRange shown = c.GetDisplayRange(true), grid = c.GetDisplayRange(false);
				Assert.Equal(Month(-1), shown.Start);
				Assert.Equal(Month(2).AddDays(-1), shown.End);
				Assert.Equal(c.CalendarInfo.WeekStart, grid.Start.DayOfWeek);
				Assert.True(grid.Start <= shown.Start && grid.End >= shown.End);
			}
		}

		[Fact]
		public void DragSelectsDaysUpToTheLimit()
		{
			using (C1Calendar c = Create())
			{
				DateTime first = Month(0).AddDays(2);
				int raised = 0;
				c.SelectionChanged += (s, e) => raised++;
				DateTime tip = default(DateTime);
				c.BeforeDayTooltipShow += (s, e) => tip = e.Date;
				// With a limit of 4, dragging six days past the anchor keeps only the first four
				// days. The tooltip event still reports the day under the last move.
				c.MaxSelectionCount = 4;
				Mouse(c, "OnMouseDown", PointOf(c, first));
				Mouse(c, "OnMouseMove", PointOf(c, first.AddDays(6)));
				Mouse(c, "OnMouseUp", PointOf(c, first.AddDays(6)));
				Assert.Equal(new[] { first, first.AddDays(1), first.AddDays(2), first.AddDays(3) }, c.SelectedDates);
				Assert.True(raised > 0);
				Assert.Equal(first.AddDays(6), tip);
			}
		}

		[Fact]
		public void InvalidCountsAreRefusedOrClamped()
		{
			using (C1Calendar c = Create())
			{
				// A zero selection count throws, while DropDownMonthCount is clamped into 1 to 12.
				Assert.Throws<ArgumentException>(() => c.MaxSelectionCount = 0);
				c.DropDownMonthCount = 0;
				Assert.Equal(1, c.DropDownMonthCount);
				c.DropDownMonthCount = 20;
				Assert.Equal(12, c.DropDownMonthCount);
			}
		}

		[Fact]
		public void LinkedScheduleSharesInfoBoldsAndSelection()
		{
			using (C1.Win.MisaVia.MisaVia s = new C1.Win.MisaVia.MisaVia())
			using (C1Calendar c = Create())
			{
				s.Size = new Size(600, 400);
				s.ViewType = ScheduleViewEnum.WorkWeekView;
				c.Schedule = s;
				Assert.Same(s.CalendarInfo, c.CalendarInfo);
				DateTime day = Month(0).AddDays(7);
				// Starting at day 8, this reaches the next Wednesday within the current month.
				while (day.DayOfWeek != DayOfWeek.Wednesday)
					day = day.AddDays(1);
				s.DataStorage.AppointmentStorage.Appointments.Add(new Appointment { Start = day.AddHours(9), Duration = TimeSpan.FromHours(1) });
				Assert.Equal(new[] { day }, c.BoldedDates);
				// One day clicked in work week view goes to it and keeps the view; the calendar follows.
				Mouse(c, "OnMouseDown", PointOf(c, day));
				Mouse(c, "OnMouseUp", PointOf(c, day));
				Assert.Equal(ScheduleViewEnum.WorkWeekView, s.ViewType);
				Assert.Contains(day, s.SelectedDates);
				Assert.Equal(s.SelectedDates, c.SelectedDates);
				// An appointment of another collection dropped on a day, with the move cancelled, stays in its collection.
				var other = new AppointmentCollection();
				var a = new Appointment { Start = day.AddHours(14), Duration = TimeSpan.FromHours(1) };
				other.Add(a);
				// Because AppointmentMoving is cancelled, the drop must leave both the
				// appointment's collection and its start unchanged. DragEventArgs takes screen
				// coordinates, hence PointToScreen.
				s.AppointmentMoving += (o, e) => e.Cancel = true;
				Point p = c.PointToScreen(PointOf(c, day.AddDays(1)));
				typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(c, new object[] { new DragEventArgs(new DataObject(a), 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.Move) });
				Assert.Same(other, a.ParentCollection);
				Assert.Equal(day.AddHours(14), a.Start);
			}
		}

		[Fact]
		public void CalendarGrowsToItsMeasuredMonths()
		{
			using (Form f = new Form())
			{
				C1Calendar c = new C1Calendar();
				f.Controls.Add(c);
				f.Show();
				CalendarElement e = (CalendarElement)c.Element;
				// Drawing to a bitmap forces a layout, after which WrapWidth and WrapHeight hold
				// the measured months. Adding the border gives the size the control should take.
				Func<Size> measured = () =>
				{
					using (Bitmap b = new Bitmap(c.Width, c.Height))
						c.DrawToBitmap(b, new Rectangle(Point.Empty, c.Size));
					return new Size(e.WrapWidth + c.Theme.Common.Border.Width, e.WrapHeight + c.Theme.Common.Border.Height);
				};
				Size m = measured();
				Assert.Equal(Math.Max(200, m.Width), c.Width);
				c.Font = new Font(c.Font.FontFamily, c.Font.Size * 1.5f);
				m = measured();
				Assert.True(m.Width > 200 && m.Height > 180);
				Assert.Equal(m, c.Size);
				// A calendar already larger keeps its size.
				c.Width = m.Width + 50;
				c.Font = new Font(c.Font.FontFamily, c.Font.Size / 1.5f);
				measured();
				Assert.Equal(m.Width + 50, c.Width);
			}
		}

		[Fact]
		public void AppThemeSetsStyleOrCustomStyles()
		{
			using (C1Calendar c = Create())
			{
				C1Theme theme = new C1Theme();
				// A VisualStyle path selects a named style. A single style value switches to
				// Custom, and its DayBold is a separate object from the built-in Office2010Blue
				// one.
				theme["MisaVia\\C1Calendar\\VisualStyle"] = "Office2007Black";
				c.ThemeChanged(theme);
				Assert.Equal(VisualStyle.Office2007Black, c.Theme.VisualStyle);
				theme = new C1Theme();
				theme["MisaVia\\C1Calendar\\DayStyles\\DayBold\\ForeColor"] = "Red";
				c.ThemeChanged(theme);
				Assert.Equal(VisualStyle.Custom, c.VisualStyle);
				Assert.Equal(Color.Red.ToArgb(), c.Theme["DayBold"].ForeColor.ToArgb());
				Assert.NotSame(CalendarTheme.GetTheme(VisualStyle.Office2010Blue)["DayBold"], c.Theme["DayBold"]);
			}
		}
	}
}
