using System;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// The element host inside a <see cref="MisaVia"/>: shows the current view and passes mouse and keys to it.
	/// </summary>
	internal class ScheduleEngine : XView
	{
		MisaVia schedule;
		ViewBase view;
		bool painting;
		Timer scrollTimer;
		MouseEventArgs scrollArgs;

		internal ScheduleEngine(MisaVia schedule)
		{
			this.schedule = schedule;
			ShowToolTips = true;
			AutoSizeElement = AutoSizeElement.Both;
		}

		internal MisaVia GetSchedule()
		{
			return schedule;
		}

		internal CalendarInfo CalendarInfo
		{
			get { return schedule.CalendarInfo; }
		}

		/// <summary>
		/// Gets or sets whether the time rulers and day navigation keep to working hours and days.
		/// </summary>
		internal bool IsWorkingTime { get; set; }

		/// <summary>
		/// Gets or sets whether the day views show the all-day area with its own scroll bar.
		/// </summary>
		internal bool ShowAllDayArea { get; set; } = true;

		internal Palette Palette { get; set; }

		/// <summary>
		/// Gets the size of the client area without the scroll bars.
		/// </summary>
		internal new Size ClientSize
		{
			get { return InnerRectangle.Size; }
		}

		internal ScheduleTheme GetStyles()
		{
			return schedule.Theme;
		}

		internal ViewBase View
		{
			get { return view; }
		}

		internal void SetView(ViewBase value)
		{
			view = value;
			// The month views scroll the host; the others scroll themselves.
			ScrollBars = value is MonthViewBase ? ScrollBars.Vertical : ScrollBars.None;
			ScrollPosition = Point.Empty;
			Element = value;
			Invalidate();
		}

		/// <summary>
		/// Gives a scroll bar element the colours of the theme.
		/// </summary>
		internal void ApplyScrollBarElementStyles(ScrollBarElement bar, bool vertical)
		{
			Style s = new Style();
			s.BackColor = Palette.FreeHour.IsEmpty ? SystemColors.Control : Palette.FreeHour;
			s.ForeColor = Palette.Border.IsEmpty ? SystemColors.ControlDark : Palette.Border;
			bar.Style = s;
		}

		/// <summary>
		/// While the pointer holds still where the drag scrolled the view, the drag step is repeated every 100 ms.
		/// </summary>
		internal void RepeatAutoScroll(MouseEventArgs e)
		{
			if (scrollTimer == null)
			{
				scrollTimer = new Timer();
				scrollTimer.Interval = 100;
				scrollTimer.Tick += (s, a) =>
				{
					scrollTimer.Stop();
					if (view != null && view.IsDragging)
						view.OnHostMouse(scrollArgs, 1);
				};
			}
			scrollArgs = e;
			scrollTimer.Start();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			Size old = view == null ? Size.Empty : view.Size;
			base.OnSizeChanged(e);
			if (view != null)
			{
				view.HandleResize(old, ClientSize);
				view.SetDirty(true);
			}
		}

		/// <summary>
		/// A scroll by the user (not by the view's layout) moves the view's first date.
		/// </summary>
		protected override void OnScrollPositionChanged()
		{
			base.OnScrollPositionChanged();
			if (view != null && !painting)
			{
				view.SyncDateFromGroups();
				view.SetDirty(true);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			painting = true;
			try
			{
				base.OnPaint(e);
			}
			finally
			{
				painting = false;
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			int step = view == null ? 0 : view.GetWheelScrollStep(e);
			if (step == 0)
				base.OnMouseWheel(e);
			else
				ScrollPosition = new Point(0, ScrollPosition.Y + Math.Sign(e.Delta) * step);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Element focus = FocusedElement;
			base.OnMouseDown(e);
			if (view == null)
				return;
			view.OnHostMouse(e, 0);
			// A press on a group tab leaves the focus where it was (a time line slot), so the keys go on from there.
			Element hit = view.HitTest(ClientToRoot(e.Location));
			if (hit is GroupTab || hit != null && hit.GetParentOfType(typeof(GroupTab)) != null)
				SetFocusedElement(focus);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (view != null && e.Button == MouseButtons.Left)
			{
				// A move replaces the pending repeat of the last one.
				if (scrollTimer != null)
					scrollTimer.Stop();
				view.OnHostMouse(e, 1);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (view != null)
				view.OnHostMouse(e, 2);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (view != null && e.Button == MouseButtons.Left && view.GetCellAt(e.Location) != null)
				schedule.CreateAppointment();
		}
	}
}
