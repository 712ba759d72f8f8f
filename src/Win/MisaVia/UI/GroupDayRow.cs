#region Usings

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;
using C1.MisaVia;

#endregion

namespace C1.Win.MisaVia.UI
{
	#region AppointmentGroupDayTitle

	/// <summary>
	/// Represents a <see cref="GridPanel"/> that contains title of All Range group.
	/// </summary>
	internal class GroupDayRow : IScrollOffsetTarget
	{
		#region ** fields
		
		private int _count;
		private Style _workSlot;
		private Style _freeSlot;
		private Style _workHour;
		private Style _freeHour;
		private Style _selectedWorkSlot;
		private Style _selectedFreeSlot;
		private Style _selectedWorkHour;
		private Style _selectedFreeHour;
		#endregion

		/// <summary>
		/// Builds the eight slot styles from the shared draw styles. Hour styles are cloned after
		/// the slot border is set but before the light border is applied to slots, so hour cells
		/// keep the strong left edge while plain slots get the light one.
		/// </summary>
		private void Initialize()
		{
			SetWorkSlotStyle(ScheduleStyles.WorkSlot.Clone());
			SetFreeSlotStyle(ScheduleStyles.FreeSlot.Clone());

			// Bottom edges are made transparent so stacked rows do not draw a double line between
			// groups.
			GetWorkSlotStyle().BorderEdges.Bottom = GetFreeSlotStyle().BorderEdges.Bottom = Color.Transparent;

			// Left, top and bottom are 1 and right is 0, so neighbouring slots share a single
			// vertical line instead of drawing two.
			Thickness border = new Thickness(1, 1, 0, 1);
			GetFreeSlotStyle().Border = border;
			GetWorkSlotStyle().Border = border;

			SetWorkHourStyle(GetWorkSlotStyle().Clone());

			if (ScheduleStyles.WorkHourBorder != Color.Empty)
			{
				GetWorkHourStyle().BorderEdges.Left = ScheduleStyles.WorkHourBorder;
			}
			
			if (ScheduleStyles.WorkHourLightBorder != Color.Empty)
			{
				GetWorkSlotStyle().BorderEdges.Left = ScheduleStyles.WorkHourLightBorder;
			}

			SetFreeHourStyle(GetFreeSlotStyle().Clone());

			if (ScheduleStyles.FreeHourBorder != Color.Empty)
			{
				GetFreeHourStyle().BorderEdges.Left = ScheduleStyles.FreeHourBorder;
			}

			if (ScheduleStyles.FreeHourLightBorder != Color.Empty)
			{
				GetFreeSlotStyle().BorderEdges.Left = ScheduleStyles.FreeHourLightBorder;
			}
			
			// The selected variants are cloned last so they inherit every border chosen above and
			// differ only in back color.
			SetSelectedWorkSlotStyle(GetWorkSlotStyle().Clone());
			SetSelectedFreeSlotStyle(GetFreeSlotStyle().Clone());
			SetSelectedFreeHourStyle(GetFreeHourStyle().Clone());
			SetSelectedWorkHourStyle(GetWorkHourStyle().Clone());

			// Falls back to the month header's selected color when no slot selection color is
			// defined.
			Color color = ScheduleStyles.SelectedSlot == Color.Empty ? ScheduleStyles.MonthDayHeaderSelected.BackColor : ScheduleStyles.SelectedSlot;
			GetSelectedFreeSlotStyle().BackColor = GetSelectedFreeHourStyle().BackColor = color;
			GetSelectedWorkSlotStyle().BackColor = GetSelectedWorkHourStyle().BackColor = color;
		}

		#region object Model

		/// <summary>
		/// Workday slot style.
		/// </summary>
		internal Style GetWorkSlotStyle()
		{
			return _workSlot;
		}

		internal void SetWorkSlotStyle(Style value)
		{
			_workSlot = value;
		}

		/// <summary>
		/// Nonworkday slot style.
		/// </summary>
		internal Style GetFreeSlotStyle()
		{
			return _freeSlot;
		}

		internal void SetFreeSlotStyle(Style value)
		{
			_freeSlot = value;
		}

		/// <summary>
		/// Workday Hour style.
		/// </summary>
		internal Style GetWorkHourStyle()
		{
			return _workHour;
		}

		internal void SetWorkHourStyle(Style value)
		{
			_workHour = value;
		}

		/// <summary>
		/// Nonworkday Hour style.
		/// </summary>
		internal Style GetFreeHourStyle()
		{
			return _freeHour;
		}

		internal void SetFreeHourStyle(Style value)
		{
			_freeHour = value;
		}

		/// <summary>
		/// Selected workday slot style.
		/// </summary>
		internal Style GetSelectedWorkSlotStyle()
		{
			return _selectedWorkSlot;
		}

		internal void SetSelectedWorkSlotStyle(Style value)
		{
			_selectedWorkSlot = value;
		}

		/// <summary>
		/// Selected nonworkday slot style.
		/// </summary>
		internal Style GetSelectedFreeSlotStyle()
		{
			return _selectedFreeSlot;
		}

		internal void SetSelectedFreeSlotStyle(Style value)
		{
			_selectedFreeSlot = value;
		}

		/// <summary>
		/// Selected workday Hour style.
		/// </summary>
		internal Style GetSelectedWorkHourStyle()
		{
			return _selectedWorkHour;
		}

		internal void SetSelectedWorkHourStyle(Style value)
		{
			_selectedWorkHour = value;
		}

		/// <summary>
		/// Selected nonworkday Hour style.
		/// </summary>
		internal Style GetSelectedFreeHourStyle()
		{
			return _selectedFreeHour;
		}

		internal void SetSelectedFreeHourStyle(Style value)
		{
			_selectedFreeHour = value;
		}
		#endregion

		#region .ctor

		/// <summary>
		/// Constructs new instance of <see cref="GroupDayRow"/>.
		/// </summary>
		/// <param name="view">Owning view.</param>
		/// <param name="times">The collection of date/times, that must be visible.</param>
		/// <param name="ruler">Ruler giving the time slots.</param>
		/// <param name="group">Group item that will be owner of whis header.</param>
		internal GroupDayRow(TimeLineView2 view, IList<DateTime> times, ScheduleViewBase ruler, ScheduleGroupItem group) : base(view, times, ruler, group, 1, 4)
		{
			Style.BackColor = Color.Transparent;

			// Column 0 is a fixed spacer, column 1 auto-sizes to the group title, column 2 holds
			// the 2-pixel right border and column 3 holds the scroller, whose width
			// UpdateColumnWidths sets.
			Columns[0].Width = 10;
			Columns[1].Width = -1;
			Columns[2].Width = 2;

			Style style = new Style();
			style.Padding = new Thickness(0);
			style.Border = new Thickness(0, 0, 2, 0);
			style.BorderColor = DisplaySettings.TimeLine.BorderColor;
			this[0, 2].Element = new Element(style);
			// The group's own color wins, but only if it is neither empty nor transparent;
			// otherwise the tab style decides the title colors.
			if (base.Group != null && !Utils.IsEmptyColor(base.Group.Color) && base.Group.Color != Color.Transparent)
			{
				_title = Palette.ApplyStyleColors(ScheduleStyles.CalendarTitle, base.Group.Color, Color.Empty, ScheduleStyles.GetTitleBorder());
			}
			else if (DisplaySettings.GroupTabStyle == GroupTabStyle.Office2016)
			{
				_title = Palette.ApplyStyleColors(ScheduleStyles.CalendarTitle, ScheduleStyles.GetTitleBackground(), Color.Empty, ScheduleStyles.GetTitleBackground());
			}
			else
			{
				_title = Palette.ApplyStyleColors(ScheduleStyles.CalendarTitle, ScheduleStyles.GetTitleBackground(), Color.Empty, ScheduleStyles.GetTitleBorder());
			}

			if (DisplaySettings.GroupTabStyle == GroupTabStyle.Edge)
			{
				if (_title.BorderColor == _title.BackColor)
				{
					_title.BorderColor = ScheduleStyles.Border;
				}
			}
			else if (DisplaySettings.GroupTabStyle == GroupTabStyle.Office2016)
			{
				_title.Font = DisplaySettings.NavigationPane.Font;
			}
			_title.Border = new Thickness(1);
			_title.GradientMode = GradientMode.None;
			_title.Padding = new Thickness(1, 2);
			_title.WordWrap = true;
			_title.HorizontalAlignment = _title.VerticalAlignment = Alignment.Fill;
			Palette.EnsureReadableForeColor(_title);
			_title.RightToLeft = ScheduleControl.RightToLeft == System.Windows.Forms.RightToLeft.Yes;
			// The hot state is a copy taken before the format event, so handler changes to the
			// title do not reach it; only its font is set to bold.
			_title.Hot = _title.Clone();
			if (_title.Font != null)
			{
				_title.Hot.Font = new Font(_title.Font, FontStyle.Bold);
			}
			// Handlers may replace both the style and the HTML, so the title element is built from
			// the event's results, not from _title as prepared above.
			BeforeGroupHeaderFormatEventArgs e = new BeforeGroupHeaderFormatEventArgs(Group, _title, GroupTabStyle.FullWidth);
			ScheduleControl.OnBeforeGroupHeaderFormat(e);
			_title = e.Style;
			_groupTab = new GroupTab(e.Html, Group, _title, DisplaySettings.TimeLine);
			this[0, 1].Element = _groupTab;

			Initialize();
			
			// The last entry of GetDates is the end boundary that Create appends, so N boundaries
			// give N - 1 slot cells.
			_count = ruler.GetDates().Count - 1;
			m_TimeContext.ScrollPositionChanged += new EventHandler(Scroller_ScrollPositionChanged);
			this[0, 3].Element = m_TimeContext;
			m_TimeSlotsPanel = new GridTable(1, _count);
			m_AppointmentsPanel = new AppointmentPanel(m_DaySlotsStorage, m_AppointmentItems);
			m_AppointmentsPanel.Children.Add(m_TimeSlotsPanel);
			m_TimeContext.ContentElement = m_AppointmentsPanel;

			for (int i = 0; i < _count; i++)
			{
				DateTime dt = m_SlotContext.GetDates()[i];

				TimeSpan time = dt.TimeOfDay;
				// Minutes is in the range 0 to 59, so this is true only for slots that start on a
				// whole hour, which get the hour style.
				bool hourMark = time.Minutes % 60 == 0;				
				DateTime next = dt.Add(SlotDuration);
				// The handler receives the computed working-time flag and may change it; the style
				// choice below uses the flag as returned.
				BeforeTimeFormatEventArgs evt = new BeforeTimeFormatEventArgs(Group, dt, SlotDuration, LocaleSettings.IsWorkingDay(dt) && LocaleSettings.IsWorkingInterval(dt, next));
				ScheduleControl.OnBeforeTimeFormat(evt);
				Style slotStyle, selectedStyle;
				if (evt.WorkTime)
				{
					slotStyle = hourMark ? GetWorkHourStyle() : GetWorkSlotStyle();
					selectedStyle = hourMark ? GetSelectedWorkHourStyle() : GetSelectedWorkSlotStyle();
				}
				else
				{
					slotStyle = hourMark ? GetFreeHourStyle() : GetFreeSlotStyle();
					selectedStyle = hourMark ? GetSelectedFreeHourStyle() : GetSelectedFreeSlotStyle();
				}

				// The first slot that starts a new calendar day gets a 2-pixel left border in the
				// ruler color. The styles are cloned first so the shared styles are not changed.
				if (i > 0)
				{
					if (dt.Date != m_SlotContext.GetDates()[i - 1].Date)
					{
						slotStyle = slotStyle.Clone();
						selectedStyle = selectedStyle.Clone();
						slotStyle.Border = new Thickness(2, slotStyle.Border.Top, slotStyle.Border.Right, slotStyle.Border.Bottom);
						selectedStyle.Border = new Thickness(2, selectedStyle.Border.Top, selectedStyle.Border.Right, selectedStyle.Border.Bottom);
						slotStyle.BorderEdges.Left = selectedStyle.BorderEdges.Left = DisplaySettings.TimeLineRuler.BorderColor;
					}
				}
				TimeCell slot = TimeCell.Create(evt.Background, slotStyle, selectedStyle, dt, SlotDuration);
				m_TimeSlotsPanel[0, i].Element = slot;
				m_DaySlotsStorage.Add(dt, slot);
			}

			DateTime selectionStart = ScheduleControl.CurrentDate;
			DateTime selectionEnd = ScheduleControl.SelectionEnd;
			// A selection of a day or more is collapsed to one scale step from the first visible
			// time, or to the whole current day when slots are a day or longer.
			if ((selectionEnd - selectionStart).TotalDays >= 1)
			{
				if (SlotDuration.TotalDays < 1)
				{
					selectionStart = ScheduleControl.CurrentDate + (ScheduleControl.Settings.FirstVisibleTime.Ticks > 0 ? ScheduleControl.Settings.FirstVisibleTime : LocaleSettings.StartDayTime);
					selectionEnd = selectionStart + LocaleSettings.TimeScale;
				}
				else
				{
					selectionStart = ScheduleControl.CurrentDate.Date;
					selectionEnd = selectionStart.AddDays(1);
				}
			}
			// When the selected date lies outside the visible range, the same weekday offset is
			// kept within the week of the first visible date. If that date is still not visible,
			// the first visible date is used.
			if (selectionStart.Date < m_DayDates[0] || selectionStart.Date > m_DayDates[m_DayDates.Count - 1])
			{
				TimeSpan span = selectionStart - m_SchedulePanel.CalendarSettings.GetWeekStartDate(selectionStart);
				int diff = (int)span.TotalDays;
				DateTime start = m_SchedulePanel.CalendarSettings.GetWeekStartDate(m_DayDates[0]);
				DateTime next = start.AddDays(diff);
				if (next < m_DayDates[0] || next > m_DayDates[m_DayDates.Count - 1])
				{
					next = m_DayDates[0];
				}
				selectionStart = next.Add(selectionStart.TimeOfDay);
				span = selectionEnd.TimeOfDay;
				// An end at midnight means the end of the day, so the selection ends at the start
				// of the next day instead of at its start.
				selectionEnd = span.Ticks == 0 ? next.AddDays(1) : next.Add(selectionEnd.TimeOfDay);
			}
			ScheduleControl.SetSelectionInterval(selectionStart, selectionEnd);

			if (ScheduleControl.SelectedGroupItem == null)
			{
				Group.IsSelected = true;
			}

			if (Group.IsSelected)
			{
				MarkSelectedCells();
			}
		}

		#endregion

		#region	internal methods

		/// <summary>
		/// Walks the selected interval in SlotDuration steps and highlights each cell found. A step that
		/// is not exactly on a slot start is skipped, and so is an index equal to _count, which is
		/// the trailing end boundary.
		/// </summary>
		internal void MarkSelectedCells()
		{
			DateTime start = ScheduleControl.SelectedInterval.Start;
			DateTime end = ScheduleControl.SelectedInterval.End;
			for (DateTime current = start; current < end; current = current.Add(SlotDuration) )
			{
				if (m_DayDates.IndexOf(current.Date) >= 0)
				{
					int index = m_SlotContext.GetDates().IndexOf(current);
					if (index >= 0 && index < _count)
					{
						TimeCell slot = (TimeCell)m_TimeSlotsPanel[0, index].Element;
						if (slot != null)
						{
							slot.Selected = true;
							m_SelectedCells.Add(slot);
						}
					}
				}
			}
		}
		internal override void ResetSelection()
		{
			ClearSelection();
		}

		/// <summary>
		/// Gets the width of the first column of the slots table.
		/// </summary>
		internal int GetFirstColumnWidth()
		{
			return m_TimeSlotsPanel.Columns[0].Width;
		}

		/// <summary>
		/// Gets the last represented date/time.
		/// </summary>
		internal DateTime GetLastDate()
		{
			return m_SlotContext.GetDates()[m_SlotContext.GetDates().Count - 1];
		}

		/// <summary>
		/// Sets the height of this row, its parent and the appointment panel.
		/// </summary>
		/// <param name="height">New height.</param>
		internal void SetRowHeight(int height)
		{
			m_AppointmentsPanel.Height = Parent.Height = Height = height;
		}

		/// <summary>
		/// Updates the width of the slots column.
		/// </summary>
		/// <param name="width">Width of the content.</param>
		internal void UpdateColumnWidths(int width)
		{
			// The space left after the three fixed columns becomes the visible width. The content
			// is never narrower than that, so a short timeline still fills the row.
			int available = Parent.Width - Columns[0].Width - Columns[1].Width - Columns[2].Width;
			Columns[3].Width = available;
			m_AppointmentsPanel.Width = m_TimeSlotsPanel.Width = Math.Max(width, available);
		}

		/// <summary>
		/// Restores the scroll position from the owning view.
		/// </summary>
		internal void ResetScroll()
		{
			m_TimeContext.ScrollPosition = new Point(m_SchedulePanel.GetMainScrollOffset(), 0);
		}

		#endregion

		#region object overrides

		/// <summary>
		/// A date inside the visible range but on a hidden day snaps to the next visible date
		/// (forward) or the previous one, keeping its time of day. A date outside the range moves
		/// the whole view by one page of m_DayDates.Count days.
		/// </summary>
		internal override void NavigateToDate(DateTime dt, bool forward)
		{
			DateTime start = dt.Date;
			int typeOfDay = 0; // 0 - visible; -1 - before; 1 - after
			if (start < m_DayDates[0])
			{
				typeOfDay = -1;
			}
			else if (start > m_DayDates[m_DayDates.Count - 1])
			{
				typeOfDay = 1;
			}
			else
			{
				if (!m_DayDates.Contains(start))
				{
					if (forward)
					{
						for (int i = 0; i < m_DayDates.Count; i++)
						{
							if (start < m_DayDates[i])
							{
								dt = m_DayDates[i].Add(dt.TimeOfDay);
								break;
							}
						}
					}
					else
					{
						for (int i = m_DayDates.Count - 1; i >=0; i--)
						{
							if (start > m_DayDates[i])
							{
								dt = m_DayDates[i].Add(dt.TimeOfDay);
								break;
							}
						}
					}
				}
				ScheduleControl.SetSelectionInterval(dt, dt.Add(SlotDuration));
				this.ResetSelection();
				MarkSelectedCells();
				return;
			}
			ScheduleControl.SetSelectionInterval(dt, dt.Add(SlotDuration));
			// typeOfDay of -1 or 1 shifts the view by exactly the number of visible dates. For
			// example, 7 visible dates starting on the 1st move the view to start on the 8th going
			// forward.
			m_SchedulePanel.NavigateToDate(m_DayDates[0].AddDays(typeOfDay * m_DayDates.Count), false);
		}

		/// <summary>
		/// Must update space of current layout.
		/// </summary>
		internal override void LayoutAppointments()
		{
			if (m_SchedulePanel.Disposing || 
                m_SchedulePanel.IsDisposed)
			{
				return;
			}

            // Element offsets are reset before measuring and set again by
            // ApplyChildrenBounds, which removes those that no longer fit.
            SetLayoutPending(false);
            foreach (AppointmentElement child in m_AppointmentItems)
            {
                m_AppointmentsPanel.ResetOffset(child);
            }
            Dictionary<Appointment, CellGroup> appointmentContainers = new Dictionary<Appointment, CellGroup>();
            CellGroup.Fill(this, CellKind.ByStart, ref m_DaySlotsStorage, ref appointmentContainers);
            ApplyChildrenBounds(appointmentContainers);
            SetDirty(true);
        }


		/// <summary>
		/// Creates new child for group, when appointment on nonvisible group item.
		/// </summary>
		/// <param name="ap">Appointment for child.</param>
		/// <param name="start">Appointment start time.</param>
		/// <param name="end">Appointment end time.</param>
		/// <returns>Child object.</returns>
		internal override AppointmentElement CreateAppointmentItem(Appointment ap, DateTime start, DateTime end)
		{
			if (ContainsAppointment(ap))
			{
				return null;
			}
			if (!CanShowAppointment(ap, start.Date))
			{
				return null;
			}
			AppointmentElement result = new AppointmentElement(m_SchedulePanel, ap, true, false, false, start, end);
			m_AppointmentItems.Add(result);
			LayoutAppointments();
			return result;
		}

		/// <summary>
		/// Set the bounds of children method.
		/// </summary>
		/// <param name="containers">Measured results (<see cref="CellGroup"/>).</param>
		private void ApplyChildrenBounds(Dictionary<Appointment, CellGroup> containers)
		{
			// Before the first layout the height is 0, so positions would be meaningless and
			// nothing is placed.
			if (base.Bounds.Height == 0)
			{
				return;
			}
			// The height of the first slot, minus 10 pixels, is the height of a single-cell
			// appointment.
			int defaultHeight = 0;
			foreach (ViewCell slot in m_DaySlotsStorage.Values)
			{
				if (defaultHeight == 0)
				{
					defaultHeight = slot.Height;
				}
			}
			defaultHeight -= 10;
			double slotMinutes = SlotDuration.TotalMinutes;
			bool rtl = this.RightToLeft;
			for (int i = 0; i < m_AppointmentItems.Count; i++)
			{
				AppointmentElement child = m_AppointmentItems[i];
				Appointment appointment = child.Appointment;
				if (!containers.ContainsKey(appointment))
				{
					DeleteAppointmentItem(child);
					continue;
				}
				ViewCell begin = null, end = null;
				CellGroup cells = containers[appointment];
				// Begin and end cover the first contiguous run of cells holding the appointment; a
				// later run after a gap is ignored.
				foreach (ViewCell slot in cells)
				{
					if (slot.ContainsItem(child))
					{
						begin = begin == null ? slot : begin;
						end = slot;
					}
					else
					{
						if (begin != null)
						{
							break;
						}
					}
				}
				if (begin == null)
				{
					DeleteAppointmentItem(child);
					continue;
				}
				// In right-to-left layout time runs leftwards, so begin and end are swapped and
				// the left edge is set from how far the appointment ends before the later cell
				// ends.
				if (rtl)
				{
					ViewCell swap = begin;
					begin = end;
					end = swap;
					int left = begin.Left;
					int right = end.Left + end.Width;
					if (child.EndTime < begin.EndTime)
					{
						double endMinutes = begin.EndTime.TimeOfDay.TotalMinutes;
						if (endMinutes == 0)
						{
							// A cell ending at midnight has a time of day of 0, so 1440 minutes is
							// used instead. For example, a 60-minute cell ending at midnight and
							// an appointment ending at 23:30 give left += width * 30 / 60.
							endMinutes = 1440;
						}
						left += (int)(begin.Width * (endMinutes - child.EndTime.TimeOfDay.TotalMinutes) / slotMinutes);
					}
					int visibleEdge = 0;
					// The left edge of the visible window in content coordinates. An appointment
					// that starts before it is clipped so its text stays visible; the 3 pixels
					// tuck the edge just out of view.
					visibleEdge = m_TimeContext.ContentElement.Bounds.Width - m_TimeContext.ContentBounds.Width + m_TimeContext.ScrollPosition.X - 3;
					if (left < visibleEdge)
					{
						left = Math.Min(right, visibleEdge);
					}
					child.Left = left;
					if (appointment.Start <= end.StartTime)
					{
						child.Width = right - child.Left;
					}
					else
					{
						child.Width = right - child.Left - (int)(end.Width * (appointment.Start.TimeOfDay.TotalMinutes - end.StartTime.TimeOfDay.TotalMinutes) / slotMinutes);
					}
				}
				else
				{
					int left = begin.Left;
					int right = end.Left + end.Width;
					if (appointment.Start > begin.StartTime)
					{
						// This places the start within the first cell in proportion to time. For
						// example, a 30-minute cell 40 pixels wide and a start 15 minutes in give
						// left += 20.
						left += (int)(begin.Width * (appointment.Start.TimeOfDay.TotalMinutes - begin.StartTime.TimeOfDay.TotalMinutes) / slotMinutes);
					}
					int visibleEdge = -1 * m_TimeContext.ScrollPosition.X - 3;

					if (left < visibleEdge)
					{
						left = Math.Min(right, visibleEdge);
					}
					child.Left = left;
					if (child.EndTime >= end.EndTime)
					{
						child.Width = right - child.Left;
					}
					else
					{
						child.Width = end.Left - child.Left + (int)(end.Width * (child.EndTime.TimeOfDay.TotalMinutes - end.StartTime.TimeOfDay.TotalMinutes) / slotMinutes);
					}
				}
				// Very short appointments are widened to the minimum, then moved left so they do
				// not run past the panel's right edge.
				if (child.Width < ((TimeLineView2)m_SchedulePanel).GetMinAppointmentWidth())
				{
					child.Width = ((TimeLineView2)m_SchedulePanel).GetMinAppointmentWidth();
					if (child.Left + child.Width > m_AppointmentsPanel.Bounds.Width)
					{
						child.Left = m_AppointmentsPanel.Bounds.Width - child.Width;
					}
				}
				// Appointments spanning several cells, all-day or multi-day appointments use the
				// control's slot height; others use the shorter default height.
				int height = cells.LevelCount > 1 || appointment.IsAllDayOrMultiDay ? m_SchedulePanel.AppointmentHeight : defaultHeight;
				child.Top = height * child.Level;
				child.Height = height;
				child.SetDirty(true);
				// The row grows to fit the stacked lanes plus a 10-pixel margin. It never shrinks
				// here.
				int rowHeight = cells.LevelCount * height + 10;
				if (rowHeight > Height)
				{
					SetRowHeight(rowHeight);
				}
			}
		}
		#region lowlevel controller routine

		/// <summary>
		/// Performs selection of one <see cref="ViewCell" />, or,
		/// in case of clicking with right button and if
		/// slot is not the member of current selection - adding that slot to selection.
		/// </summary>
		/// <param name="slot"><see cref="ViewCell"/> to select or where to start multiple selection.</param>
		/// <param name="button">Mouse button kind.</param>
		internal override void HandleCellMouseDown(ViewCell slot, MouseButtons button)
		{
			if (slot == null)
			{
				return;
			}
			DateTime time = slot.StartTime;
			// Read before ResetSelection clears it, so a Shift-click can extend only an existing
			// selection.
			bool alreadySelected = m_SelectedCells.Count > 0;
			ResetSelection();
			// The operator is a non-short-circuit &, but both sides are plain bool values, so it
			// works as a logical AND. Shift extends the selection from CurrentDate: forward to the
			// end of the slot, or backward to its start.
			if (Control.ModifierKeys == Keys.Shift & alreadySelected)
			{
				if (time >= ScheduleControl.CurrentDate)
				{
					ScheduleControl.SelectionEnd = slot.EndTime;
				}
				else
				{
					ScheduleControl.SelectionEnd = time;
				}
			}
			else if (button == MouseButtons.Left || (button == MouseButtons.Right && !ScheduleControl.SelectedInterval.Contains(time)))
			{
				ScheduleControl.SetSelectionInterval(time, slot.EndTime);
			}
			MarkSelectedCells();

		}

		/// <summary>
		/// Extends time range of selection.
		/// </summary>
		/// <param name="slot">Slot to extend to.</param>
		/// <param name="button">Mouse button (<see cref="MouseButtons"/>) that is pressed.</param>
		internal override void HandleCellMouseUp(ViewCell slot, MouseButtons button)
		{
			if (slot == null)
			{
				return;
			}
			DateTime time = slot.StartTime;
			ResetSelection();
			if (time >= ScheduleControl.CurrentDate)
			{
				ScheduleControl.SelectionEnd = slot.EndTime;
			}
			else
			{
				ScheduleControl.SelectionEnd = time;
			}
			MarkSelectedCells();
		}

		#endregion
		public override void OnKeyDown(KeyEventArgs e)
		{
			TimeCell slot = m_SchedulePanel.GetHostControl().FocusedElement as TimeCell;
			if (slot == null)
			{
				return;
			}
			DateTime dt = slot.StartTime;
			int pos = -1;
			bool forward = true;
			DateTime current = ScheduleControl.CurrentDate;
			switch (e.KeyCode)
			{
				case Keys.Left:
					// The direction is reversed in right-to-left layout, so the arrow keys follow
					// what is on screen.
					dt = ((TimelineHeader)m_SlotContext).GetAdjacentDate(slot.StartTime, RightToLeft);
					forward = false;
					break;
				case Keys.Right:
					dt = ((TimelineHeader)m_SlotContext).GetAdjacentDate(slot.StartTime, !RightToLeft);
					break;
				case Keys.Up:
					// Up and Down move the selection to the neighbouring group. This relies on
					// DocumentViews having the same order as VisibleGroupItems.
					ScheduleGroupItemCollection groups = ScheduleControl.VisibleGroupItems;
					int index = groups.IndexOf(Group);
					if (index > 0)
					{
						groups[index - 1].IsSelected = true;
						GroupDayRow title = m_SchedulePanel.GetGroups()[index - 1] as GroupDayRow;
						title.MarkSelectedCells();
						pos = m_SlotContext.GetDates().IndexOf(dt);
						if (pos >= 0 && pos < _count)
						{
							TimeCell cell = (TimeCell)title.m_TimeSlotsPanel[0, m_SlotContext.GetDates().IndexOf(dt)].Element;
							if (cell != null)
							{
								cell.Focus();
							}
						}
					}
					return;
				case Keys.Down: 
					ScheduleGroupItemCollection groups1 = ScheduleControl.VisibleGroupItems;
					int index1 = groups1.IndexOf(Group);
					if ( index1 < groups1.Count - 1)
					{
						groups1[index1 + 1].IsSelected = true;
						GroupDayRow title = m_SchedulePanel.GetGroups()[index1 + 1] as GroupDayRow;
						title.MarkSelectedCells();
						pos = m_SlotContext.GetDates().IndexOf(dt);
						if (pos >= 0 && pos < _count)
						{
							TimeCell cell = (TimeCell)title.m_TimeSlotsPanel[0, m_SlotContext.GetDates().IndexOf(dt)].Element;
							if (cell != null)
							{
								cell.Focus();
							}
						}
					}
					return;
				default:
					return;
			}
			pos = m_SlotContext.GetDates().IndexOf(dt);
			if (pos >= 0 && pos < _count)
			{
				TimeCell focused = (TimeCell)m_TimeSlotsPanel[0, pos].Element;
				if (focused != null)
				{
					focused.Focus();
				}
			}
			if ((Control.ModifierKeys & Keys.Shift) != 0)
			{
				// Shift moves the selection end by the same step as the focus. If that would make
				// the selection empty, the end is pushed one more SlotDuration step in the direction of
				// movement.
				DateTime end = ScheduleControl.SelectionEnd.Add(dt - slot.StartTime);
				ResetSelection();
				if (end != current)
				{
					ScheduleControl.SelectionEnd = end;
				}
				else if (forward)
				{
					ScheduleControl.SelectionEnd = end.Add(SlotDuration);
				}
				else
				{
					ScheduleControl.SelectionEnd = end.Add(SlotDuration.Negate());
				}
				MarkSelectedCells();
			}
			else
			{
				NavigateToDate(dt, forward);
			}
			e.Handled = true;
			m_SchedulePanel.SetFocusDate(null);
		}

		internal override ViewCell FindCellAt(TimeSpan ts)
		{
			TimeSpan scale = SlotDuration;
			DateTime origin = m_SchedulePanel.FirstDate;
			foreach (DateTime dt in m_DaySlotsStorage.Keys)
			{
				// A slot's offset from the first date row is its day difference plus its time of
				// day; the offset ts is matched against that offset plus one slot.
				TimeSpan slotOffset = dt.TimeOfDay.Add(dt.Date.Subtract(origin));
				if (ts >= slotOffset && ts < slotOffset.Add(scale))
				{
					return m_DaySlotsStorage[dt];
				}
			}
			return null;
		}

		internal override Element HitTestElement(Point point)
		{
			// Off the shown slot area (on the group tab) no slot is hit, not even one scrolled under the tab.
			if (!m_TimeContext.GetBounds(m_SchedulePanel).Contains(point))
				return null;
			// In right-to-left layout the content is right-aligned, so the hidden width is added
			// back before the hit test.
			int x = RightToLeft
				? point.X - m_TimeContext.Left + (m_TimeContext.ContentElement.Bounds.Width - m_TimeContext.ContentBounds.Width + m_TimeContext.ScrollPosition.X)
				: point.X - m_TimeContext.Left - m_TimeContext.ScrollPosition.X;
			return HitTestChildren(new Point(x, point.Y - Parent.GetBounds(m_SchedulePanel).Top));
		}

		private void Scroller_ScrollPositionChanged(object sender, EventArgs e)
		{
			m_SchedulePanel.OnScrollChanged(m_TimeContext.ScrollPosition.X);
		}
		#endregion

	}
	#endregion
}
