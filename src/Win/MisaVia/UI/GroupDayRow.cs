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
		private Style _workHeader;
		private Style _freeHeader;
		private Style _workTime;
		private Style _freeTime;
		#endregion

		/// <summary>
		/// Builds the eight slot styles from the shared draw styles. Hour styles are cloned after
		/// the slot border is set but before the light border is applied to slots, so hour cells
		/// keep the strong left edge while plain slots get the light one.
		/// </summary>
		private void Initialize()
		{
			SetWorkSlotStyle(DrawStyles.WorkSlot.Clone());
			SetFreeSlotStyle(DrawStyles.FreeSlot.Clone());

			// Bottom edges are made transparent so stacked rows do not draw a double line between
			// groups.
			GetWorkSlotStyle().BorderEdges.Bottom = GetFreeSlotStyle().BorderEdges.Bottom = Color.Transparent;

			// Left, top and bottom are 1 and right is 0, so neighbouring slots share a single
			// vertical line instead of drawing two.
			Thickness thik = new Thickness(1, 1, 0, 1);
			GetFreeSlotStyle().Border = thik;
			GetWorkSlotStyle().Border = thik;

			SetWorkHourStyle(GetWorkSlotStyle().Clone());

			if (DrawStyles.WorkHourBorder != Color.Empty)
			{
				GetWorkHourStyle().BorderEdges.Left = DrawStyles.WorkHourBorder;
			}
			
			if (DrawStyles.WorkHourLightBorder != Color.Empty)
			{
				GetWorkSlotStyle().BorderEdges.Left = DrawStyles.WorkHourLightBorder;
			}

			SetFreeHourStyle(GetFreeSlotStyle().Clone());

			if (DrawStyles.FreeHourBorder != Color.Empty)
			{
				GetFreeHourStyle().BorderEdges.Left = DrawStyles.FreeHourBorder;
			}

			if (DrawStyles.FreeHourLightBorder != Color.Empty)
			{
				GetFreeSlotStyle().BorderEdges.Left = DrawStyles.FreeHourLightBorder;
			}
			
			// The selected variants are cloned last so they inherit every border chosen above and
			// differ only in back color.
			SetWorkHeaderStyle(GetWorkSlotStyle().Clone());
			SetFreeHeaderStyle(GetFreeSlotStyle().Clone());
			SetFreeTimeStyle(GetFreeHourStyle().Clone());
			SetWorkTimeStyle(GetWorkHourStyle().Clone());

			// Falls back to the month header's selected color when no slot selection color is
			// defined.
			Color color = DrawStyles.SelectedSlot == Color.Empty ? DrawStyles.MonthDayHeaderSelected.BackColor : DrawStyles.SelectedSlot;
			GetFreeHeaderStyle().BackColor = GetFreeTimeStyle().BackColor = color;
			GetWorkHeaderStyle().BackColor = GetWorkTimeStyle().BackColor = color;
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
		internal Style GetWorkHeaderStyle()
		{
			return _workHeader;
		}

		internal void SetWorkHeaderStyle(Style value)
		{
			_workHeader = value;
		}

		/// <summary>
		/// Selected nonworkday slot style.
		/// </summary>
		internal Style GetFreeHeaderStyle()
		{
			return _freeHeader;
		}

		internal void SetFreeHeaderStyle(Style value)
		{
			_freeHeader = value;
		}

		/// <summary>
		/// Selected workday Hour style.
		/// </summary>
		internal Style GetWorkTimeStyle()
		{
			return _workTime;
		}

		internal void SetWorkTimeStyle(Style value)
		{
			_workTime = value;
		}

		/// <summary>
		/// Selected nonworkday Hour style.
		/// </summary>
		internal Style GetFreeTimeStyle()
		{
			return _freeTime;
		}

		internal void SetFreeTimeStyle(Style value)
		{
			_freeTime = value;
		}
		#endregion

		#region .ctor

		/// <summary>
		/// Constructs new instance of <see cref="GroupDayRow"/>.
		/// </summary>
		/// <param name="parent">Parent element.</param>
		/// <param name="times">The collection of date/times, that must be visible.</param>
		/// <param name="viewTimes">Particular interval for time slots.</param>
		/// <param name="group">Group item that will be owner of whis header.</param>
		internal GroupDayRow(TimeLineView2 parent, IList<DateTime> times, ScheduleViewBase viewTimes, ScheduleGroupItem group) : base(parent, times, viewTimes, group, 1, 4)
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
			style.BorderColor = _documentStyles.TimeLine.BorderColor;
			this[0, 2].Element = new Element(style);
			// The group's own color wins, but only if it is neither empty nor transparent;
			// otherwise the tab style decides the title colors.
			if (base.Group != null && !MisaVia_Utils.IsEmptyColor(base.Group.Color) && base.Group.Color != Color.Transparent)
			{
				_title = Palette.ApplyStyleColors(DrawStyles.CalendarTitle, base.Group.Color, Color.Empty, DrawStyles.GetTitleBorder());
			}
			else if (_documentStyles.GroupTabStyle == GroupTabStyle.Office2016)
			{
				_title = Palette.ApplyStyleColors(DrawStyles.CalendarTitle, DrawStyles.GetTitleBackground(), Color.Empty, DrawStyles.GetTitleBackground());
			}
			else
			{
				_title = Palette.ApplyStyleColors(DrawStyles.CalendarTitle, DrawStyles.GetTitleBackground(), Color.Empty, DrawStyles.GetTitleBorder());
			}

			if (_documentStyles.GroupTabStyle == GroupTabStyle.Edge)
			{
				if (_title.BorderColor == _title.BackColor)
				{
					_title.BorderColor = DrawStyles.Border;
				}
			}
			else if (_documentStyles.GroupTabStyle == GroupTabStyle.Office2016)
			{
				_title.Font = _documentStyles.NavigationPane.Font;
			}
			_title.Border = new Thickness(1);
			_title.GradientMode = GradientMode.None;
			_title.Padding = new Thickness(1, 2);
			_title.WordWrap = true;
			_title.HorizontalAlignment = _title.VerticalAlignment = Alignment.Fill;
			Palette.EnsureReadableForeColor(_title);
			_title.RightToLeft = _time.RightToLeft == RightToLeft.Yes;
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
			_time.OnBeforeGroupHeaderFormat(e);
			_title = e.Style;
			_titleText = new GroupTab(e.Html, Group, _title, _documentStyles.TimeLine);
			this[0, 1].Element = _titleText;

			Initialize();
			
			// The last entry of GetDates is the end boundary that Create appends, so N boundaries
			// give N - 1 slot cells.
			_count = viewTimes.GetDates().Count - 1;
			_scroll.ScrollPositionChanged += new EventHandler(Scroller_ScrollPositionChanged);
			this[0, 3].Element = _scroll;
			_data = new GridTable(1, _count);
			_panel = new AppointmentPanel(_slots, _childrenToInsert);
			_panel.Children.Add(_data);
			_scroll.ContentElement = _panel;

			for (int i = 0; i < _count; i++)
			{
				DateTime dt = _Dates.GetDates()[i];

				TimeSpan time = dt.TimeOfDay;
				// Minutes is in the range 0 to 59, so this is true only for slots that start on a
				// whole hour, which get the hour style.
				bool hourMark = time.Minutes % 60 == 0;				
				DateTime next = dt.Add(Detail);
				// The handler receives the computed working-time flag and may change it; the style
				// choice below uses the flag as returned.
				BeforeTimeFormatEventArgs evt = new BeforeTimeFormatEventArgs(Group, dt, Detail, _calculations.IsWorkingDay(dt) && _calculations.IsWorkingInterval(dt, next));
				_time.OnBeforeTimeFormat(evt);
				Style default_slot, default_hour;
				if (evt.WorkTime)
				{
					default_slot = hourMark ? GetWorkHourStyle() : GetWorkSlotStyle();
					default_hour = hourMark ? GetWorkTimeStyle() : GetWorkHeaderStyle();
				}
				else
				{
					default_slot = hourMark ? GetFreeHourStyle() : GetFreeSlotStyle();
					default_hour = hourMark ? GetFreeTimeStyle() : GetFreeHeaderStyle();
				}

				// The first slot that starts a new calendar day gets a 2-pixel left border in the
				// ruler color. The styles are cloned first so the shared styles are not changed.
				if (i > 0)
				{
					if (dt.Date != _Dates.GetDates()[i - 1].Date)
					{
						default_slot = default_slot.Clone();
						default_hour = default_hour.Clone();
						default_slot.Border = new Thickness(2, default_slot.Border.Top, default_slot.Border.Right, default_slot.Border.Bottom);
						default_hour.Border = new Thickness(2, default_hour.Border.Top, default_hour.Border.Right, default_hour.Border.Bottom);
						default_slot.BorderEdges.Left = default_hour.BorderEdges.Left = _documentStyles.TimeLineRuler.BorderColor;
					}
				}
				TimeCell slot = TimeCell.Create(evt.Background, default_slot, default_hour, dt, Detail);
				_data[0, i].Element = slot;
				_slots.Add(dt, slot);
			}

			DateTime selectionStart = _time.CurrentDate;
			DateTime selectionEnd = _time.SelectionEnd;
			// A selection of a day or more is collapsed to one scale step from the first visible
			// time, or to the whole current day when slots are a day or longer.
			if ((selectionEnd - selectionStart).TotalDays >= 1)
			{
				if (Detail.TotalDays < 1)
				{
					selectionStart = _time.CurrentDate + (_time.Settings.FirstVisibleTime.Ticks > 0 ? _time.Settings.FirstVisibleTime : _calculations.StartDayTime);
					selectionEnd = selectionStart + _calculations.TimeScale;
				}
				else
				{
					selectionStart = _time.CurrentDate.Date;
					selectionEnd = selectionStart.AddDays(1);
				}
			}
			// When the selected date lies outside the visible range, the same weekday offset is
			// kept within the week of the first visible date. If that date is still not visible,
			// the first visible date is used.
			if (selectionStart.Date < _dates[0] || selectionStart.Date > _dates[_dates.Count - 1])
			{
				TimeSpan span = selectionStart - _control.Calendar.ToStartOfWeek(selectionStart);
				int diff = (int)span.TotalDays;
				DateTime start = _control.Calendar.ToStartOfWeek(_dates[0]);
				DateTime next = start.AddDays(diff);
				if (next < _dates[0] || next > _dates[_dates.Count - 1])
				{
					next = _dates[0];
				}
				selectionStart = next.Add(selectionStart.TimeOfDay);
				span = selectionEnd.TimeOfDay;
				// An end at midnight means the end of the day, so the selection ends at the start
				// of the next day instead of at its start.
				selectionEnd = span.Ticks == 0 ? next.AddDays(1) : next.Add(selectionEnd.TimeOfDay);
			}
			_time.SetSelection(selectionStart, selectionEnd);

			if (_time.SelectedGroupItem == null)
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
		/// Walks the selected interval in Detail steps and highlights each cell found. A step that
		/// is not exactly on a slot start is skipped, and so is an index equal to _count, which is
		/// the trailing end boundary.
		/// </summary>
		internal void MarkSelectedCells()
		{
			DateTime start = _time.SelectedInterval.Start;
			DateTime end = _time.SelectedInterval.End;
			for (DateTime current = start; current < end; current = current.Add(Detail) )
			{
				if (_dates.IndexOf(current.Date) >= 0)
				{
					int index = _Dates.GetDates().IndexOf(current);
					if (index >= 0 && index < _count)
					{
						TimeCell slot = (TimeCell)_data[0, index].Element;
						if (slot != null)
						{
							slot.Select(true);
							_selected.Add(slot);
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
			return _data.Columns[0].Width;
		}

		/// <summary>
		/// Gets the last represented date/time.
		/// </summary>
		internal DateTime GetLastDate()
		{
			return _Dates.GetDates()[_Dates.GetDates().Count - 1];
		}

		/// <summary>
		/// Sets the height of this row, its parent and the appointment panel.
		/// </summary>
		/// <param name="height">New height.</param>
		internal void SetRowHeight(int height)
		{
			_panel.Height = Parent.Height = Height = height;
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
			_panel.Width = _data.Width = Math.Max(width, available);
		}

		/// <summary>
		/// Restores the scroll position from the owning view.
		/// </summary>
		internal void ResetScroll()
		{
			_scroll.ScrollPosition = new Point(((TimeLineView2)_control).GetHorizontalOffset(), 0);
		}

		#endregion

		#region object overrides

		/// <summary>
		/// A date inside the visible range but on a hidden day snaps to the next visible date
		/// (forward) or the previous one, keeping its time of day. A date outside the range moves
		/// the whole view by one page of _dates.Count days.
		/// </summary>
		internal override void NavigateToDate(DateTime dt, bool forward)
		{
			DateTime start = dt.Date;
			int typeOfDay = 0; // 0 - visible; -1 - before; 1 - after
			if (start < _dates[0])
			{
				typeOfDay = -1;
			}
			else if (start > _dates[_dates.Count - 1])
			{
				typeOfDay = 1;
			}
			else
			{
				if (!_dates.Contains(start))
				{
					if (forward)
					{
						for (int i = 0; i < _dates.Count; i++)
						{
							if (start < _dates[i])
							{
								dt = _dates[i].Add(dt.TimeOfDay);
								break;
							}
						}
					}
					else
					{
						for (int i = _dates.Count - 1; i >=0; i--)
						{
							if (start > _dates[i])
							{
								dt = _dates[i].Add(dt.TimeOfDay);
								break;
							}
						}
					}
				}
				_time.SetSelection(dt, dt.Add(Detail));
				this.ResetSelection();
				MarkSelectedCells();
				return;
			}
			_time.SetSelection(dt, dt.Add(Detail));
			// typeOfDay of -1 or 1 shifts the view by exactly the number of visible dates. For
			// example, 7 visible dates starting on the 1st move the view to start on the 8th going
			// forward.
			_control.NavigateToDate(_dates[0].AddDays(typeOfDay * _dates.Count), false);
		}

		/// <summary>
		/// Must update space of current layout.
		/// </summary>
		internal override void RebuildAppointments()
		{
			if (_control.Disposing || 
                _control.IsDisposed)
			{
				return;
			}

            // Elements are removed from the panel before measuring and put back through
            // ApplyChildrenBounds, which removes those that no longer fit.
            SetNeedsRebuild(false);
            foreach (AppointmentElement child in _childrenToInsert)
            {
                _panel.Remove(child);
            }
            Dictionary<Appointment, CellGroup> appointmentContainers = new Dictionary<Appointment, CellGroup>();
            CellGroup.MeasureContainers(this, CellKind.ByStart, ref _slots, ref appointmentContainers);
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
			if (IsNoFitAt(ap))
			{
				return null;
			}
			if (!IsAppropriate(ap, start.Date))
			{
				return null;
			}
			AppointmentElement result = new AppointmentElement(_control, ap, true, false, false, start, end);
			_childrenToInsert.Add(result);
			RebuildAppointments();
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
			int defheight = 0;
			foreach (ViewCell slot in _slots.Values)
			{
				if (defheight == 0)
				{
					defheight = slot.Height;
				}
			}
			defheight -= 10;
			double length = Detail.TotalMinutes;
			bool rtl = this.RightToLeft;
			for (int i = 0; i < _childrenToInsert.Count; i++)
			{
				AppointmentElement child = _childrenToInsert[i];
				Appointment appointment = child.Appointment;
				if (!containers.ContainsKey(appointment))
				{
					RemoveChild(child);
					continue;
				}
				ViewCell begin = null, end = null;
				CellGroup cont = containers[appointment];
				// Begin and end cover the first contiguous run of cells holding the appointment; a
				// later run after a gap is ignored.
				foreach (ViewCell slot in cont)
				{
					if (slot.Contains(child))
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
					RemoveChild(child);
					continue;
				}
				// In right-to-left layout time runs leftwards, so begin and end are swapped and
				// the left edge is set from how far the appointment ends before the later cell
				// ends.
				if (rtl)
				{
					ViewCell tb = begin;
					begin = end;
					end = tb;
					int left = begin.Left;
					int right = end.Left + end.Width;
					if (child.End < begin.End)
					{
						double ld = begin.End.TimeOfDay.TotalMinutes;
						if (ld == 0)
						{
							// A cell ending at midnight has a time of day of 0, so 1440 minutes is
							// used instead. For example, a 60-minute cell ending at midnight and
							// an appointment ending at 23:30 give left += width * 30 / 60.
							ld = 1440;
						}
						left += (int)(begin.Width * (ld - child.End.TimeOfDay.TotalMinutes) / length);
					}
					int visibleEdge = 0;
					// The left edge of the visible window in content coordinates. An appointment
					// that starts before it is clipped so its text stays visible; the 3 pixels
					// tuck the edge just out of view.
					visibleEdge = _scroll.ContentElement.Bounds.Width - _scroll.ContentBounds.Width + _scroll.ScrollPosition.X - 3;
					if (left < visibleEdge)
					{
						left = Math.Min(right, visibleEdge);
					}
					child.Left = left;
					if (appointment.Start <= end.Start)
					{
						child.Width = right - child.Left;
					}
					else
					{
						child.Width = right - child.Left - (int)(end.Width * (appointment.Start.TimeOfDay.TotalMinutes - end.Start.TimeOfDay.TotalMinutes) / length);
					}
				}
				else
				{
					int left = begin.Left;
					int right = end.Left + end.Width;
					if (appointment.Start > begin.Start)
					{
						// This places the start within the first cell in proportion to time. For
						// example, a 30-minute cell 40 pixels wide and a start 15 minutes in give
						// left += 20.
						left += (int)(begin.Width * (appointment.Start.TimeOfDay.TotalMinutes - begin.Start.TimeOfDay.TotalMinutes) / length);
					}
					int visibleEdge = -1 * _scroll.ScrollPosition.X - 3;

					if (left < visibleEdge)
					{
						left = Math.Min(right, visibleEdge);
					}
					child.Left = left;
					if (child.End >= end.End)
					{
						child.Width = right - child.Left;
					}
					else
					{
						child.Width = end.Left - child.Left + (int)(end.Width * (child.End.TimeOfDay.TotalMinutes - end.Start.TimeOfDay.TotalMinutes) / length);
					}
				}
				// Very short appointments are widened to the minimum, then moved left so they do
				// not run past the panel's right edge.
				if (child.Width < ((TimeLineView2)_control).GetMinAppointmentWidth())
				{
					child.Width = ((TimeLineView2)_control).GetMinAppointmentWidth();
					if (child.Left + child.Width > _panel.Bounds.Width)
					{
						child.Left = _panel.Bounds.Width - child.Width;
					}
				}
				// Appointments spanning several cells, all-day or multi-day appointments use the
				// control's slot height; others use the shorter default height.
				int height = cont.Width > 1 || appointment.IsAllDayOrMultiDay ? _control.DefaultSlotHeight : defheight;
				child.Top = height * child.Row;
				child.Height = height;
				child.SetDirty(true);
				// The row grows to fit the stacked lanes plus a 10-pixel margin. It never shrinks
				// here.
				int count = cont.Width * height + 10;
				if (count > Height)
				{
					SetRowHeight(count);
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
			DateTime time = slot.Start;
			// Read before ResetSelection clears it, so a Shift-click can extend only an existing
			// selection.
			bool alreadySelected = _selected.Count > 0;
			ResetSelection();
			// The operator is a non-short-circuit &, but both sides are plain bool values, so it
			// works as a logical AND. Shift extends the selection from CurrentDate: forward to the
			// end of the slot, or backward to its start.
			if (Control.ModifierKeys == Keys.Shift & alreadySelected)
			{
				if (time >= _time.CurrentDate)
				{
					_time.SelectionEnd = slot.End;
				}
				else
				{
					_time.SelectionEnd = time;
				}
			}
			else if (button == MouseButtons.Left || (button == MouseButtons.Right && !_time.SelectedInterval.Contains(time)))
			{
				_time.SetSelection(time, slot.End);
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
			DateTime time = slot.Start;
			ResetSelection();
			if (time >= _time.CurrentDate)
			{
				_time.SelectionEnd = slot.End;
			}
			else
			{
				_time.SelectionEnd = time;
			}
			MarkSelectedCells();
		}

		#endregion
		public override void OnKeyDown(KeyEventArgs e)
		{
			TimeCell slot = _control.SchedulerControl.FocusedElement as TimeCell;
			if (slot == null)
			{
				return;
			}
			DateTime dt = slot.Start;
			int pos = -1;
			bool forward = true;
			DateTime current = _time.CurrentDate;
			switch (e.KeyCode)
			{
				case Keys.Left:
					// The direction is reversed in right-to-left layout, so the arrow keys follow
					// what is on screen.
					dt = ((TimelineHeader)_Dates).GetAdjacentDate(slot.Start, RightToLeft);
					forward = false;
					break;
				case Keys.Right:
					dt = ((TimelineHeader)_Dates).GetAdjacentDate(slot.Start, !RightToLeft);
					break;
				case Keys.Up:
					// Up and Down move the selection to the neighbouring group. This relies on
					// DocumentViews having the same order as VisibleGroupItems.
					ScheduleGroupItemCollection slots = _time.VisibleGroupItems;
					int index = slots.IndexOf(Group);
					if (index > 0)
					{
						slots[index - 1].IsSelected = true;
						GroupDayRow title = _control.DocumentViews[index - 1] as GroupDayRow;
						title.MarkSelectedCells();
						pos = _Dates.GetDates().IndexOf(dt);
						if (pos >= 0 && pos < _count)
						{
							TimeCell select = (TimeCell)title._data[0, _Dates.GetDates().IndexOf(dt)].Element;
							if (select != null)
							{
								select.Focus();
							}
						}
					}
					return;
				case Keys.Down: 
					ScheduleGroupItemCollection slots1 = _time.VisibleGroupItems;
					int index1 = slots1.IndexOf(Group);
					if ( index1 < slots1.Count - 1)
					{
						slots1[index1 + 1].IsSelected = true;
						GroupDayRow title = _control.DocumentViews[index1 + 1] as GroupDayRow;
						title.MarkSelectedCells();
						pos = _Dates.GetDates().IndexOf(dt);
						if (pos >= 0 && pos < _count)
						{
							TimeCell select = (TimeCell)title._data[0, _Dates.GetDates().IndexOf(dt)].Element;
							if (select != null)
							{
								select.Focus();
							}
						}
					}
					return;
				default:
					return;
			}
			pos = _Dates.GetDates().IndexOf(dt);
			if (pos >= 0 && pos < _count)
			{
				TimeCell focused = (TimeCell)_data[0, pos].Element;
				if (focused != null)
				{
					focused.Focus();
				}
			}
			if ((Control.ModifierKeys & Keys.Shift) != 0)
			{
				// Shift moves the selection end by the same step as the focus. If that would make
				// the selection empty, the end is pushed one more Detail step in the direction of
				// movement.
				DateTime end = _time.SelectionEnd.Add(dt - slot.Start);
				ResetSelection();
				if (end != current)
				{
					_time.SelectionEnd = end;
				}
				else if (forward)
				{
					_time.SelectionEnd = end.Add(Detail);
				}
				else
				{
					_time.SelectionEnd = end.Add(Detail.Negate());
				}
				MarkSelectedCells();
			}
			else
			{
				NavigateToDate(dt, forward);
			}
			e.Handled = true;
			_control.SetFocusDate(null);
		}

		internal override ViewCell FindCellAt(TimeSpan ts)
		{
			TimeSpan scale = _calculations.TimeScale;
			DateTime origin = _control.GetFirstDateRow();
			foreach (DateTime dt in _slots.Keys)
			{
				// A slot's offset from the first date row is its day difference plus its time of
				// day; the offset ts is matched against that offset plus one TimeScale.
				TimeSpan nd = dt.TimeOfDay.Add(dt.Date.Subtract(origin));
				if (ts >= nd && ts < nd.Add(scale))
				{
					return _slots[dt];
				}
			}
			return null;
		}

		internal override Element HitTestElement(Point point)
		{
			// In right-to-left layout the content is right-aligned, so the hidden width is added
			// back before the hit test.
			int x = RightToLeft
				? point.X - _scroll.Left + (_scroll.ContentElement.Bounds.Width - _scroll.ContentBounds.Width + _scroll.ScrollPosition.X)
				: point.X - _scroll.Left - _scroll.ScrollPosition.X;
			return FindElementAt(new Point(x, point.Y - Parent.Top - _Dates.Height));
		}

		private void Scroller_ScrollPositionChanged(object sender, EventArgs e)
		{
			((TimeLineView2)_control).SetScrollOffset(_scroll.ScrollPosition.X);
		}
		#endregion

	}
	#endregion
}
