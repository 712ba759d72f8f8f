/*
 * Builds and runs a column-per-day schedule view with three parts: a row of day-name labels, a
 * scrollable header strip with one DayCell per day for all-day items, and a scrolling grid of
 * TimeCell slots (one column per day, one row per slot). The constructor derives the style sets,
 * builds the panels, registers every cell in sorted storages keyed by its start time, restores the
 * control's selection and runs a first layout. LayoutAppointments is the main path: it moves each
 * appointment element into the header or the time panel, groups cells per appointment with
 * CellGroup.Fill, positions the elements and repaints busy slots. Mouse and keyboard handlers
 * rewrite the schedule control's selection interval and then re-mark cells through
 * SelectAllDayArea or SelectTimeSlotArea. ScrollIntoRange pages the view when a target falls
 * outside the shown days. m_ShowAllDay decides whether the header storage is created at all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using C1.Framework;
using System.Windows.Forms;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// Content sits in column 1: row 1 holds the day labels, row 2 the scrollable header and row 3
	/// the time area. ResizeRows and ResizeColumns subtract the other rows and columns from the
	/// parent size.
	/// </summary>
	internal class DayTimelineView : IScrollOffsetTarget
	{
		/// <summary>
		/// Set from dates.Count. It is the column count of every per-day grid and the bound of
		/// every per-day loop.
		/// </summary>
		int m_DayCount;
		/// <summary>
		/// Taken from view.GetGroupScrolling(). When false, the all-day storage is never created
		/// and CanShowAppointment rejects all-day and day-long appointments.
		/// </summary>
		bool m_ShowAllDay;

		List<BasePanel> m_DayHeaders;
		Style m_AllDayAreaStyle;
		/// <summary>
		/// A one-row grid with one DateLabel per day, placed at cell [1,1].
		/// </summary>
		GridTable m_AllDayAreaHeaderPanel;
		/// <summary>
		/// Hosts headerPanel. Its vertical scroll is forwarded to the grouped view through
		/// SetScrollOffset.
		/// </summary>
		ScrollablePanel m_DaySlotsPanel;
		/// <summary>
		/// One DayCell per column, filled only when m_ShowAllDay is true. MarkBusySlots and
		/// SelectAllDayArea cast its elements to DayCell.
		/// </summary>
		GridTable m_DaySlotsElementsPanel;
		/// <summary>
		/// Lays out all-day items over the day-cell storage. ResizeColumns sets its width and
		/// ApplyRowHeights sets its height.
		/// </summary>
		protected AppointmentPanel headerPanel;

		//___________________________________________________________________________________________

		// style sets
		Style m_TodayDayViewHeader;
		Style m_TodayDayViewHeaderSelected;
		Style m_TodayDayViewDayName;

		/// <summary>
		/// In the "Light" slot styles, the bottom edge is replaced by the light hour border color.
		/// FillStyleSets overwrites the background of the half-hour and hour styles with the
		/// selected color.
		/// </summary>
		Style m_WorkSlotLight;
		Style m_FreeSlotLight;
		Style m_WorkHalfHourSlot;
		Style m_FreeHalfHourSlot;
		Style m_WorkHourSlot;
		Style m_FreeHourSlot;

		/// <summary>
		/// Must run before any Today* slot property is read, because those clone the styles set
		/// here. The constructor calls it first for that reason.
		/// </summary>
		void FillStyleSets()
		{
			WorkSlotLight = ScheduleStyles.WorkSlot.Clone();
			// The bottom edge is overridden only when a light border color is configured.
			// Otherwise the clone keeps the slot's own bottom edge.
			if (ScheduleStyles.WorkHourLightBorder != Color.Empty && !ScheduleStyles.WorkHourLightBorder.IsEmpty)
				WorkSlotLight.BorderEdges.Bottom = ScheduleStyles.WorkHourLightBorder;

			FreeSlotLight = ScheduleStyles.FreeSlot.Clone();
			if (ScheduleStyles.FreeHourLightBorder != Color.Empty && !ScheduleStyles.FreeHourLightBorder.IsEmpty)
				FreeSlotLight.BorderEdges.Bottom = ScheduleStyles.FreeHourLightBorder;

			// work time slots
			WorkHalfHourSlot = ScheduleStyles.WorkSlot.Clone();
			FreeHalfHourSlot = ScheduleStyles.FreeSlot.Clone();

			// The hour styles are cloned from the Light styles after their borders are set, so
			// they inherit the light bottom edge. The half-hour styles come from the plain slot
			// styles.
			FreeHourSlot = FreeSlotLight.Clone();
			WorkHourSlot = WorkSlotLight.Clone();

			// selected styles
			Color selectedColor =
				(ScheduleStyles.SelectedSlot == Color.Empty) ?
				ScheduleStyles.MonthDayHeaderSelected.BackColor :
				ScheduleStyles.SelectedSlot;

			// Only these four styles get the selected color. They are the second style passed to
			// TimeCell.Create for every slot.
			FreeHalfHourSlot.BackColor =
				FreeHourSlot.BackColor =
				WorkHourSlot.BackColor =
				WorkHalfHourSlot.BackColor = selectedColor;
		}

		/// <summary>
		/// Built on first read and cached, so later changes to ShowTodayBorder do not affect it.
		/// Only the left and right borders come from the today border; top and bottom keep the
		/// header's values.
		/// </summary>
		internal Style TodayHeaderStyle
		{
			get
			{
				if( m_TodayDayViewHeader == null )
				{
					m_TodayDayViewHeader = ScheduleStyles.DayViewHeader.Clone();
					if (DisplaySettings.ShowTodayBorder)
					{
						Thickness borders = DisplaySettings.Today.Border;
						// use the same borders as defined in the DayViewHeaderDate
						m_TodayDayViewHeader.Border = new Thickness( borders.Left, m_TodayDayViewHeader.Border.Top, borders.Right, m_TodayDayViewHeader.Border.Bottom );
						m_TodayDayViewHeader.BorderColor = ScheduleStyles.GetTodayColor();
					}
				}
				return m_TodayDayViewHeader; 
			}
		}

		/// <summary>
		/// Reads TodayHeaderStyle.Border, so this also builds and caches the normal today header
		/// style if it does not exist yet.
		/// </summary>
		internal Style TodaySelectedHeaderStyle
		{
			get
			{
				if( m_TodayDayViewHeaderSelected == null )
				{
					m_TodayDayViewHeaderSelected = ScheduleStyles.DayViewHeaderSelected.Clone();
					if (DisplaySettings.ShowTodayBorder)
					{
						m_TodayDayViewHeaderSelected.Border = TodayHeaderStyle.Border;
						m_TodayDayViewHeaderSelected.BorderColor = ScheduleStyles.GetTodayColor();
					}
				}
				return m_TodayDayViewHeaderSelected; 
			}
		}

		/// <summary>
		/// Starts from the TodayHeader look but takes its format and horizontal alignment from the
		/// day-name style. Top and bottom border and padding come from
		/// DisplaySettings.DayViewDayName, while left and right are kept. The Hot state gets the
		/// same values, so hovering keeps the same layout.
		/// </summary>
		internal Style TodayDayNameStyle
		{
			get
			{
				if (m_TodayDayViewDayName == null)
				{
					m_TodayDayViewDayName = ScheduleStyles.TodayHeader.Clone();
					m_TodayDayViewDayName.Format = ScheduleStyles.DayViewDayName.Format;
					
					Thickness allDayNamePaddings = DisplaySettings.DayViewDayName.Padding;
					Thickness allDayNameBorders = DisplaySettings.DayViewDayName.Border;
					m_TodayDayViewDayName.Border = new Thickness( m_TodayDayViewDayName.Border.Left, allDayNameBorders.Top, m_TodayDayViewDayName.Border.Right, allDayNameBorders.Bottom );
					m_TodayDayViewDayName.Padding = new Thickness( m_TodayDayViewDayName.Padding.Left, allDayNamePaddings.Top, m_TodayDayViewDayName.Padding.Right, allDayNamePaddings.Bottom );
					m_TodayDayViewDayName.HorizontalAlignment = ScheduleStyles.DayViewDayName.HorizontalAlignment;

					if( m_TodayDayViewDayName.Hot != null )
					{
						m_TodayDayViewDayName.Hot.Border = m_TodayDayViewDayName.Border;
						m_TodayDayViewDayName.Hot.Padding = m_TodayDayViewDayName.Padding;
						m_TodayDayViewDayName.Hot.Format = m_TodayDayViewDayName.Format;
						m_TodayDayViewDayName.Hot.HorizontalAlignment = m_TodayDayViewDayName.HorizontalAlignment;
					}

				}
				return m_TodayDayViewDayName; 
			}
		}

		/// <summary>
		/// Returns a clone with today's left and right border widths and today's color on the
		/// border. The bottom edge keeps its own color: an explicit non-transparent
		/// BorderEdges.Bottom is kept, otherwise the old BorderColor is used. For example, a gray
		/// slot border with no bottom edge set ends up with today's color on the sides and gray at
		/// the bottom.
		/// </summary>
		Style AdjustStyleForToday( Style style)
		{
			Thickness borders = DisplaySettings.Today.Border;
			Style result = style.Clone();
			result.Border = new Thickness( borders.Left, result.Border.Top, borders.Right, result.Border.Bottom);

			Color bottomBorderColor = ( result.BorderEdges != null 
				&& result.BorderEdges.Bottom != Color.Transparent ) ? 
				result.BorderEdges.Bottom : result.BorderColor;
			result.BorderColor = ScheduleStyles.GetTodayColor();
			result.BorderEdges.Bottom = bottomBorderColor ;

			return result;
		}

		/// <summary>
		/// Unlike the header styles these are not cached: every read with ShowTodayBorder set makes
		/// a new clone through AdjustStyleForToday.
		/// </summary>
		internal Style WorkSlotToday
		{
			get { return DisplaySettings.ShowTodayBorder ? AdjustStyleForToday(ScheduleStyles.WorkSlot) : ScheduleStyles.WorkSlot; }
		}
		internal Style FreeSlotToday
		{
			get { return DisplaySettings.ShowTodayBorder ? AdjustStyleForToday(ScheduleStyles.FreeSlot) : ScheduleStyles.FreeSlot; }
		}
		internal Style TodayWorkSlotLight
		{
			get { return DisplaySettings.ShowTodayBorder ? AdjustStyleForToday(WorkSlotLight) : WorkSlotLight; }
		}
		internal Style TodayFreeSlotLight
		{
			get { return DisplaySettings.ShowTodayBorder ? AdjustStyleForToday(FreeSlotLight) : FreeSlotLight; }
		}
		internal Style TodayWorkHalfHour
		{
			get { return DisplaySettings.ShowTodayBorder ? AdjustStyleForToday(WorkHalfHourSlot) : WorkHalfHourSlot; }
		}
		internal Style TodayFreeHalfHour
		{
			get { return DisplaySettings.ShowTodayBorder ? AdjustStyleForToday(FreeHalfHourSlot) : FreeHalfHourSlot; }
		}
		internal Style TodayWorkHour
		{
			get { return DisplaySettings.ShowTodayBorder ? AdjustStyleForToday(WorkHourSlot) : WorkHourSlot; }
		}
		internal Style TodayFreeHour
		{
			get { return DisplaySettings.ShowTodayBorder ? AdjustStyleForToday(FreeHourSlot) : FreeHourSlot; }
		}

		//------------------------------------------------------------------------
		internal Style WorkSlotLight
		{
			get { return m_WorkSlotLight; }
			set { m_WorkSlotLight = value; }
		}
		internal Style FreeSlotLight
		{
			get { return m_FreeSlotLight; }
			set { m_FreeSlotLight = value; }
		}
		internal Style WorkHalfHourSlot
		{
			get { return m_WorkHalfHourSlot; }
			set { m_WorkHalfHourSlot = value; }
		}
		internal Style FreeHalfHourSlot
		{
			get { return m_FreeHalfHourSlot; }
			set { m_FreeHalfHourSlot = value; }
		}
		internal Style WorkHourSlot
		{
			get { return m_WorkHourSlot; }
			set { m_WorkHourSlot = value; }
		}
		internal Style FreeHourSlot
		{
			get { return m_FreeHourSlot; }
			set { m_FreeHourSlot = value; }
		}

		//___________________________________________________________________________________________

		// Constructor
		//

		internal DayTimelineView(
			GroupedScheduleView view, 
			IList<DateTime> dates, 
			ScheduleViewBase ruler, 
			ScheduleGroupItem groupItem )
			: base( view, dates, ruler, groupItem, 4, 3 )
		{
			// The per-day loop below reads the slot styles, so they have to exist first.
			FillStyleSets();

			m_ShowAllDay = view.GetGroupScrolling();

			//
			// create all styles
			//

			m_AllDayAreaStyle = new Style();
			m_AllDayAreaStyle.Border = new Thickness( 1, 0, 1, 0 );
			m_AllDayAreaStyle.BorderColor = Color.Black;
			m_AllDayAreaStyle.HorizontalAlignment = Alignment.BaseLine;
			// The area background follows the Free status brush, or white when no Free status is
			// stored.
			Status freeStatus = ScheduleControl.DataStorage.StatusStorage.Statuses[ StatusTypeEnum.Free ];
			m_AllDayAreaStyle.BackColor = freeStatus == null ? Color.White : freeStatus.Brush.BackColor;

			m_DayHeaders = new List<BasePanel>();
			m_DayCount = dates.Count;

			// One row by m_DayCount columns, so label i sits above day i.
			m_AllDayAreaHeaderPanel = new GridTable( 1, m_DayCount );
			this[1,1].Element = m_AllDayAreaHeaderPanel;

			m_DaySlotsPanel = new ScrollablePanel();
			m_DaySlotsPanel.ScrollPositionChanged += new EventHandler(OnDaySlotsPanelScrollPositionChanged);
			this[2,1].Element = m_DaySlotsPanel;

			// This grid lives inside headerPanel, which is the content of the scrollable
			// m_DaySlotsPanel.
			m_DaySlotsElementsPanel = new GridTable( 1, m_DayCount );

			// -- Sorted list only if we need it
			if( m_ShowAllDay )
				m_AllDayAppointmentItemStorage = new SortedList<DateTime, ViewCell>();
			// When m_ShowAllDay is false, the storage field is not assigned here, so headerPanel
			// is built with whatever that field holds.
			headerPanel = new AppointmentPanel( m_AllDayAppointmentItemStorage, m_AppointmentItems );
			headerPanel.Children.Add(m_DaySlotsElementsPanel);
			m_DaySlotsPanel.ContentElement = headerPanel;

			// Vertical scrolling of the time area is reported to the schedule panel through
			// OnScrollChanged.
			m_TimeContext.ScrollPositionChanged+=new EventHandler(OnTimeContextScrollPositionChanged);
			this[3,1].Element = m_TimeContext;

			//
			// rows for appointments
			//

			m_TimeSlotsPanel = new GridTable( ruler.GetDates().Count - 1, m_DayCount );

			// The time-slot grid has one row fewer than the ruler has dates, so the ruler dates
			// act as slot boundaries. For example, 49 boundaries for a 30-minute day give 48 rows.
			m_AppointmentsPanel = new AppointmentPanel( m_DaySlotsStorage, m_AppointmentItems );
			m_AppointmentsPanel.Children.Add(m_TimeSlotsPanel);
			m_TimeContext.ContentElement = m_AppointmentsPanel;

			//
			// now fill row by row
			//

			for( int i = 0; i < m_DayCount; i++ )
			{
				// .Date drops the time, so the Today comparison works and header keys fall at
				// midnight.
				DateTime dayDate = dates[i].Date;
				Style workSlot, freeSlot, workSlotLight, freeSlotLight;
				Style workHalfHour, freeHalfHour, workHour, freeHour;
				Style dayViewDayName, dayViewHeader, dayViewHeaderSelected;

				// Only today's column gets the today variants. All other columns share the same
				// style instances.
				if( dayDate == DateTime.Today )
				{
					workSlot = WorkSlotToday;
					freeSlot = FreeSlotToday;
					workSlotLight = TodayWorkSlotLight;
					freeSlotLight = TodayFreeSlotLight;
					workHalfHour = TodayWorkHalfHour;
					freeHalfHour = TodayFreeHalfHour;
					workHour = TodayWorkHour;
					freeHour = TodayFreeHour;
					dayViewDayName = TodayDayNameStyle;
					dayViewHeader = TodayHeaderStyle;
					dayViewHeaderSelected = TodaySelectedHeaderStyle;
				}
				else // other days
				{
					workSlot = ScheduleStyles.WorkSlot;
					freeSlot = ScheduleStyles.FreeSlot;
					workSlotLight = WorkSlotLight;
					freeSlotLight = FreeSlotLight;
					workHalfHour = WorkHalfHourSlot;
					freeHalfHour = FreeHalfHourSlot;
					workHour = WorkHourSlot;
					freeHour = FreeHourSlot;
					dayViewDayName = ScheduleStyles.DayViewDayName;
					dayViewHeader = ScheduleStyles.DayViewHeader;
					dayViewHeaderSelected = ScheduleStyles.DayViewHeaderSelected;
				}

				// The day-name style is passed twice, as both the normal and the hot style of the
				// label.
				m_AllDayAreaHeaderPanel[0,i].Element = 
					new DateLabel( dayViewDayName, dayViewDayName, dayDate, 
					LocaleSettings.CultureInfo, 
					"%d" );

				// A header is created for every day, but it is placed and stored only when
				// m_ShowAllDay is true.
				DayCell header = DayCell.Create(
					m_SchedulePanel, Group, dayViewHeader, dayViewHeaderSelected,
					dayDate, m_SelectionControlled, false );

				for( int j = 0; j < m_TimeSlotsPanel.Rows.Count; j++ )
				{
					TimeCell slotElement;
					// fill time cells

					TimeSpan timeSlotBeg = m_SlotContext.GetDates()[j].TimeOfDay;
					// The slot start is the day plus the slot's time of day from the slot context,
					// and the end adds SlotDuration. Because the key includes the date, slot keys
					// stay unique across columns.
					DateTime beginTime = dayDate.Add( timeSlotBeg );
					DateTime endTime = beginTime.Add( SlotDuration );
					// Work time starts as working day AND working interval. OnBeforeTimeFormat may
					// change WorkTime and supplies the Background passed to every cell.
					BeforeTimeFormatEventArgs e = 
						new BeforeTimeFormatEventArgs(
						Group,
						beginTime, 
						SlotDuration,
						LocaleSettings.IsWorkingDay(beginTime) &&
						LocaleSettings.IsWorkingInterval(beginTime, endTime) );

					ScheduleControl.OnBeforeTimeFormat( e );
					if( e.WorkTime )
					{
						// A slot ending on a whole hour uses the plain slot style with the
						// half-hour style; any other slot uses the light style with the hour
						// style. With 30-minute slots, 9:00–9:30 ends at :30 and gets the light
						// style, while 9:30–10:00 gets the plain one.
						if( endTime.TimeOfDay.Minutes % 60 == 0 )
						{
							slotElement = TimeCell.Create(
								e.Background, workSlot, workHalfHour, beginTime, SlotDuration );
						}
						else
						{
							slotElement = TimeCell.Create(
								e.Background, workSlotLight, workHour, beginTime, SlotDuration );
						}
					}
					else // free time
					{
						if( endTime.TimeOfDay.Minutes % 60 == 0 )
						{
							slotElement = TimeCell.Create( 
								e.Background, freeSlot, freeHalfHour, beginTime, SlotDuration );
						}
						else
						{
							slotElement = TimeCell.Create( 
								e.Background, freeSlotLight, freeHour, beginTime, SlotDuration );
						}
					}
					// The cell goes into grid row j, column i, and into the sorted storage keyed
					// by its start time. CellGroup.Fill later works from this storage.
					m_TimeSlotsPanel[ j, i ].Element = slotElement;
					m_DaySlotsStorage.Add( beginTime, slotElement );
				}

				// -- Sorted list only if we need it
				if( m_ShowAllDay )
				{
					// The header is stored under the day's midnight, the same key SelectAllDayArea
					// compares through StartTime.
					m_DaySlotsElementsPanel[0,i].Element = header;
					m_AllDayAppointmentItemStorage.Add( dayDate, header );
				}
			}

			// current selection
			DateTime selectionStart = ScheduleControl.CurrentDate;
			DateTime selectionEnd = ScheduleControl.SelectionEnd;
			// final check and fixup if neccessary 
			if( selectionStart.Date < m_DayDates[0] || selectionStart.Date > m_DayDates[m_DayDates.Count - 1] )
			{
				int diffdays = ((int)selectionStart.Subtract(m_SchedulePanel.CalendarSettings.GetWeekStartDate(selectionStart)).TotalDays);
				DateTime newselStart = m_SchedulePanel.CalendarSettings.GetWeekStartDate(m_DayDates[0]).AddDays(diffdays);
				if (newselStart < m_DayDates[0] || newselStart > m_DayDates[m_DayDates.Count-1])
					newselStart = m_DayDates[0];
				selectionStart = newselStart.Add(selectionStart.TimeOfDay);
				selectionEnd = (selectionEnd.TimeOfDay.Ticks == 0) ? newselStart.AddDays(1) : newselStart.Add(selectionEnd.TimeOfDay);
			}
			ScheduleControl.SetSelectionInterval( selectionStart, selectionEnd );
			// When no group is selected at all, this group takes the selection.
			if (ScheduleControl.SelectedGroupItem == null)
				Group.IsSelected = true;

			if (Group.IsSelected)
			{
				// Both ends at midnight mean a whole-day selection, which is shown in the header.
				// Anything else marks time slots.
				if (selectionStart.Date == selectionStart && 
					selectionEnd.Date == selectionEnd)
				{
					SelectAllDayArea( true );
				}
				else
				{
					SelectTimeSlotArea();
				}
			}
			// add list to parent control
			m_SchedulePanel.Children.Add(this);

			// Perform initial layout of appointments in list
			OnListChanged();
		}

		/// <summary>
		/// Does nothing unless selection-controlled. It clears the column, then, if the day's
		/// header cell has a non-free status, walks the header's items in order and paints the
		/// slots covered by each non-free appointment with that appointment's busy status.
		/// busyStart and busyEnd are times of day measured from the slot context's date.
		/// </summary>
		void MarkBusySlots(int dayNumber)
		{
			if (!m_SelectionControlled)
				return;
			ResetSlotStatuses( dayNumber );
			// if cell is not selected, return
			DayCell cell = (DayCell)m_DaySlotsElementsPanel[0,dayNumber].Element;
			if( cell == null || cell.Status == null || cell.Status.StatusType == StatusTypeEnum.Free )
				return;

			// it is now selected cell

			List<DateTime> times = m_SlotContext.GetDates();
			DateTime slotDate = times[0].Date;
			TimeSpan busyEnd = times[0].TimeOfDay;
			TimeSpan busyStart = busyEnd;
			TimeSpan dayEnd = times[ times.Count - 1 ] - slotDate;
			// A last boundary of exactly 24 hours is pulled back 1 ms, so the end stays on the
			// same day.
			if( dayEnd == TimeSpan.FromDays(1) )
				dayEnd = dayEnd.Add( TimeSpan.FromMilliseconds(-1) );

			int row = 0;
			foreach( AppointmentElement item in cell.Items )
			{
				Appointment app = item.Appointment;
				Status busyStatus = app.BusyStatus;
				if( busyStatus == null || busyStatus.StatusType == StatusTypeEnum.Free )
					// skip 
					continue;
				// app start
				if( app.Start >= m_DayDates[ dayNumber ].Add( busyStart ) )
					busyStart = app.Start.TimeOfDay;
				// app end
				if( app.End >= m_DayDates[ dayNumber ].Add( busyEnd ) )
				{
					// An end at or past the day's last boundary is clipped to dayEnd.
					busyEnd = (app.End >= m_DayDates[ dayNumber ].Add( dayEnd ) ) ? dayEnd : app.End.TimeOfDay;

					// row only moves forward across items. It skips slots that start before
					// busyStart, then paints every slot that starts before busyEnd.
					while( times[ row ] - slotDate < busyStart )
						row++;
					for( ; times[ row ] - slotDate < busyEnd; row++ )
					{
						TimeCell slot = (TimeCell)m_TimeSlotsPanel[ row, dayNumber ].Element;
						slot.SetStatus( busyStatus );
					}
				}
				busyStart = busyEnd;
				// Once the day end is reached, later items cannot add anything.
				if( busyEnd == dayEnd )
					break;
			}
		}

		/// <summary>
		/// Clears the status of every slot in one column and skips empty grid cells. Both
		/// LayoutAppointments (through OnLayoutChanged) and MarkBusySlots call it.
		/// </summary>
		void ResetSlotStatuses( int dayNumber )
		{
			if (!m_SelectionControlled)
				return;

			for (int i = 0; i < m_TimeSlotsPanel.Rows.Count; i++)
			{
				TimeCell slot =(TimeCell)( m_TimeSlotsPanel[ i, dayNumber ].Element );
				if(slot != null)
					slot.SetStatus(null);
			}
		}

		/// <summary>
		/// For each appointment in the dictionary, finds the first unbroken run of cells that
		/// contain its element and spans the element across that run. The element's Level picks its
		/// row inside the header. For example, with rowHeight 20 and Level 2, Top is 40 and Height
		/// is 20.
		/// </summary>
		void ArrangeAllDayItems( Dictionary<Appointment, CellGroup> controlsDictionary )
		{
			// Skipped while the view has no height, because positions would be meaningless.
			if ( Bounds.Height == 0 )
				return;

			// Layout by list order - engine may set different order from storage list order
			bool rtl = this.RightToLeft;
			for( int i = 0; i < m_AppointmentItems.Count; i++ )
			{
				AppointmentElement item = m_AppointmentItems[i];
				Appointment appt = item.Appointment;
				if( controlsDictionary.ContainsKey( appt ))// bypass controls that belong move to another dictionary
				{
					ViewCell currentLeft = null;
					ViewCell currentRight = null;
					CellGroup cells = controlsDictionary[ appt ];
					foreach( ViewCell cell in cells )
					{
						if( cell.ContainsItem( item ) )
						{
							if( currentLeft == null )
								currentLeft = cell;
							currentRight = cell;
						}
						else if( currentLeft != null )
							break;
					}
					if (currentLeft != null)
					{
						// In right-to-left layout the first and last cells of the run are swapped
						// before the left and right edges are measured.
						if (rtl)
						{
							ViewCell temp = currentLeft;
							currentLeft = currentRight;
							currentRight = temp;
						}
						int left = currentLeft.Left;
						int right = currentRight.Left + currentRight.Width;

						item.Left = left;
						item.Width = right - left;
						int rowHeight = m_SchedulePanel.AppointmentHeight;
						item.Top = rowHeight*item.Level;
						item.Height = rowHeight;
						item.SetDirty(true);
						// update all day panel  height if required
						int allDayHeight = cells.LevelCount*rowHeight+10;
						if( allDayHeight > headerPanel.Height )
							ApplyRowHeights(Rows[2].Height,allDayHeight);
					}
				}
			}
		}

		/// <summary>
		/// Positions time-slot elements: vertical position from the covered slots plus minute
		/// fractions, width shared among overlap levels. The loop keeps the first non-zero slot
		/// width it meets.
		/// </summary>
		void ArrangeTimeSlotItems( Dictionary<Appointment, CellGroup> controlsDictionary )
		{
			if ( Bounds.Height == 0 )
				return;
			
			// Layout new items
			int width = 0;
			foreach (TimeCell slot in m_DaySlotsStorage.Values)
			{
				// get normal container width
				if( width == 0 )
					width = slot.Width;
			}
			
			int adjustments = 0;

			// Horizontal margin by slot width: for example, width 100 loses 10 pixels, width 30
			// loses 6, width 15 loses 2, and anything narrower loses nothing.
			if (width > 40)
				adjustments = 5*2; // both left and right margins
			else if (width > 25)
				adjustments = 6;
			else if (width > 10)
				adjustments = 2;

			width -= adjustments;

			double slotMinutes = SlotDuration.TotalMinutes;
			bool rtl = this.RightToLeft; // perf optimization

			// Layout by list order - engine may set different order from storage list order
			foreach( AppointmentElement item in m_AppointmentItems )
			{
				Appointment appt = item.Appointment;
				if( controlsDictionary.ContainsKey( appt ))// bypass controls that belong move to another dictionary
				{
					TimeCell currentLeft = null;
					TimeCell currentRight = null;
					CellGroup slots = controlsDictionary[ appt ];
					foreach( TimeCell slot in slots )
					{
						if( slot.ContainsItem( item ) )
						{
							if( currentLeft == null )
								currentLeft = slot;
							currentRight = slot;
						}
						else if( currentLeft != null )
							break;
					}
					if ( currentLeft != null )
					{
						int top = currentLeft.Parent.Top;
						int bottom = currentRight.Parent.Top + currentRight.Parent.Height;

						item.Top = top;
						// Adds the start's offset into its first slot. With 20-pixel, 30-minute
						// slots, a start at 9:10 in the 9:00 slot adds (int)(20 × 10 / 30) = 6.
						if (appt.Start > currentLeft.StartTime)
						{
							item.Top += (int)(currentLeft.Height * (appt.Start.TimeOfDay.TotalMinutes - currentLeft.StartTime.TimeOfDay.TotalMinutes) / slotMinutes);
						}
						int height;
						// An end at or past the last slot's end runs to that slot's bottom.
						// Otherwise the height stops partway into the last slot, using the same
						// proportion as the top.
						if (appt.End >= currentRight.EndTime)
						{
							height = bottom - item.Top;
						}
						else
						{
							height = currentRight.Parent.Top - item.Top + (int)(currentRight.Height * (appt.End.TimeOfDay.TotalMinutes - currentRight.StartTime.TimeOfDay.TotalMinutes) / slotMinutes);
						}

						// Short elements are raised to the slot-context minimum and, if that
						// pushes them past the panel's bottom, moved up to end there.
						if (height < m_SlotContext.GetSlotWidth())
						{
							height = m_SlotContext.GetSlotWidth();
							if (item.Top + height > m_AppointmentsPanel.Bounds.Height)
							{
								item.Top = m_AppointmentsPanel.Bounds.Height - height;
							}
						}
						item.Height = height;
						
						// For example, width 90 and 2 levels gives 45 each, and level 1 starts 45
						// pixels right of the first slot.
						int widthLevel = width / slots.LevelCount;
						item.Left = ( currentLeft.Left + widthLevel * item.Level );
						if (rtl)
							item.Left += adjustments;
						item.Width = widthLevel;
					}
				}
			}
		}


		//________________________________________________________________________________________

		internal override void OnLayoutChanged( bool refreshStyle )
		{
			// Clears every column's busy marks after the base layout change. LayoutAppointments
			// repaints them afterwards through MarkBusySlots.
			base.OnLayoutChanged( refreshStyle );

			for( int i = 0; i < m_DayCount; i++ )
				ResetSlotStatuses( i );
		}

		internal override void ClearSelection()
		{
			// Deselects the day headers and then the cells tracked in m_SelectedCells.
			SelectAllDayArea( false );
			ResetSelection();
		}

		protected override void AddAppointmentElement(AppointmentElement item)
		{
			// Takes the element out of the header first, so the base adds it without it also
			// staying in the header.
			if (m_ShowAllDay)
			{
				headerPanel.RemoveElement(item);
			}
			base.AddAppointmentElement(item);
		}

		protected override bool CanShowAppointment( Appointment appt, DateTime dayDate )
		{
			// Without an all-day area, all-day and day-long appointments have nowhere to appear,
			// so they are rejected before the base check.
			if( !m_ShowAllDay )
			{
				if( appt.AllDayEvent || appt.Duration >= TimeSpan.FromDays(1) )
					return false;
			}
			return base.CanShowAppointment( appt, dayDate );
		}

		/// <summary>
		/// Returns null when the start date is not shown (after refreshing the day headers), when
		/// the appointment cannot be shown, or when a multi-day appointment already has an element.
		/// Multi-day means at least 24 hours. Each created element triggers a full
		/// LayoutAppointments.
		/// </summary>
		internal override AppointmentElement CreateAppointmentItem(Appointment appt, DateTime start, DateTime end)
		{
			if( !m_DayDates.Contains( start.Date ) )
			{
				UpdateDayHeaders();
				return null;
			}
			if (!CanShowAppointment(appt, start.Date))
				return null;

			AppointmentElement result = null;

			bool isMultiDay = appt.Duration >= TimeSpan.FromHours(24);

			if (isMultiDay && ContainsAppointment(appt))
				return null;

			result = new AppointmentElement(m_SchedulePanel, appt, isMultiDay, isMultiDay, isMultiDay, start, end);
			m_AppointmentItems.Add(result);
			
			LayoutAppointments();

			return result;
		}

		internal override void LayoutAppointments()
		{
			// Layout is skipped while the schedule panel is updating.
			if( m_SchedulePanel.IsUpdating() )
				return;
			// Also resets all slot statuses through this class's override.
			OnLayoutChanged( false );
			Dictionary<Appointment, CellGroup> controlList;

			foreach( AppointmentElement item in m_AppointmentItems )
			{
				DateTime itemStart = item.StartTime.Date;
				// Elements are matched by start date only. A start outside the shown days hides
				// the element.
				if( m_DayDates.IndexOf( itemStart ) < 0 )
				{
					item.Visible = false;// hide, item is scrolled away
					continue;
				}
				item.Visible = true;

				// Header elements are removed from both panels before being added to the header,
				// so they end up in the header only. Without an all-day area they are not moved.
				if( item.ShowAtHeader )
				{
					if( m_ShowAllDay )
					{
						m_AppointmentsPanel.RemoveElement( item );
						headerPanel.RemoveElement( item );
						headerPanel.AddElement( item );
					}
				}
				else
				{
					if( m_ShowAllDay )
						headerPanel.RemoveElement( item );
					m_AppointmentsPanel.AddElement( item );
				}
			}

			// process all day area with all day items
			if( m_ShowAllDay )
			{
				// With no header storage there is nothing to group; the return also skips the
				// time-slot pass below.
				if( m_AllDayAppointmentItemStorage == null )
					return;
				Dictionary<Appointment, CellGroup> headerList = new Dictionary<Appointment, CellGroup>();
				CellGroup.Fill( this, CellKind.Header, ref m_AllDayAppointmentItemStorage, ref headerList );
				ArrangeAllDayItems( headerList );
			}

			// process work time area
			controlList = new Dictionary<Appointment, CellGroup>();
			// Fill groups the stored slots per appointment. The storage goes in by ref.
			CellGroup.Fill( this, CellKind.TimeSlot, ref m_DaySlotsStorage, ref controlList );
			ArrangeTimeSlotItems( controlList );
			
			// mark the slots that appointments cover
			for( int i = 0; i < m_DayCount; i++ )
				MarkBusySlots( i );
			UpdateDayHeaders();

			// Marks the whole view for repaint after items and slots change.
			SetDirty( true );
		}

		internal override void MoveAppointment(AppointmentElement item)
		{
			Appointment appt = item.Appointment;
			// An element that can no longer be shown, for example after becoming all-day while
			// there is no all-day area, is deleted instead of moved.
			if( !CanShowAppointment( appt, item.StartTime.Date ) )
			{
				DeleteAppointmentItem( item );
				return;
			}
			// The header flag is refreshed before the base move, so the next layout puts the
			// element in the right panel.
			item.ShowAtHeader = appt.IsAllDayOrMultiDay;
			base.MoveAppointment( item );
		}

		/// <summary>
		/// Steps through the selected interval by SlotDuration and selects the matching cell in
		/// each shown column. For example, 9:00–10:00 with 30-minute slots selects the 9:00 and
		/// 9:30 cells. Days not shown, times not on a slot boundary and the final boundary are
		/// skipped.
		/// </summary>
		void SelectTimeSlotArea()
		{
			DateTime begin = ScheduleControl.SelectedInterval.Start;
			DateTime end = ScheduleControl.SelectedInterval.End;
			int rowsCountMinusOne = m_SlotContext.GetDates().Count - 1;

			for( ; begin < end; begin = begin.Add( SlotDuration ) )
			{
				int day = m_DayDates.IndexOf( begin.Date );
				if( day < 0 )
					continue;

				List<DateTime> times = m_SlotContext.GetDates();
				// The row is found by an exact match of the time of day against the slot context's
				// boundaries.
				int row = times.IndexOf( times[0].Date.Add( begin.TimeOfDay ) );
				if( row < 0 || row >= rowsCountMinusOne )
					continue;
				TimeCell slot = m_TimeSlotsPanel[ row, day ].Element 
					as TimeCell;
				if( slot != null )
				{
					slot.Selected = true;
					m_SelectedCells.Add( slot );
				}
			}
		}

		/// <summary>
		/// Marks each day header selected when its start lies inside the selected interval. Passing
		/// false deselects them all. Without an all-day area it does nothing.
		/// </summary>
		void SelectAllDayArea( bool selected )
		{
			if( m_ShowAllDay )
			{
				DateTime begin = ScheduleControl.SelectedInterval.Start;
				DateTime end = ScheduleControl.SelectedInterval.End;

				for( int i = 0; i < m_DayCount; i++ )
				{
					DayCell header = (DayCell)(m_DaySlotsElementsPanel[0,i].Element);
					header.Selected = ( selected &&
						header.StartTime >= begin &&
						header.StartTime < end);
				}
			}
		}

		/// <summary>
		/// A time on a shown day comes back unchanged. Otherwise it moves to the first shown day
		/// after it (forward) or the last shown day before it (backward), keeping the time of day.
		/// If no such day exists, dt is returned as is.
		/// </summary>
		DateTime GetValidDateTime(DateTime dt, bool ltr)
		{
			// is it visible now?
			if (m_DayDates.Contains(dt.Date))
				return dt;

			// scroll to visible position
			else
			{
				if (ltr)
				{
					for (int i = 0; i < m_DayDates.Count; i++)
					{
						if (dt.Date < m_DayDates[i])
							return m_DayDates[i].Add(dt.TimeOfDay);
					}
				}
				else
				{
					for (int i = m_DayDates.Count - 1; i >= 0; i--)
					{
						if (dt.Date > m_DayDates[i])
							return m_DayDates[i].Add(dt.TimeOfDay);
					}
				}
			}
			return dt;
		}

		// we need to scroll the entire calendar row, not exceed one row.
		bool ScrollIntoRange(DateTime dt)
		{
			// Returns true only when dt's date is already shown. Otherwise it pages the view and
			// returns false, or returns false without paging when dt or the new page lies outside
			// the locale's range.
			if( dt >= LocaleSettings.LastTime || dt < LocaleSettings.FirstDate )
				return false;
			DateTime selectionDate = dt.Date;
			if (selectionDate < m_DayDates[0] )
			{
				DateTime newDate = m_DayDates[0];
				// Steps a whole row back: the number of shown days in Day mode,
				// otherwise 7.
				selectionDate = newDate.AddDays( (((GroupedScheduleView)m_SchedulePanel).GetViewMode() == GroupedScheduleView.ViewMode.Day)? -m_DayDates.Count : -7);
				DateTime newEnd = selectionDate.AddDays( m_DayDates.Count );
				// Refuses to page back when the new page would end before FirstDate. For example,
				// 7 shown days stepping back 7 gives an end equal to the old first day.
				if( ( newEnd.Subtract( SlotDuration ) < LocaleSettings.FirstDate ))
					return false;
			}
			else if (selectionDate > m_DayDates[m_DayDates.Count-1])
			{
				DateTime newDate = m_DayDates[0];
				selectionDate = newDate.AddDays( (((GroupedScheduleView)m_SchedulePanel).GetViewMode() == GroupedScheduleView.ViewMode.Day)? m_DayDates.Count : 7 );
				if( (selectionDate > LocaleSettings.LastDate ) )
					return false;
			}
			else
				return true;

			// scroll hidden part into visible position
			if( m_SelectedCells.Count == 0 )
				ScheduleControl.SetSelectionInterval( dt, dt.AddDays(1) );
			else
				ScheduleControl.SetSelectionInterval( dt, dt.Add( SlotDuration ) );
			// The selection is set to one day when no slots are selected, otherwise to one slot,
			// and then the panel is paged so that selectionDate is the new first day.
			m_SchedulePanel.NavigateToDate( selectionDate, false );
			return false;
		}

		//___________________________________________________________________________________________

		internal override void NavigateToDate( DateTime date, bool ltr )
		{
			// Acts only when the date is already visible. The paging case has already been handled
			// inside ScrollIntoRange.
			if (ScrollIntoRange(date))
			{
				date = GetValidDateTime(date, ltr);
				// With no slots selected, a midnight date keeps a whole-day header selection
				// instead of switching to slots.
				if( m_SelectedCells.Count == 0 && date == date.Date )
				{
					ScheduleControl.SetSelectionInterval( date, date.AddDays(1) );
					SelectAllDayArea( true );
					return;
				}
				SelectAllDayArea( false );
				ScheduleControl.SetSelectionInterval( date, date.Add( SlotDuration ) );
				ResetSelection();
				SelectTimeSlotArea();
			}
		}

		/// <summary>
		/// Ignores cells outside the locale's range. Shift extends the selection only when the
		/// clicked cell's kind matches the current selection: a header while no slots are selected,
		/// or a slot while slots are selected.
		/// </summary>
		internal override void HandleCellMouseDown( ViewCell cell, MouseButtons button )
		{
			if( cell == null )
				return;
			bool isHeader = cell is DayCell;
			bool slotsSelected = m_SelectedCells.Count > 0;
			DateTime start = cell.StartTime;
			DateTime end = cell.EndTime;
			if( end > LocaleSettings.FirstDate && start < LocaleSettings.LastTime )
			{
				ResetSelection();
				if( Control.ModifierKeys == Keys.Shift &&
					( !slotsSelected && isHeader || slotsSelected && !isHeader ) )
				{
					// Extends to the cell's end when it lies at or after the anchor, and to its
					// start otherwise.
					if( start >= ScheduleControl.CurrentDate )
						ScheduleControl.SelectionEnd = end;
					else
						ScheduleControl.SelectionEnd = start;
				}
				else if( button == MouseButtons.Left )
				{
					ScheduleControl.SetSelectionInterval( start, cell.EndTime );
				}
				else if( button == MouseButtons.Right )
				{
					// A right click keeps the current selection when clicked inside it, so a
					// context menu can act on it. It re-selects when clicked outside or when
					// moving from header to slot.
					if( !ScheduleControl.SelectedInterval.Contains( start ) || !slotsSelected && !isHeader )
						ScheduleControl.SetSelectionInterval( start, cell.EndTime );
				}
				// Headers and slots are never both marked: header clicks select headers, and slot
				// clicks deselect them and mark the slots.
				SelectAllDayArea( isHeader );
				if( !isHeader )
					SelectTimeSlotArea();
			}
		}

		/// <summary>
		/// The selection end follows the released cell relative to the anchor, so a drag from
		/// mouse-down to mouse-up selects the range.
		/// </summary>
		internal override void HandleCellMouseUp( ViewCell cell, MouseButtons button )
		{
			if( cell == null )
				return;
			bool isHeader = cell is DayCell;
			DateTime start = cell.StartTime;
			DateTime end = cell.EndTime;
			if( end > LocaleSettings.FirstDate && start < LocaleSettings.LastTime )
			{
				ResetSelection();
				if( start >= ScheduleControl.CurrentDate )
					ScheduleControl.SelectionEnd = end;
				else
					ScheduleControl.SelectionEnd = start;
				SelectAllDayArea( isHeader );
				if( !isHeader )
					SelectTimeSlotArea();
			}
		}

		/// <summary>
		/// Turns the key into a time delta. Left and Right move by a day (mirrored in right-to-left
		/// layout), Up and Down move by a slot or switch between the header and the first slot, and
		/// PageUp and PageDown move by a screen of rows. Home, End and other keys return without
		/// marking the event handled.
		/// </summary>
		public override void OnKeyDown(KeyEventArgs e)
		{
			TimeSpan delta = TimeSpan.Zero;
			DateTime start = ScheduleControl.CurrentDate;
			TimeSpan daytime = start.TimeOfDay;

			switch (e.KeyCode)
			{
				case Keys.Left:
				{
					delta = RightToLeft ? TimeSpan.FromDays(1) : TimeSpan.FromDays(-1);
				}
					break;
				case Keys.Right:
				{
					delta = RightToLeft ? TimeSpan.FromDays(-1) : TimeSpan.FromDays(1);
				}
					break;
				case Keys.Up:
				{
					if (m_SelectedCells.Count > 0)
					{
						// Up from the first slot leaves the slots and selects the whole day in the
						// header.
						if (daytime == m_SlotContext.FirstDate().TimeOfDay) // first slot
						{
							ResetSelection();
							DateTime selectionStart = start.Date;
							ScheduleControl.SetSelectionInterval( 
								selectionStart, selectionStart.AddDays(1) );
							SelectAllDayArea( true );
						}
						else // change from time slot selection
							delta = SlotDuration.Negate();
					}
				}
					break;
				case Keys.Down:
				{
					// Down from a header selection enters the day's first slot.
					if (m_SelectedCells.Count == 0)
					{
						SelectAllDayArea( false);
						DateTime selectionStart = start.Date;
						selectionStart = selectionStart.Add( m_SlotContext.FirstDate().TimeOfDay );
						ScheduleControl.SetSelectionInterval( selectionStart, selectionStart.Add( SlotDuration ) );
						SelectTimeSlotArea();
					}
					else
						delta = SlotDuration;
				}
					break;
				case Keys.PageDown:
				{
					// Moves by the number of visible rows, but no further than the last slot's
					// start (the second-to-last boundary). For example, 400 pixels / 20 = 20 rows
					// × 30 minutes = 600 minutes, reduced to the remaining time.
					if (daytime < m_SlotContext.LastDate() - m_SlotContext.FirstDate().Date )
					{
						int pageRows = m_TimeContext.Bounds.Height/m_SchedulePanel.SlotRowHeight;
						double pageMinutes = SlotDuration.TotalMinutes*pageRows;
						List<DateTime> slots = m_SlotContext.GetDates();
						delta = TimeSpan.FromMinutes( Math.Min (pageMinutes, slots[ slots.Count-2].TimeOfDay.TotalMinutes - daytime.TotalMinutes ) );
					}
				}
					break;
				case Keys.PageUp:
				{
					// Up by a page only from a slot selection, no further back than the first
					// slot.
					if (m_SelectedCells.Count > 0 && 
						daytime >= m_SlotContext.FirstDate().TimeOfDay)
					{
						int pageRows = m_TimeContext.Bounds.Height/m_SchedulePanel.SlotRowHeight;
						double pageMinutes = SlotDuration.TotalMinutes*pageRows;
						delta = TimeSpan.FromMinutes( Math.Min (pageMinutes, daytime.TotalMinutes - m_SlotContext.FirstDate().TimeOfDay.TotalMinutes) ).Negate();
					}
				}
					break;
				case Keys.End:
				case Keys.Home:
					return;
				default:
					return;
			}

			// movement requires selection adjustment
			if (delta.Ticks != 0)
			{
				// The sign of the delta gives the direction used to pull targets onto a shown day.
				bool ltr = delta.Ticks > 0;
				if ((Control.ModifierKeys & Keys.Shift) != 0)
				{
					DateTime newDate = ScheduleControl.SelectionEnd.Add(delta);
					// A whole-day step landing at midnight is checked against the previous day,
					// because the end is exclusive. An end at Thursday 0:00 covers Wednesday.
					DateTime firstSelectionDate = ((delta.TotalDays >= 1) &&
						newDate.TimeOfDay.Ticks == 0) ? newDate.AddDays(-1) : newDate;

					// precondition that assumes selection shrank in shortest 1 day length
					if (ScrollIntoRange(firstSelectionDate))
					{
						
						newDate = GetValidDateTime(newDate, ltr);
						
						bool isApptSelected = m_SelectedCells.Count > 0;
						TimeSpan slotDuration = isApptSelected ? SlotDuration : TimeSpan.FromDays(1);
						ResetSelection();

						// If the new end would collapse onto the anchor, it is pushed one unit (a
						// slot or a day) in the direction of travel, so the selection never
						// becomes empty.
						if (newDate != start)
						{
							ScheduleControl.SelectionEnd = newDate;
						}
						else
						{
							if (ltr)
								ScheduleControl.SelectionEnd = newDate.Add(slotDuration);
							else
								ScheduleControl.SelectionEnd = newDate.Add(slotDuration.Negate());
						}
						if( isApptSelected )
							SelectTimeSlotArea();
						else
							SelectAllDayArea( true );
					}
				}
				else
				{
					NavigateToDate( start.Add(delta), ltr );
				}
			}
			// Marked handled even when the delta is zero, as at the first slot or when PageDown is
			// already at the end.
			e.Handled = true;
			m_SchedulePanel.SetFocusDate( null );
		}

		/// <summary>
		/// Keeps only the time of day and applies it to the current date, or to the first shown day
		/// when the current date is not visible. The base class then finds the cell.
		/// </summary>
		internal override ViewCell GetCellAtTime(DateTime value)
		{
			TimeSpan timeOfDay = value.TimeOfDay;
			if( timeOfDay.TotalMinutes >= 0 )
			{
				MisaVia schedule = m_SchedulePanel.GetSchedule();
				DateTime currentDate = schedule.CurrentDate.Date;
				if( !m_DayDates.Contains( currentDate ) )
					currentDate = m_DayDates[0];
				// A MinValue date falls back to the first selected date when there is one.
				if( currentDate == DateTime.MinValue && 
					schedule.SelectedDates.Length > 0 )
					currentDate = schedule.SelectedDates[ 0 ];
				if( currentDate != DateTime.MinValue )
					currentDate = currentDate.Add( timeOfDay );
				return base.GetCellAtTime( currentDate );
			}
			return null;
		}

		void OnTimeContextScrollPositionChanged(object sender, EventArgs e)
		{
			// Reports the time area's vertical offset to the schedule panel.
			m_SchedulePanel.OnScrollChanged( m_TimeContext.ScrollPosition.Y );
		}

		/// <summary>
		/// Passes the header panel's vertical offset to the grouped view.
		/// </summary>
		void OnDaySlotsPanelScrollPositionChanged(object sender, EventArgs e)
		{
			((GroupedScheduleView)m_SchedulePanel).SetScrollOffset( m_DaySlotsPanel.ScrollPosition.Y );
		}

		//___________________________________________________________________________________________

		internal override void ScrollToDate( DateTime time )
		{
			// Only the time of day matters here: it is moved onto the first shown day so the base
			// scrolls vertically.
			base.ScrollToDate( m_DayDates[0].Add( time.TimeOfDay ) );
		}

		internal void SetHeaderScrollPosition( Point point )
		{
			// Scrolls the header strip, used to keep it in step with the grouped view.
			m_DaySlotsPanel.ScrollPosition = point;
		}

		internal void ScrollAppointmentIntoView(AppointmentElement item)
		{
			// Scrolls the header strip until the element is visible.
			m_DaySlotsPanel.ScrollIntoView( item );
		}

		internal void SetBottomScrollY( int y )
		{
			// Scrolls the time area vertically, keeping the horizontal offset at 0.
			m_TimeContext.ScrollPosition = new Point ( 0, y );
		}

		// calculates size of rows
		internal void ResizeRows( int slotsHeight )
		{
			// Row 3 takes whatever height the parent has left. For example, 600 − 30 − 20 − 60 =
			// 490. The slot grid is at least that tall, so it fills the area even with few slots.
			int areaHeight = Parent.Height - Rows[0].Height-Rows[1].Height-Rows[2].Height;
			Rows[3].Height = areaHeight;
			m_TimeSlotsPanel.Height = Math.Max( slotsHeight, areaHeight );
		}

		// calculates size of columns
		internal void ResizeColumns( int width )
		{
			// For example, width 800 with side columns 50 and 17 gives 733 for both panels and
			// column 1.
			headerPanel.Width = 
				m_AppointmentsPanel.Width = width - Columns[0].Width-Columns[2].Width;
			Columns[1].Width = headerPanel.Width;
		}

		internal int MeasureMaxCellHeight( int defaultHeight)
		{
			// Makes every day cell recompute its size and returns the largest height, or
			// defaultHeight when none is larger. This class creates the storage only when
			// m_ShowAllDay is true.
			foreach (DayCell cell in m_AllDayAppointmentItemStorage.Values)
			{
				cell.OnControlChanged();
				if( cell.Height > defaultHeight )
					defaultHeight = cell.Height;
			}
			return defaultHeight;
		}
		
		internal void ApplyRowHeights(int areaHeight, int contentHeight)
		{
			Rows[2].Height = areaHeight;
			// Row 2 is the visible header area, while the header panels get the possibly taller
			// scrolled content height.
			headerPanel.Height = m_DaySlotsElementsPanel.Height = contentHeight;
		}

		internal override Element HitTestElement( Point pt )
		{
			// Converts the point into header content coordinates and walks up from the hit element
			// to the nearest ViewCell, so clicks on appointment parts resolve to their cell.
			Point headerPoint = new Point(
				pt.X - Left -m_DaySlotsPanel.Left, 
				pt.Y - m_DaySlotsPanel.Parent.Top - 
				m_DaySlotsPanel.ScrollPosition.Y );
			for( Element el = m_DaySlotsElementsPanel.HitTest( headerPoint ); el != null; el = el.Parent )
				if( el is ViewCell )
					return el;
			if( pt.Y < m_TimeContext.Parent.Top )
				return null; // above the time area its hidden slots don't count
			// Points in the time area are shifted by its position and scroll offset before testing
			// the children.
			Point slotPoint = new Point(
				pt.X - Left - m_TimeContext.Left, 
				pt.Y - m_TimeContext.Parent.Top - 
				m_TimeContext.ScrollPosition.Y );
			return HitTestChildren( slotPoint );
		}
	}
}
