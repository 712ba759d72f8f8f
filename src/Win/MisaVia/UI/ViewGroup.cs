using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// One group (column or row for a <see cref="ScheduleGroupItem"/>) of a view.
	/// </summary>
	internal abstract class ViewGroup : GridPanel
	{
		internal ViewBase m_SchedulePanel;
		protected MisaVia ScheduleControl;
		protected Palette ScheduleStyles;
		protected ScheduleTheme DisplaySettings;
		protected CalendarInfo LocaleSettings;
		ScheduleGroupItem group;
		bool layoutPending;
		protected GroupTab _groupTab;

		/// <summary>
		/// The group's appointment elements and selected cells.
		/// </summary>
		internal List<AppointmentElement> m_AppointmentItems = new List<AppointmentElement>();
		protected List<ViewCell> m_SelectedCells = new List<ViewCell>();

		/// <summary>
		/// The panel holding the cells and the appointment elements, and the cells by start time.
		/// </summary>
		protected AppointmentPanel m_AppointmentsPanel;
		protected SortedList<DateTime, ViewCell> m_DaySlotsStorage = new SortedList<DateTime, ViewCell>();
		internal bool m_SelectionControlled = true;

		/// <summary>
		/// Links to the group's nearest earlier and later appointment, shown while none is in view.
		/// </summary>
		protected DateLinkPanel _previousLink, _nextLink;

		protected ViewGroup(ViewBase view, int rows, int cols, ScheduleGroupItem groupItem)
			: base(rows, cols)
		{
			m_SchedulePanel = view;
			ScheduleControl = view.GetSchedule();
			ScheduleStyles = view.GetHostControl().Palette;
			DisplaySettings = view.GetStyles();
			LocaleSettings = view.CalendarSettings;
			group = groupItem;
			Style = new Style();
			RightToLeft = view.RightToLeft;
			Focusable = true;
			ShowFocusRectangle = false;
			SetFlags(ElementFlags.SizeToContent, true);
		}

		internal ScheduleGroupItem Group
		{
			get { return group; }
		}

		/// <summary>
		/// Gets the object (contact, resource, category) the group shows.
		/// </summary>
		internal BaseObject GetOwner()
		{
			return group == null ? null : group.Owner;
		}

		/// <summary>
		/// Sets the group width and, when column is 0 or more, that column's width.
		/// </summary>
		internal void Resize(int width, int column, int columnWidth)
		{
			Width = width;
			if (column >= 0)
				Columns[column].Width = columnWidth;
			SetDirty(true);
		}

		/// <summary>
		/// Finishes a group added to its view: the group tab over the content column when grouped.
		/// </summary>
		internal void InitializeGroup()
		{
			if (!ScheduleControl.IsGrouped)
				return;
			BeforeGroupHeaderFormatEventArgs e = new BeforeGroupHeaderFormatEventArgs(group, ScheduleStyles.CalendarTitle.Clone(), DisplaySettings.GroupTabStyle);
			ScheduleControl.OnBeforeGroupHeaderFormat(e);
			this[0, Columns.Count - 2].Element = _groupTab = new GroupTab(e.Html, group, e.Style, ScheduleStyles.DayViewDayName, DisplaySettings.GroupTabStyle);
		}

		/// <summary>
		/// Fits the columns and rows to the size the view gave the group before it lays out.
		/// </summary>
		internal virtual void CheckRowsHeaderSize()
		{
		}

		/// <summary>
		/// Applies the view's scroll position to a group that scrolls its own content.
		/// </summary>
		internal virtual void RestorePosition()
		{
		}

		/// <summary>
		/// Gets the scroll offset of the row at or above an offset.
		/// </summary>
		internal virtual int GetTopForOffset(int offset)
		{
			return offset;
		}

		#region ** selection
		void DeselectCells()
		{
			foreach (ViewCell c in m_SelectedCells)
				c.Selected = false;
			m_SelectedCells.Clear();
		}

		internal virtual void ResetSelection()
		{
			DeselectCells();
		}

		internal virtual void ClearSelection()
		{
			DeselectCells();
		}

		internal virtual void HandleCellMouseDown(ViewCell cell, MouseButtons button)
		{
		}

		internal virtual void HandleCellMouseUp(ViewCell cell, MouseButtons button)
		{
		}

		internal virtual void NavigateToDate(DateTime date, bool forward)
		{
		}

		internal virtual DateTime? GetLastSelectedDate()
		{
			return null;
		}

		internal virtual void OnLayoutChanged(bool refreshStyle)
		{
			SetDirty(true);
		}

		/// <summary>
		/// Another group got selected: drops this group's selection and updates the tabs.
		/// </summary>
		internal void OnGroupSelectionChanged()
		{
			if (group != null && !group.IsSelected)
				ClearSelection();
			if (_groupTab != null)
				_groupTab.UpdateSelection();
			SetDirty(true);
		}
		#endregion

		#region ** appointments
		/// <summary>
		/// Recreates the group's appointment elements from the view's appointments.
		/// </summary>
		internal void OnListChanged()
		{
			foreach (AppointmentElement e in m_AppointmentItems.ToArray())
				DeleteAppointmentItem(e);
			List<Appointment> list = m_SchedulePanel.GetAppointments(group);
			SetLayoutPending(true);
			m_SchedulePanel.BeginUpdate();
			try
			{
				foreach (Appointment a in list)
					AddPieces(a, null);
			}
			finally
			{
				m_SchedulePanel.EndUpdate();
			}
			if (layoutPending)
				LayoutAppointments();
			UpdateLinks();
		}

		/// <summary>
		/// Adds the appointment's elements, one for each piece that GetPieceEnd cuts; a given element takes the first piece.
		/// </summary>
		protected void AddPieces(Appointment a, AppointmentElement element)
		{
			DateTime end = m_SchedulePanel.FirstDate;
			for (DateTime start = a.Start < end ? end : a.Start; ; start = end)
			{
				end = GetPieceEnd(start, a.End);
				if (element == null)
					element = CreateAppointmentItem(a, start, end);
				else
					element.SetTimes(start, end);
				if (element != null)
					AddAppointmentElement(element);
				element = null;
				if (end >= a.End)
					return;
			}
		}

		/// <summary>
		/// Gets the end of the piece of an appointment that begins at start; here one piece holds it all.
		/// </summary>
		internal virtual DateTime GetPieceEnd(DateTime start, DateTime end)
		{
			return end;
		}

		/// <summary>
		/// Recreates the appointment links; they exist while the group shows no appointment and has one within a year.
		/// </summary>
		void UpdateLinks()
		{
			foreach (DateLinkPanel p in new DateLinkPanel[] { _previousLink, _nextLink })
				if (p != null && p.Parent != null)
					p.Parent.Children.Remove(p);
			_previousLink = _nextLink = null;
			DateTime previous, next;
			if (m_AppointmentItems.Count > 0 || !m_SchedulePanel.GetNearestAppointments(group, out previous, out next))
				return;
			var strings = Localization.Strings.MisaVia.MiscStrings;
			System.Globalization.CultureInfo ci = LocaleSettings.CultureInfo;
			_previousLink = new PreviousLinkPanel(ScheduleStyles.NavigationPane, strings["PreviousAppointment", ci], TextDirection.Normal, DateTime.MinValue);
			_nextLink = new NextLinkPanel(ScheduleStyles.NavigationPane, strings["NextAppointment", ci], TextDirection.UpsideDown, DateTime.MinValue);
			_previousLink.SetDate(previous);
			_nextLink.SetDate(next);
			_previousLink.Visible = _nextLink.Visible = false;
		}

		/// <summary>
		/// Places the appointment links at the edges of the group's area, in its parent's coordinates; returns whether they show.
		/// </summary>
		internal virtual bool PositionNavigationButtons()
		{
			return PlaceLinks(Bounds);
		}

		protected bool PlaceLinks(Rectangle area)
		{
			if (_previousLink == null || Parent == null)
				return false;
			if (Parent == m_SchedulePanel)
			{
				// Only the part the host shows: views that scroll the host have tall groups.
				ScheduleEngine host = m_SchedulePanel.GetHostControl();
				Rectangle v = host.ScrollableRectangle;
				v.Offset(-host.ScrollPosition.X - Parent.Left, -host.ScrollPosition.Y - Parent.Top);
				area.Intersect(v);
			}
			bool show = area.Height >= 80 && area.Width >= 60;
			int h = Math.Min(area.Height - 20, 200), top = area.Top + (area.Height - h) / 2;
			DateLinkPanel left = RightToLeft ? _nextLink : _previousLink, right = RightToLeft ? _previousLink : _nextLink;
			left.Location = area.Location;
			right.Location = new Point(area.Right - 22, top);
			foreach (DateLinkPanel p in new DateLinkPanel[] { left, right })
			{
				if (p.Parent != Parent)
					Parent.Children.Add(p);
				p.Top = top;
				p.Width = 22;
				p.Height = h;
				p.Visible = show;
				p.SetDirty();
			}
			return show;
		}

		/// <summary>
		/// Marks whether the elements still wait for a layout.
		/// </summary>
		protected void SetLayoutPending(bool value)
		{
			layoutPending = value;
		}

		internal virtual AppointmentElement CreateAppointmentItem(Appointment appointment, DateTime start, DateTime end)
		{
			return null;
		}

		protected virtual bool CanShowAppointment(Appointment appointment, DateTime date)
		{
			return appointment.End > LocaleSettings.FirstDate && appointment.Start < LocaleSettings.LastTime;
		}

		protected bool ContainsAppointment(Appointment appointment)
		{
			foreach (AppointmentElement e in m_AppointmentItems)
				if (e.Appointment == appointment)
					return true;
			return false;
		}

		protected void DeleteAppointmentItem(AppointmentElement element)
		{
			m_AppointmentItems.Remove(element);
			if (element.Parent != null)
				element.Parent.Children.Remove(element);
		}

		/// <summary>
		/// Places the appointment elements over the cells.
		/// </summary>
		internal virtual void LayoutAppointments()
		{
		}

		/// <summary>
		/// Hides the elements that don't fit their day cells and shows those cells' more-appointments button.
		/// </summary>
		protected void UpdateSlots()
		{
			int h = m_SchedulePanel.AppointmentHeight;
			foreach (ViewCell c in m_DaySlotsStorage.Values)
			{
				DayCell d = c as DayCell;
				if (d == null)
					continue;
				bool more = d.Items.Exists(e => (e.Level + 1) * h > d.Height);
				foreach (AppointmentElement e in d.Items)
					if (more && (e.Level + 1) * h > d.Height - 14)
						e.Visible = false;
				d.ShowMoreButton(more);
			}
		}

		/// <summary>
		/// Follows a changed appointment: the element takes its new times (those of the first piece) and the group re-lays out.
		/// </summary>
		internal virtual void MoveAppointment(AppointmentElement element)
		{
			AddPieces(element.Appointment, element);
			LayoutAppointments();
		}

		protected virtual void AddAppointmentElement(AppointmentElement element)
		{
			m_AppointmentsPanel.AddElement(element);
		}

		internal virtual void ScrollToDate(DateTime date)
		{
		}
		#endregion

		/// <summary>
		/// Finds the element under a point in view coordinates.
		/// </summary>
		internal virtual Element HitTestElement(Point pt)
		{
			return HitTest(pt);
		}

		/// <summary>
		/// The first cell or day label up from the element area hits at pt (area's coordinates), or null.
		/// </summary>
		protected static Element HitTestCell(Element area, Point pt)
		{
			for (Element el = area.HitTest(pt); el != null; el = el.Parent)
				if (el is ViewCell || el is DateLabel)
					return el;
			return null;
		}
	}
}
