using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// Root element of a schedule view: visible days, groups, scrolling and appointment editing.
	/// </summary>
	internal abstract class ViewBase : Element
	{
		ScheduleEngine host;
		CalendarInfo info;
		List<ViewGroup> groups = new List<ViewGroup>();
		DateTime firstDate;
		int updating;
		bool scrollPending = true;
		AppointmentElement dragElement, selectedElement;
		ViewGroup dragGroup, dragOrigin; // under the pointer; holding the pressed element
		Point dragPoint; // the press, in host client coordinates
		bool dragMoved, selecting;

		/// <summary>
		/// The main scroll bar and the time ruler of the view.
		/// </summary>
		protected ScrollBarElement scrollBar;
		protected ScheduleViewBase ruler;

		/// <summary>
		/// While dragging, the appointment elements of the group under the pointer.
		/// </summary>
		protected List<AppointmentElement> dragElements = new List<AppointmentElement>();

		protected ViewBase(ScheduleEngine host, CalendarInfo info)
		{
			this.host = host;
			this.info = info;
			firstDate = host.GetSchedule().CurrentDate.Date;
			AppointmentHeight = host.GetSchedule().AppointmentHeight;
			Style = new Style();
			Style.BackColor = host.GetSchedule().BackColor;
			RightToLeft = host.GetSchedule().RightToLeft == System.Windows.Forms.RightToLeft.Yes;
			HitTestable = true;
		}

		#region ** accessors
		internal MisaVia GetSchedule()
		{
			return host.GetSchedule();
		}

		internal ScheduleEngine GetHostControl()
		{
			return host;
		}

		internal List<ViewGroup> GetGroups()
		{
			return groups;
		}

		internal ScheduleTheme GetStyles()
		{
			return host.GetStyles();
		}

		internal CalendarInfo CalendarSettings
		{
			get { return info; }
		}

		internal List<DateTime> VisibleDays { get; set; }

		internal virtual int GetDayCount()
		{
			return VisibleDays == null ? 0 : VisibleDays.Count;
		}

		internal virtual TimeSpan GetSlotDuration()
		{
			return info.TimeScale;
		}

		internal DateTime FirstDate
		{
			get { return firstDate; }
		}

		internal DateTime LastDate
		{
			get { return GetDayCount() == 0 ? firstDate : VisibleDays[VisibleDays.Count - 1]; }
		}

		/// <summary>
		/// Sets the first date; the month views build their days from it.
		/// </summary>
		internal void SetFirstDate(DateTime date)
		{
			firstDate = date;
			if (this is MonthViewBase)
				BuildVisibleDates(date);
		}

		/// <summary>
		/// Height of the day name row, of one appointment lane and of one time slot.
		/// </summary>
		internal int HeaderHeight { get; set; }
		internal int AppointmentHeight { get; set; }
		internal int SlotRowHeight { get; set; }

		/// <summary>
		/// Height of a grid row of the month and week views.
		/// </summary>
		internal int RowHeight { get; set; }

		internal bool IsUpdating()
		{
			return updating > 0;
		}

		internal void BeginUpdate()
		{
			updating++;
		}

		internal void EndUpdate()
		{
			updating--;
		}

		internal bool Disposing
		{
			get { return host.Disposing; }
		}

		internal bool IsDisposed
		{
			get { return host.IsDisposed; }
		}

		internal bool IsDragging
		{
			get { return dragElement != null; }
		}
		#endregion

		#region ** dates and layout
		/// <summary>
		/// Shows the days around the date; with update the date gets selected.
		/// </summary>
		internal virtual void NavigateToDate(DateTime date, bool update)
		{
			if (update)
				GetSchedule().SetSelectionInterval(date.Date, date.Date.AddDays(1));
			BuildVisibleDates(date);
			RebuildLayout(false);
		}

		internal virtual void SetDates(DateTime[] dates)
		{
			VisibleDays = new List<DateTime>(dates);
			VisibleDays.Sort();
			SetFirstDate(VisibleDays[0]);
			RebuildLayout(false);
		}

		internal virtual void SetViewStart(DateTime start, bool rebuild)
		{
			SetFirstDate(start.Date);
			if (rebuild)
				RebuildLayout(true);
		}

		protected internal virtual void BuildVisibleDates(DateTime date)
		{
			VisibleDays = new List<DateTime>();
			VisibleDays.Add(date.Date);
			SetFirstDate(date.Date);
		}

		/// <summary>
		/// Fills the groups with appointment elements after the subclass built them.
		/// </summary>
		internal virtual void RebuildLayout(bool rebuildDates)
		{
			if (scrollBar != null)
			{
				scrollBar.ValueChanged -= OnScrollBarValueChanged;
				scrollBar.ValueChanged += OnScrollBarValueChanged;
			}
			if (ruler != null)
				ruler.SetFlags(ElementFlags.SizeToContent, true);
			scrollPending = true;
			RefreshAppointments();
		}

		/// <summary>
		/// Recreates the appointment elements of every group.
		/// </summary>
		internal void RefreshAppointments()
		{
			Appointment selected = selectedElement == null ? null : selectedElement.Appointment;
			bool focused = selected != null && selectedElement.ContainsFocus;
			dragElements.Clear();
			selectedElement = null;
			foreach (ViewGroup g in groups)
				g.OnListChanged();
			if (selected != null)
				foreach (AppointmentElement e in GetAppointmentElements(selected))
				{
					SelectElement(e);
					// The new element takes the focus too, so the keys keep moving the appointment.
					if (focused)
						e.Focus();
				}
			SetDirty(true);
		}

		internal virtual void RefreshColumns()
		{
			RelabelRuler();
			SetDirty(true);
		}

		/// <summary>
		/// Views that scroll the host rebuild their rows for a new page height.
		/// </summary>
		internal virtual void HandleResize(Size oldSize, Size newSize)
		{
			if (host.ScrollBars != ScrollBars.None && oldSize.Height != newSize.Height)
				RebuildLayout(false);
		}

		/// <summary>
		/// Shows the previous (-1) or next (1) page of days.
		/// </summary>
		internal virtual void ShiftPeriod(int direction)
		{
		}

		/// <summary>
		/// First step of a rebuild: forgets the appointment being dragged or selected.
		/// </summary>
		protected void ResetLayout()
		{
			dragElement = selectedElement = null;
			dragElements.Clear();
		}

		/// <summary>
		/// Removes the groups, the ruler and its current-time marker; scroll bars stay, and the ruler
		/// field keeps the old ruler until a new one replaces it.
		/// </summary>
		protected void ClearGroups()
		{
			for (int i = Children.Count - 1; i >= 0; i--)
			{
				Element e = Children[i];
				if (e is ViewGroup || e is ScheduleViewBase || e is TextElement || e is DateLinkPanel)
					Children.RemoveAt(i);
			}
			groups.Clear();
		}

		/// <summary>
		/// Sizes the view to the host's client area.
		/// </summary>
		protected void PrepareLayout(Graphics g)
		{
			if (!Size.Equals(host.ClientSize))
				SizeToContent(g, false, host.ClientSize);
		}

		/// <summary>
		/// Gap between two group columns.
		/// </summary>
		protected int GetGroupSpacing()
		{
			return groups.Count > 1 ? 4 : 0;
		}

		/// <summary>
		/// After the first layout of new content, scrolls to the first appointment or to the first visible time.
		/// </summary>
		protected void ApplyInitialScroll()
		{
			if (!scrollPending || groups.Count == 0 || groups[0].Bounds.Height == 0)
				return;
			scrollPending = false;
			MisaViaSettings s = GetSchedule().Settings;
			DateTime first = GetDayCount() == 0 ? firstDate : VisibleDays[0];
			if (s.AutoScrollToFirstAppointment)
			{
				foreach (Appointment a in GetAppointments(null))
					if (!a.IsAllDayOrMultiDay)
					{
						ScrollToAppointment(a);
						return;
					}
			}
			TimeSpan t = s.FirstVisibleTime.Ticks > 0 ? s.FirstVisibleTime : (host.IsWorkingTime ? TimeSpan.Zero : info.StartDayTime);
			groups[0].ScrollToDate(first.Add(t));
			RelabelRuler();
		}

		void OnScrollBarValueChanged(object sender, EventArgs e)
		{
			RelabelRuler();
		}

		/// <summary>
		/// Relabels the ruler for the slots a scroll brought into view; the labels' new sizes need a layout.
		/// </summary>
		void RelabelRuler()
		{
			if (ruler != null)
			{
				ruler.RefreshLayout();
				ruler.SetDirty();
			}
		}

		protected virtual DateTime GetEndOfRange()
		{
			return LastDate.AddDays(1);
		}

		internal virtual void ApplyScrollBarStyles()
		{
			if (scrollBar != null)
				host.ApplyScrollBarElementStyles(scrollBar, true);
		}

		#endregion

		#region ** scrolling
		/// <summary>
		/// Gets the main scroll offset as a content position (0 or negative).
		/// </summary>
		internal int GetMainScrollOffset()
		{
			return scrollBar == null ? 0 : -scrollBar.Value;
		}

		/// <summary>
		/// Sets the main scroll offset from a content position (0 or negative).
		/// </summary>
		internal void OnScrollChanged(int offset)
		{
			if (scrollBar != null)
				scrollBar.Value = Math.Max(0, Math.Min(scrollBar.Maximum, -offset));
		}

		/// <summary>
		/// Takes the first date from the groups after the host scrolled.
		/// </summary>
		internal virtual void SyncDateFromGroups()
		{
		}

		/// <summary>
		/// Host scroll step of a wheel notch; 0 when the view scrolls itself.
		/// </summary>
		internal virtual int GetWheelScrollStep(MouseEventArgs e)
		{
			return 0;
		}

		/// <summary>
		/// Host scroll step of a page.
		/// </summary>
		internal virtual int GetPageScrollStep()
		{
			return host.ScrollableRectangle.Height;
		}

		/// <summary>
		/// Gets the host scroll offset nearest to offset that starts at a row and stays in the scroll size.
		/// </summary>
		internal int ScrollTo(int offset)
		{
			if (groups.Count > 0)
				offset = groups[0].GetTopForOffset(offset);
			return Math.Max(0, Math.Min(offset, host.ScrollSize.Height - host.ScrollableRectangle.Height));
		}

		internal virtual bool AutoScrollToMouse(MouseEventArgs e)
		{
			return false;
		}

		internal virtual void ScrollToAppointment(Appointment appointment)
		{
			if (groups.Count > 0)
				groups[0].ScrollToDate(appointment.Start);
		}

		/// <summary>
		/// Keeps the date keyboard navigation ended on (by default the selection end) in view.
		/// </summary>
		internal void SetFocusDate(DateTime? date)
		{
			DateTime d = date ?? GetSchedule().SelectionEnd;
			if (d > GetSchedule().CurrentDate)
				d -= GetSlotDuration();
			foreach (ViewGroup g in groups)
				if (g.Group.IsSelected && g is IScrollOffsetTarget)
					((IScrollOffsetTarget)g).EnsureVisible(d);
				else if (g.Group.IsSelected && !VisibleDays.Contains(d.Date))
				{
					g.ScrollToDate(d);
					if (!VisibleDays.Contains(d.Date))
						NavigateToDate(d.Date, false);
				}
		}
		#endregion

		#region ** groups and appointments
		/// <summary>
		/// Gets the appointments and occurrences shown by the view, of one group or (null) all.
		/// </summary>
		internal List<Appointment> GetAppointments(ScheduleGroupItem group)
		{
			List<Appointment> list = GetSchedule().DataStorage.GetAppointments(FirstDate, GetEndOfRange());
			if (group != null)
				list.RemoveAll(a => !group.Contains(a));
			return list;
		}

		/// <summary>
		/// Gets the start of the group's last appointment before the view and of its first one after it, within a year; false when there is neither.
		/// </summary>
		internal bool GetNearestAppointments(ScheduleGroupItem group, out DateTime previous, out DateTime next)
		{
			previous = next = DateTime.MinValue;
			DateTime end = GetEndOfRange();
			foreach (Appointment a in GetSchedule().DataStorage.GetAppointments(FirstDate.AddDays(-366), end.AddDays(366)))
				if (group == null || group.Contains(a))
				{
					if (a.End <= FirstDate)
						previous = a.Start;
					else if (a.Start >= end && next == DateTime.MinValue)
						next = a.Start;
				}
			return previous != DateTime.MinValue || next != DateTime.MinValue;
		}

		internal List<AppointmentElement> GetAppointmentElements(Appointment appointment)
		{
			List<AppointmentElement> list = new List<AppointmentElement>();
			foreach (ViewGroup g in groups)
				foreach (AppointmentElement e in g.m_AppointmentItems)
					if (e.Appointment == appointment)
						list.Add(e);
			return list;
		}

		/// <summary>
		/// Converts a host client point to view coordinates.
		/// </summary>
		internal Point ToViewPoint(Point client)
		{
			Point p = host.ClientToRoot(client);
			return new Point(p.X - Left, p.Y - Top);
		}

		internal ViewGroup GetGroupAt(Point pt)
		{
			foreach (ViewGroup g in groups)
				if (g.GetBounds(this).Contains(pt))
					return g;
			return null;
		}

		internal ViewCell GetCellAt(Point pt)
		{
			ViewGroup g = GetGroupAt(pt);
			return g == null ? null : g.HitTestElement(pt) as ViewCell;
		}

		/// <summary>
		/// Moves the dragged appointment from its group to the group of another owner.
		/// </summary>
		protected void MoveAppointmentToGroup(Appointment appointment, BaseObject owner)
		{
			foreach (ScheduleGroupItem item in GetSchedule().VisibleGroupItems)
				if (item.Owner == owner && owner != null)
				{
					foreach (ViewGroup g in groups)
						if (g.Group != item && g == dragOrigin)
							g.Group.RemoveFrom(appointment);
					item.AddTo(appointment);
				}
		}

		/// <summary>
		/// After the layout, places each group's appointment links.
		/// </summary>
		protected override void AlignChildren(Graphics g)
		{
			base.AlignChildren(g);
			foreach (ViewGroup gr in groups)
				gr.PositionNavigationButtons();
		}

		internal void OnGroupSelectionChanged()
		{
			foreach (ViewGroup g in groups)
				g.OnGroupSelectionChanged();
		}
		#endregion

		#region ** appointment editing
		protected virtual DateTime AdjustAppointmentStart(Appointment appointment, DateTime start)
		{
			return start < info.FirstDate ? info.FirstDate : start;
		}

		protected virtual DateTime ClampAppointmentEnd(Appointment appointment, DateTime start, DateTime end)
		{
			return end > info.LastTime ? info.LastTime : end;
		}

		protected virtual void MoveAppointmentBefore(Appointment appointment)
		{
		}

		protected virtual void MoveAppointmentAfter(Appointment appointment)
		{
		}

		protected virtual void MoveAppointmentToPrevious(Appointment appointment)
		{
		}

		protected virtual void MoveAppointmentToNext(Appointment appointment)
		{
		}

		/// <summary>
		/// Applies a drag to the time under the pointer; returns whether the appointment changed.
		/// </summary>
		protected virtual bool ApplyDragPosition(AppointmentElement element, Point location, DateTime time)
		{
			Appointment a = element.Appointment;
			if (a.DragStartValue == DateTime.MinValue)
				a.DragStartValue = time;
			return false;
		}

		/// <summary>
		/// Mouse input from the host: 0 down, 1 move with the left button, 2 up.
		/// </summary>
		internal void OnHostMouse(MouseEventArgs e, int kind)
		{
			Point pt = ToViewPoint(e.Location);
			if (kind == 0)
			{
				AppointmentElement ae = HitTestAppointment(pt);
				SelectElement(ae);
				if (ae != null)
				{
					if (e.Button == MouseButtons.Left)
					{
						dragElement = ae;
						dragOrigin = groups.Find(g => g.m_AppointmentItems.Contains(ae));
						dragPoint = e.Location;
						dragMoved = false;
					}
					return;
				}
				ViewCell cell = GetCellAt(pt);
				if (cell != null)
				{
					ViewGroup g = GetGroupAt(pt);
					g.Group.IsSelected = true;
					g.HandleCellMouseDown(cell, e.Button);
					// The host focused the pressed cell when it takes focus (time line slots); it keeps it.
					if (!g.ContainsFocus)
						g.Focus();
					selecting = e.Button == MouseButtons.Left;
				}
				return;
			}
			if (dragElement != null)
			{
				if (kind == 1)
					DragTo(e);
				else
					EndDrag();
				return;
			}
			if (selecting)
			{
				ViewGroup g = GetGroupAt(pt);
				ViewCell cell = GetCellAt(pt);
				if (cell != null && g.Group.IsSelected)
					g.HandleCellMouseUp(cell, MouseButtons.Left);
				selecting = kind == 1;
			}
		}

		AppointmentElement HitTestAppointment(Point pt)
		{
			for (Element el = HitTest(new Point(pt.X + Left, pt.Y + Top)); el != null; el = el.Parent)
				if (el is AppointmentElement)
					return (AppointmentElement)el;
			return null;
		}

		void SelectElement(AppointmentElement element)
		{
			if (selectedElement != null)
				selectedElement.Selected = false;
			selectedElement = element;
			if (element != null)
				element.Selected = true;
		}

		void DragTo(MouseEventArgs e)
		{
			if (!dragMoved && Math.Abs(e.X - dragPoint.X) < 4 && Math.Abs(e.Y - dragPoint.Y) < 4)
				return;
			Appointment a = dragElement.Appointment;
			if (!dragMoved)
			{
				dragMoved = true;
				a.BeginEdit();
				a.DragStartValue = DateTime.MinValue;
				DateTime t0 = GetDateAt(ToViewPoint(dragPoint));
				if (t0 != DateTime.MinValue)
					a.DragStartValue = t0;
			}
			if (!host.ClientRectangle.Contains(e.Location))
			{
				// Out of the client area the drag goes on as drag and drop (onto a linked calendar),
				// with the appointment as it was, in its open edit; the drop target ends the edit.
				a.CancelEdit();
				a.BeginEdit();
				dragMoved = false;
				EndDrag();
				if (host.DoDragDrop(a, DragDropEffects.Move) == DragDropEffects.None)
					a.CancelEdit();
				return;
			}
			// A drag that began in the fixed header (the all-day area) leaves the area under it still.
			if (host.ScrollableRectangle.Contains(dragPoint) && AutoScrollToMouse(e))
				host.RepeatAutoScroll(e);
			Point pt = ToViewPoint(e.Location);
			DateTime time = GetDateAt(pt);
			if (time == DateTime.MinValue)
				return;
			dragGroup = GetGroupAt(pt);
			dragElements = new List<AppointmentElement>(dragGroup.m_AppointmentItems);
			// Each step starts from the length the drag began with, so a clamp on the way isn't kept.
			TimeSpan length = a.Duration;
			a.Duration = a.LastAcceptedDuration;
			if (ApplyDragPosition(dragElement, pt, time) || a.Duration != length)
				ValidateAppointment(a);
		}

		internal DateTime GetDateAt(Point pt)
		{
			ViewCell cell = GetCellAt(pt);
			return cell == null ? DateTime.MinValue : cell.StartTime;
		}

		/// <summary>
		/// Keeps a moved appointment within the view's rules (its end at most the clamped end) and shows it at its new place.
		/// </summary>
		void ValidateAppointment(Appointment a)
		{
			a.Start = AdjustAppointmentStart(a, a.Start);
			DateTime end = ClampAppointmentEnd(a, a.Start, a.End);
			if (end < a.End)
				a.End = end;
			foreach (ViewGroup g in groups)
				foreach (AppointmentElement el in g.m_AppointmentItems.ToArray())
					if (el.Appointment == a)
						g.MoveAppointment(el);
		}

		void EndDrag()
		{
			Appointment a = dragElement.Appointment;
			// A drop on the cells of another group moves the appointment to that group's owner.
			BaseObject owner = dragGroup == null ? null : dragGroup.GetOwner();
			bool ownerChanged = dragMoved && owner != null && dragGroup != dragOrigin;
			if (ownerChanged)
				MoveAppointmentToGroup(a, owner);
			dragElement = null;
			dragGroup = null;
			if (dragMoved)
			{
				CancelAppointmentEventArgs ce = new CancelAppointmentEventArgs(a);
				GetSchedule().OnAppointmentMoving(this, ce, owner, a.Start != a.LastAcceptedStart || a.Duration != a.LastAcceptedDuration, ownerChanged);
				if (ce.Cancel)
				{
					a.CancelEdit();
					GetSchedule().OnAppointmentChangingCancel(this, new AppointmentEventArgs(a));
				}
				else
					a.EndEdit();
				a.DragStartValue = DateTime.MinValue;
			}
			GetSchedule().RefreshAppointments();
		}

		/// <summary>
		/// Keys no element handled go to the selected group.
		/// </summary>
		public override void OnKeyDown(KeyEventArgs e)
		{
			foreach (ViewGroup g in groups.ToArray())
				if (!e.Handled && g.Group.IsSelected)
					g.OnKeyDown(e);
		}

		/// <summary>
		/// Arrows move the selected appointment, Escape deselects it.
		/// </summary>
		internal void OnAppointmentKeyDown(KeyEventArgs e)
		{
			if (selectedElement == null)
				return;
			Appointment a = selectedElement.Appointment;
			DateTime start = a.Start;
			switch (e.KeyCode)
			{
				case Keys.Left: if (RightToLeft) MoveAppointmentAfter(a); else MoveAppointmentBefore(a); break;
				case Keys.Right: if (RightToLeft) MoveAppointmentBefore(a); else MoveAppointmentAfter(a); break;
				case Keys.Up: MoveAppointmentToPrevious(a); break;
				case Keys.Down: MoveAppointmentToNext(a); break;
				case Keys.Escape: SelectElement(null); e.Handled = true; return;
				default: return;
			}
			e.Handled = true;
			if (a.Start != start)
			{
				ValidateAppointment(a);
				GetSchedule().RefreshAppointments();
			}
		}
		#endregion
	}
}
