using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// A cell of a view covering StartTime..EndTime; holds the appointment elements placed over it.
	/// </summary>
	internal abstract class ViewCell : Element
	{
		Style normalStyle, selectedStyle;
		bool selected;
		internal readonly List<AppointmentElement> Items = new List<AppointmentElement>();

		protected ViewCell(Style style, Style selectedStyle, DateTime start, DateTime end)
			: base(style)
		{
			normalStyle = style;
			this.selectedStyle = selectedStyle ?? style;
			StartTime = start;
			EndTime = end;
			HitTestable = true;
		}

		internal DateTime StartTime { get; private set; }

		internal DateTime EndTime { get; private set; }

		internal bool Selected
		{
			get { return selected; }
			set
			{
				if (selected == value)
					return;
				selected = value;
				Style = value ? selectedStyle : normalStyle;
				SetDirty(true);
			}
		}

		internal bool ContainsItem(AppointmentElement item)
		{
			return Items.Contains(item);
		}
	}

	/// <summary>
	/// The all-day cell of one date.
	/// </summary>
	internal class DayCell : ViewCell
	{
		ViewBase view;
		MoreAppointmentsButton more;

		DayCell(ViewBase view, Style style, Style selectedStyle, DateTime date)
			: base(style, selectedStyle, date, date.AddDays(1))
		{
			this.view = view;
		}

		/// <summary>
		/// Creates the cell; selectionControlled lets its busy appointments mark the day's slots;
		/// a day cell of the month and week views gets a more-appointments button.
		/// </summary>
		internal static DayCell Create(ViewBase view, ScheduleGroupItem group, Style style, Style selectedStyle, DateTime date, bool selectionControlled, bool withMoreButton)
		{
			DayCell c = new DayCell(view, style, selectedStyle, date);
			if (withMoreButton)
			{
				c.more = new MoreAppointmentsButton(view);
				c.more.Visible = false;
				c.Children.Add(c.more);
			}
			return c;
		}

		/// <summary>
		/// Forgets the appointments of the last layout.
		/// </summary>
		internal void Reset()
		{
			Items.Clear();
			ShowMoreButton(false);
		}

		internal void ShowMoreButton(bool value)
		{
			if (more != null)
				more.Visible = value;
		}

		/// <summary>
		/// The more-appointments button sits in the bottom right corner.
		/// </summary>
		protected override void LayoutChildren(Graphics g)
		{
			if (more != null && more.Visible)
				more.SetBounds(g, new Rectangle(RightToLeft ? 0 : Width - more.Width, Height - more.Height, more.Width, more.Height));
		}

		/// <summary>
		/// Gets the first busy status of the cell's appointments, or null.
		/// </summary>
		internal Status Status
		{
			get
			{
				foreach (AppointmentElement e in Items)
				{
					Status s = e.Appointment.BusyStatus;
					if (s != null && s.StatusType != StatusTypeEnum.Free)
						return s;
				}
				return null;
			}
		}

		/// <summary>
		/// Sets the height to fit the stacked appointments.
		/// </summary>
		internal void OnControlChanged()
		{
			int levels = 0;
			foreach (AppointmentElement e in Items)
				levels = Math.Max(levels, e.Level + 1);
			Height = levels * view.AppointmentHeight + 10;
		}
	}

	/// <summary>
	/// A time slot; shows the busy status of all-day appointments as a bar on its left.
	/// </summary>
	internal class TimeCell : ViewCell
	{
		Status status;

		TimeCell(Style style, Style selectedStyle, DateTime start, DateTime end)
			: base(style, selectedStyle, start, end)
		{
			Focusable = true;
			ShowFocusRectangle = false;
		}

		/// <summary>
		/// Creates a slot; a non-empty background overrides the style's back colour.
		/// </summary>
		internal static TimeCell Create(Color background, Style style, Style selectedStyle, DateTime start, TimeSpan duration)
		{
			if (!background.IsEmpty)
			{
				style = style.Clone();
				style.BackColor = background;
				style.GradientMode = GradientMode.None;
			}
			return new TimeCell(style, selectedStyle, start, start + duration);
		}

		internal void SetStatus(Status value)
		{
			if (status != value)
			{
				status = value;
				SetDirty(true);
			}
		}

		public override void RenderContent(Graphics g, Rectangle r)
		{
			base.RenderContent(g, r);
			if (status != null)
				using (Brush b = new SolidBrush(status.Brush.BackColor))
					g.FillRectangle(b, r.Left, r.Top, 5, r.Height);
		}
	}

	/// <summary>
	/// The bar of one appointment in a view.
	/// </summary>
	internal class AppointmentElement : TextElement
	{
		Appointment appointment;
		bool selected;
		Color border;

		internal AppointmentElement(ViewBase view, Appointment appointment, bool showAtHeader, bool showStartTime, bool showEndTime, DateTime start, DateTime end)
			: base(new Style())
		{
			this.appointment = appointment;
			ShowAtHeader = IsMultiDay = showAtHeader;
			SetTimes(start, end);
			Palette p = view.GetHostControl().Palette;
			Style.BackColor = appointment.Label != null && !appointment.Label.Color.IsEmpty ? appointment.Label.Color : Color.White;
			Style.BorderColor = border = p.Border.IsEmpty ? Color.Gray : p.Border;
			Style.Border = new Thickness(1);
			Style.Padding = new Thickness(7, 1, 2, 1);
			Style.ForeColor = Color.Black;
			Style.WordWrap = true;
			Style.HorizontalAlignment = Alignment.Near;
			Style.VerticalAlignment = Alignment.Near;
			Style.Font = view.GetStyles().Common == null ? null : view.GetStyles().Common.Font;
			string text = appointment.Subject;
			string f = view.CalendarSettings.CultureInfo.DateTimeFormat.ShortTimePattern;
			// Times at midnight are left out: they are given by the day cells.
			if (showEndTime && appointment.End.TimeOfDay.Ticks != 0)
				text = appointment.End.ToString(f) + " " + text;
			if (showStartTime && appointment.Start.TimeOfDay.Ticks != 0)
				text = appointment.Start.ToString(f) + " " + text;
			if (!string.IsNullOrEmpty(appointment.Location))
				text += " (" + appointment.Location + ")";
			Text = text;
			HitTestable = true;
			Focusable = true;
			ShowFocusRectangle = false;
		}

		internal Appointment Appointment
		{
			get { return appointment; }
		}

		internal DateTime StartTime { get; private set; }

		internal DateTime EndTime { get; private set; }

		internal void SetTimes(DateTime start, DateTime end)
		{
			StartTime = start;
			EndTime = end;
		}

		/// <summary>
		/// Lane of the element among overlapping ones.
		/// </summary>
		internal int Level { get; set; }

		internal bool ShowAtHeader { get; set; }

		/// <summary>
		/// Gets whether the element was made for the header area (all-day or multi-day).
		/// </summary>
		internal bool IsMultiDay { get; private set; }

		internal bool Selected
		{
			get { return selected; }
			set
			{
				selected = value;
				Style.Border = new Thickness(value ? 2 : 1);
				Style.BorderColor = value ? Color.Black : border;
				SetDirty(true);
			}
		}

		public override void RenderContent(Graphics g, Rectangle r)
		{
			base.RenderContent(g, r);
			Status s = appointment.BusyStatus;
			Color c = s == null ? Color.White : s.Brush.BackColor;
			using (Brush b = new SolidBrush(c))
				g.FillRectangle(b, r.Left + 1, r.Top + 1, 5, r.Height - 2);
		}

		/// <summary>
		/// Arrow keys move the appointment.
		/// </summary>
		public override void OnKeyDown(KeyEventArgs e)
		{
			ViewBase view = GetParentOfType(typeof(ViewBase)) as ViewBase;
			if (view != null)
				view.OnAppointmentKeyDown(e);
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Takes the element out of its panel.
		/// </summary>
		internal void Detach()
		{
			if (Parent != null)
				Parent.Children.Remove(this);
		}
	}

	/// <summary>
	/// Holds a grid of cells and the appointment elements placed over it.
	/// </summary>
	internal class AppointmentPanel : BasePanel
	{
		internal AppointmentPanel(SortedList<DateTime, ViewCell> cells, List<AppointmentElement> items)
		{
		}

		internal void AddElement(AppointmentElement element)
		{
			if (element.Parent != this)
				Children.Add(element);
		}

		internal void RemoveElement(AppointmentElement element)
		{
			if (element.Parent == this)
				Children.Remove(element);
		}

		/// <summary>
		/// Moves the element back to the panel's origin and shows it before it is placed again.
		/// </summary>
		internal void ResetOffset(AppointmentElement element)
		{
			element.Location = Point.Empty;
			element.Visible = true;
		}

		/// <summary>
		/// The cell grid fills the panel's width, and its height when that is fixed; else the panel is at least as high as the grid.
		/// </summary>
		public override void Layout(Graphics g)
		{
			foreach (Element e in Children)
				if (!(e is AppointmentElement))
				{
					e.Location = Point.Empty;
					if (Width > 0)
						e.Width = Width;
					if (Has(ElementFlags.FixedHeight))
						e.Height = Height;
				}
			base.Layout(g);
		}
	}

	internal enum CellKind
	{
		Header,
		TimeSlot,
		ByStart,
		Day
	}

	/// <summary>
	/// The cells one appointment covers, in time order, and the number of lanes among them.
	/// </summary>
	internal class CellGroup : IEnumerable<ViewCell>
	{
		List<ViewCell> cells = new List<ViewCell>();

		internal int LevelCount { get; private set; }

		public IEnumerator<ViewCell> GetEnumerator()
		{
			return cells.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return cells.GetEnumerator();
		}

		/// <summary>
		/// Puts the group's visible elements of the kind into the cells they overlap, gives
		/// overlapping elements distinct levels and maps each appointment to its cells.
		/// </summary>
		internal static void Fill(ViewGroup owner, CellKind kind, ref SortedList<DateTime, ViewCell> map, ref Dictionary<Appointment, CellGroup> groups)
		{
			foreach (ViewCell c in map.Values)
				c.Items.Clear();
			List<AppointmentElement> items = new List<AppointmentElement>();
			foreach (AppointmentElement e in owner.m_AppointmentItems)
				if (e.Visible && (kind == CellKind.Header ? e.ShowAtHeader : kind != CellKind.TimeSlot || !e.ShowAtHeader))
					items.Add(e);
			items.Sort((a, b) => a.StartTime != b.StartTime ? a.StartTime.CompareTo(b.StartTime) : b.EndTime.CompareTo(a.EndTime));
			foreach (AppointmentElement e in items)
			{
				DateTime end = e.EndTime > e.StartTime ? e.EndTime : e.StartTime.AddTicks(1);
				List<ViewCell> cells = new List<ViewCell>();
				foreach (ViewCell c in map.Values)
					if (c.StartTime < end && e.StartTime < c.EndTime)
						cells.Add(c);
				if (cells.Count == 0)
					continue;
				int level = 0;
				while (cells.Exists(c => c.Items.Exists(i => i.Level == level)))
					level++;
				e.Level = level;
				foreach (ViewCell c in cells)
					c.Items.Add(e);
				// The pieces of one appointment (one a grid row) add their cells to its group in time order.
				CellGroup cg;
				if (!groups.TryGetValue(e.Appointment, out cg))
					groups[e.Appointment] = cg = new CellGroup();
				cg.cells.AddRange(cells);
			}
			foreach (CellGroup cg in groups.Values)
				foreach (ViewCell c in cg.cells)
					foreach (AppointmentElement i in c.Items)
						cg.LevelCount = Math.Max(cg.LevelCount, i.Level + 1);
		}
	}
}
