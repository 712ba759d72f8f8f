/*
 * Builds the horizontal header of the timeline view as a three-row scrolling panel. The rows are
 * an hour ruler layered over day separators, a thin minute tick row, and one labelled cell per
 * visible day. OnCultureChanged derives the styles, slot width and row heights, and the
 * constructor creates one column per slot and one per day. SetContentSize divides the width among
 * day columns. RefreshLayout writes labels for visible columns, positions the current-time marker
 * and keeps day labels visible while scrolled. GetDateAtPoint and GetAdjacentDate map positions
 * and dates back to slot start times.
 */
namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// Describes the header of a timeline schedule view using time as primary dimension.
	/// </summary>
	internal class TimelineHeader : ScheduleViewBase
	{
		/**
		 * Fields
		 */
		private int rulerHeight; // Height of the timelien ruler
		/// <summary>
		/// Set in OnCultureChanged; both ruler heights are 0 when slots last a whole day.
		/// </summary>
		private int minuteRulerHeight; // Buttom ruler (the one with the minutse)
		/// <summary>
		/// Height of the day row, measured from day text.
		/// </summary>
		private int timelineHeight; // Height of the timeline

		/// <summary>
		/// The hour, minute, day and day separator stacks.
		/// </summary>
		private GridTable hourStack;
		/// <summary>
		/// The hour and minute stacks have one column per slot and share column indexes.
		/// </summary>
		private GridTable minuteStack;
		/// <summary>
		/// Day and separator stacks have one column per visible day, sized together by
		/// SetContentSize.
		/// </summary>
		private GridTable dayStack;
		private GridTable daySeparatorStack;

		/// <summary>
		/// gets/sets the time ruler style
		/// </summary>
		private C1.Framework.Style hourStyle;
		/// <summary>
		/// Styles derived in OnCultureChanged: hourStyle for slots starting on the hour, dayStyle
		/// for day cells, and the text styles for the labels inside them.
		/// </summary>
		private C1.Framework.Style dayStyle;
		private C1.Framework.Style dayTextStyle;
		private C1.Framework.Style minuteTextStyle;

		/**
		 * C'tor.
		 */
		///<summary>
        /// Initializes a new instance of the <see cref="TimelineHeader"></see> class.
        ///</summary>
        ///<param name="obParent">Scheduler view</param>
        ///<param name="obTimes">Time collection</param>
        ///<param name="blnShowTimeLine">If time line is shown</param>
		internal TimelineHeader(TimeLineView2 obParent, System.Collections.Generic.List<System.DateTime> obTimes, bool blnShowTimeLine)
			: base(obParent,
			obTimes, 1, 3, blnShowTimeLine)
		{
			// Default
			base.Columns[0].Width = 10;

			#region Base
			// Style
			C1.Framework.Style obBaseStyle = scheduleControl.GetStyles().TimeLine.Clone();

			// The element in cell [0,1] keeps only a 2 px right and 1 px bottom border, with its
			// background cleared.
			obBaseStyle.Border = new C1.Framework.Thickness(0, 0, 2, 1);
			obBaseStyle.BackColor = System.Drawing.Color.Transparent;
			obBaseStyle.GradientMode = C1.Framework.GradientMode.None;
			obBaseStyle.BackImage = null;

			base[0, 1].Element = new C1.Framework.Element(obBaseStyle);
			#endregion

			// Initialize grid panel
			headerPanel = new C1.Framework.GridPanel(3, 1);

			// Create 1 row stack
			hourStack = new GridTable(1, obTimes.Count - 1);

			// The hour row's top padding comes from the TimeLineRuler style.
			hourStack.Height = rulerHeight;
			hourStack.Style = new C1.Framework.Style();
			hourStack.Style.Padding = new C1.Framework.Thickness(0, obParent.GetStyles().TimeLineRuler.Padding.Top, 0, 0);

			// Create 1 row stack
			minuteStack = new GridTable(1, obTimes.Count - 1);

			minuteStack.Height = minuteRulerHeight;

			// One day column per day reported by the host.
			dayStack = new GridTable(1, host.GetDayCount());
			dayStack.Height = timelineHeight;
			daySeparatorStack = new GridTable(1, host.GetDayCount());
			// The separator stack and the hour stack share the first row's cell so the day
			// separators line up under the hour ruler.
			C1.Framework.BasePanel obBase = new C1.Framework.BasePanel();
			obBase.Children.Add(daySeparatorStack);
			obBase.Children.Add(hourStack);

			headerPanel[0, 0].Element = obBase;
			headerPanel[1, 0].Element = minuteStack;
			headerPanel[2, 0].Element = dayStack;

			scrollPanel.Style = scheduleControl.GetStyles().TimeLineRuler.Clone();
			scrollPanel.Style.Border = new C1.Framework.Thickness(0);
			scrollPanel.Style.Padding = new C1.Framework.Thickness(0);

			// The scroll and header panels take the header's full height.
			scrollPanel.Height = headerPanel.Height = base.Height;

			scrollPanel.ContentElement = headerPanel;
			base[0, 2].Element = scrollPanel;

			// Build
			for (int intCpt = 0; intCpt < (obTimes.Count - 1); intCpt++)
			{
				// Slots that start on the hour get the bordered hour style.
				C1.Framework.Style obHourStyle = obTimes[intCpt].TimeOfDay.Minutes % 60 == 0 ? hourStyle : primaryStyle;
				C1.Framework.Style obMinuteStyle = secondaryStyle;

				if (intCpt > 0)
				{
					// The first slot of a new date gets a 2 px left border on both cells; the
					// styles are cloned so the shared ones stay unchanged.
					if (obTimes[intCpt - 1].Date != obTimes[intCpt].Date)
					{
						obHourStyle = obHourStyle.Clone();
						obMinuteStyle = secondaryStyle.Clone();

						obHourStyle.Border = new C1.Framework.Thickness(2, obHourStyle.Border.Top, obHourStyle.Border.Right, obHourStyle.Border.Bottom);
						obMinuteStyle.Border = new C1.Framework.Thickness(2, obMinuteStyle.Border.Top, obMinuteStyle.Border.Right, obMinuteStyle.Border.Bottom);
					}
				}

				// Create hour line
				C1.Framework.GridPanel obSubPanel = new C1.Framework.GridPanel(obHourStyle, 1, 2);

				// Each hour cell holds two labels: the hour text on the left and the minute or
				// AM/PM text on the right.
				obSubPanel[0, 0].Element = new C1.Framework.TextElement(primaryStyle);
				obSubPanel[0, 1].Element = new C1.Framework.TextElement(minuteTextStyle);
				hourStack[0, intCpt].Element = obSubPanel;

				// Create minutes
				minuteStack[0, intCpt].Element = new C1.Framework.BasePanel(obMinuteStyle);
			}

			// Create the base
			C1.Framework.BasePanel obSubBase = new C1.Framework.BasePanel(dayStyle);
			// Day labels use the TimeLine format in the calendar's culture.
			string strFormat = scheduleControl.GetStyles().TimeLine.Format;

			obSubBase.Children.Add(new C1.Framework.TextElement(dayTextStyle, host.VisibleDays[0].ToString(strFormat, calendarInfo.CultureInfo)));

			dayStack[0, 0].Element = obSubBase;

			// The first day uses plain dayStyle; later days and their separators get a 2 px left
			// border, and the separators have no top or bottom border.
			var obSeparatorStyle = dayStyle.Clone();
			var obDayStyle = dayStyle.Clone();

			obSeparatorStyle.Border = new C1.Framework.Thickness(2, 0, obSeparatorStyle.Border.Right, 0);
			obDayStyle.Border = new C1.Framework.Thickness(2, obDayStyle.Border.Top, obDayStyle.Border.Right, obDayStyle.Border.Bottom);

			// Create bottom cells
			for (int intCpt = 1; intCpt < this.dayStack.Columns.Count; intCpt++)
			{
				// Column 0 of the separator stack has no element, since no separator precedes the
				// first day.
				daySeparatorStack[0, intCpt].Element = new C1.Framework.Element(obSeparatorStyle);

				obSubBase = new C1.Framework.BasePanel(obDayStyle);
				obSubBase.Children.Add(new C1.Framework.TextElement(dayTextStyle, host.VisibleDays[intCpt].ToString(strFormat, calendarInfo.CultureInfo)));

				dayStack[0, intCpt].Element = obSubBase;
			}

			// Build
			RefreshLayout();
		}

		/// <summary>
        /// Lays out the inner elements.
        /// </summary>
		internal override void RefreshLayout()
		{
			// Get the time line bounds
			System.Drawing.Rectangle obViewBounds = scheduleControl.GetBounds(scrollPanel);

			// Before the scroll panel has been laid out its width is 0, and nothing is updated.
			if (obViewBounds.Width == 0)
			{
				// We still didn't compute it yest, skip
				return;
			}

			// Get the pattern
			string strPattern = Utils.ParseTimeFormatIntoTimePattern(scheduleControl.GetStyles().TimeLineRuler.Format, calendarInfo.CultureInfo);

			// Until the first label is written, every column uses the pattern, so the first
			// visible column is labelled even mid-hour.
			bool blnIsFirst = false; // We don't wanna use IF ind the loop

			// The previous time is reset to 00:00 at each date change, so the AM/PM gap test
			// restarts per day.
			System.DateTime obPreviousDt = dates[0].Date;
			System.TimeSpan obPreviousTs = new System.TimeSpan();
			int intColCpt;

			for (intColCpt = 0; intColCpt < minuteStack.Columns.Count; intColCpt++)
			{
				// Change of day
				if (dates[intColCpt].Date != obPreviousDt)
				{
					obPreviousTs = new System.TimeSpan();
					obPreviousDt = dates[intColCpt].Date;
				}

				// Detect if it's noon
				System.TimeSpan obTs = dates[intColCpt].TimeOfDay;
				C1.Framework.GridPanel obHeaderPanel = (C1.Framework.GridPanel)hourStack[0, intColCpt].Element;

				// Both strings stay empty for columns that are off screen or not on the hour after
				// the first label.
				string strTop = "";
				string strBottom = "";

				// Get pattern
				string strCurrentPattern = !blnIsFirst || ((obTs.Minutes % 60) == 0) ? strPattern : "";

				// AM/PM
				bool blnNeedAMPM = !string.IsNullOrEmpty(amDesignator) && strCurrentPattern.EndsWith("t");

				// An empty pattern leaves the column blank; the pattern is empty only for non-hour
				// columns after the first label.
				if (!string.IsNullOrEmpty(strCurrentPattern))
				{
					// Get the cell
					System.Drawing.Rectangle obRectCell = scheduleControl.GetBounds(obHeaderPanel);

					obRectCell.Intersect(obViewBounds);

					// The clipped cell must be at least 11 px in each dimension.
					if (obRectCell.Width > 10 && obRectCell.Height > 10)
					{
						// Apply format
						strTop = FormatHour(obTs, strCurrentPattern, blnNeedAMPM).ToLower();
						strBottom = FormatMinute(obTs, strCurrentPattern, blnNeedAMPM).ToLower();

						// First
						if (!blnIsFirst)
						{
							blnIsFirst = true;

							if (blnNeedAMPM)
							{
								// The first labelled column shows the designator in the lower
								// text, chosen by whether the time is before 12:00.
								strBottom = (obTs.TotalHours < 12 ? amDesignator : pmDesignator).ToLower();
							}
						}

						// Between noon
						if (blnNeedAMPM && obTs.Subtract(obPreviousTs) > calendarInfo.TimeScale)
						{
							// A gap larger than the time scale since the previous column also
							// shows the designator.
							strBottom = (obTs.TotalHours < 12 ? amDesignator : pmDesignator).ToLower();
						}
					}
				}

				// Set previous
				obPreviousTs = obTs;
				((C1.Framework.TextElement)obHeaderPanel[0, 0].Element).Text = strTop;
				((C1.Framework.TextElement)obHeaderPanel[0, 1].Element).Text = strBottom;
			}

			// Scroll state is read once and shared by the marker and day-label placement below.
			int intScrollX = scrollPanel.ScrollPosition.X;
			int intContentWidth = scrollPanel.ContentElement.ContentBounds.Width;
			int intTimeLineWidth = scrollPanel.ContentBounds.Width;

			// Current time
			if (currentTimeMarker != null)
			{
				currentTimeMarker.Visible = false;

				// Uses the full local date and time, so the marker appears only when the current
				// moment lies within the displayed range.
				System.DateTime obNow = System.DateTime.UtcNow.ToLocalTime();

				if (obNow >= FirstDate() && obNow < LastDate())
				{
					int intIndex = dates.BinarySearch(obNow);

					if (intIndex < 0)
					{
						// The complement minus one gives the slot that starts before now.
						intIndex = ~intIndex - 1;
					}

					if (intIndex >= 0 && dates[intIndex] <= obNow && dates[intIndex].Add(host.GetSlotDuration()) >= obNow)
					{
						C1.Framework.GridColumn obColumn = minuteStack.Columns[intIndex];
						// Elapsed fraction of the slot in pixels; with a 60 px column, a 60-minute
						// slot and 15 minutes elapsed, the offset is 15.
						int intOffset = obColumn.Bounds.Width * (int)obNow.Subtract(dates[intIndex]).TotalMinutes / (int)host.GetSlotDuration().TotalMinutes;

						if (RightToLeft)
						{
							int intStackLeft = minuteStack.Left;

							// In right-to-left mode the position is measured back from the
							// column's right edge and corrected by the content width, the scroll
							// position and the visible width.
							currentTimeMarker.Left = intStackLeft + obColumn.Left + obColumn.Width - intOffset - (intContentWidth + intScrollX - intTimeLineWidth);

							if (currentTimeMarker.Left < intTimeLineWidth && currentTimeMarker.Left > intStackLeft)
							{
								// The marker is shown only between the stack's left edge and the
								// visible width, and is narrowed where it would cross the right
								// edge.
								currentTimeMarker.Width = currentTimeMarker.Left + 12 > intTimeLineWidth ? intTimeLineWidth - currentTimeMarker.Left : 12;
								currentTimeMarker.Visible = true;
							}
						}
						else
						{
							int intViewLeft = this.Columns[2].Left;

							// The -12 puts the marker's right edge on the current-time point.
							currentTimeMarker.Left = intViewLeft - 12 + obColumn.Left + intScrollX + intOffset;

							if (currentTimeMarker.Left + 12 >= intViewLeft)
							{
								currentTimeMarker.Width = 12;
								currentTimeMarker.Visible = true;

								if (currentTimeMarker.Left < intViewLeft)
								{
									// Clips a marker that starts left of the view; with a view
									// left of 100 and a marker left of 95, the width becomes 7 and
									// the left becomes 100.
									currentTimeMarker.Width = currentTimeMarker.Left + 12 - intViewLeft;
									currentTimeMarker.Left = intViewLeft;
								}
							}
						}
					}
				}
			}

			// X Alignment
			if (intContentWidth > 0)
			{
				if (RightToLeft)
				{
					// Loop
					for (int intCpt = 0; intCpt <  (dayStack.Columns.Count); intCpt++)
					{
						C1.Framework.Element obParentEl = dayStack[0, intCpt].Element;
						C1.Framework.Element obTl = obParentEl.Children[0];

						// A day cell that crosses the right edge of the visible content has its
						// label moved to sit 5 px inside that edge.
						if (obParentEl.Bounds.Right > intScrollX + intContentWidth)
						{
							if (obParentEl.Bounds.Left < intScrollX + intContentWidth)
							{
								obTl.Location = new System.Drawing.Point(intScrollX + intContentWidth - obParentEl.Bounds.Left - obTl.Width - 5, 0);

								continue;
							}
						}

						// Otherwise the label is right-aligned in its cell with a 5 px margin.
						obTl.Location = new System.Drawing.Point(obParentEl.Bounds.Width - obTl.Width - 5, 0);
					}
				}
				else
				{
					// Loop
					for (int intCpt = 0; intCpt < dayStack.Columns.Count; intCpt++)
					{
						C1.Framework.Element obParentEl = dayStack[0, intCpt].Element;
						C1.Framework.Element obTl = obParentEl.Children[0];

						// Here -intScrollX serves as the left edge of the visible area in content
						// coordinates; a day that starts before it but still extends past the
						// label's width has its label pinned to that edge.
						if (obParentEl.Left < -intScrollX)
						{
							if (obParentEl.Bounds.Right > -intScrollX + obTl.Width)
							{
								obTl.Location = new System.Drawing.Point(-intScrollX - obParentEl.Bounds.Left, 0);

								continue;
							}
						}

						// Otherwise the label sits 5 px from the cell's left edge.
						obTl.Location = new System.Drawing.Point(5, 0);
					}
				}
			}
		}

		/**
		 * See base class.
		 */
		internal override System.DateTime GetDateAtPoint(System.Drawing.Point obPoint)
		{
			#region End
			// Check
			if (obPoint.X < this.Columns[2].Left)
			{
				// Points left of the scrolling column return the date part of the first slot.
				return this.GetDates()[0].Date;
			}
			#endregion

			// Get tick
			int intLeft = obPoint.X - this.Columns[2].Left - ((TimeLineView2)host).GetMainScrollOffset();

			// Find correct column
			var columns = hourStack.Columns;

			// Linear scan with inclusive edges, so a point on a shared border matches the earlier
			// column first.
			for (int intCpt = 0; intCpt < (dates.Count - 1); intCpt++)
			{
				if (intLeft >= columns[intCpt].Left && intLeft <= columns[intCpt].Bounds.Right)
				{
					// Returns the start time of the slot under the point.
					return GetDates()[intCpt];
				}
			}

			// Not found
			return System.DateTime.MinValue;
		}

		/**
		 * See base class.
		 */
		internal override void ApplyLayout()
		{
			currentTimeMarker = new C1.Framework.TextElement(scheduleControl.GetStyles().CurrentTimeVertical);
			currentTimeMarker.Top = base.Rows[0].Top + 3;
			currentTimeMarker.Width = 12;
			currentTimeMarker.Height = rulerHeight == 0 ? timelineHeight : rulerHeight + minuteRulerHeight - 4;

			base.Parent.Children.Add(currentTimeMarker);
		}

		/// <summary>
		/// Gets the next or previous date of the time collection.
		/// </summary>
		/// <param name="obDateTime">Reference date</param>
		/// <param name="blnNext">If the next date is requested</param>
		internal System.DateTime GetAdjacentDate(System.DateTime obDateTime, bool blnNext)
		{
			// BinarySearch relies on dates being sorted in ascending order.
			int intIndex = dates.BinarySearch(obDateTime);

			if (intIndex < 0)
			{
				// Without an exact match the index of the next larger date is used, and for the
				// next date the one before it, so that the next larger date itself is returned.
				intIndex = blnNext ? ~intIndex - 1 : ~intIndex;
			}

			if (blnNext)
			{
				// The last entry is only the end boundary, so the result is clamped to dates[Count
				// - 2]; for 9, 10, 11, 12 the next of 10:30 is 11, and the next of 11 is still 11.
				if (intIndex < (dates.Count - 2))
				{
					// Next
					return dates[intIndex + 1];
				}

				// Last
				return dates[dates.Count - 2];
			}
			else
			{
				// For 9, 10, 11, 12, the previous of 10 is 9 and the previous of 10:30 is 10;
				// results are clamped at dates[0].
				if (intIndex > 0)
				{
					// Previous
					return dates[intIndex - 1];
				}

				// First
				return dates[0];
			}
		}

		protected override void OnCultureChanged()
		{
			#region Init
			// Set styles for ticks and letters
			primaryStyle = scheduleControl.GetStyles().TimeLineRuler.Clone();

			// Ruler cells are transparent so the base element's background shows through.
			primaryStyle.BackColor = System.Drawing.Color.Transparent;
			primaryStyle.GradientMode = C1.Framework.GradientMode.None;
			primaryStyle.BackImage = null;
			primaryStyle.VerticalAlignment = C1.Framework.Alignment.Near;

			#region Src
			// The original border and padding are saved before they are reset, because the derived
			// styles reuse them.
			var obBorder = primaryStyle.Border;
			var obPadding = primaryStyle.Padding;
			#endregion

			// Top padding is removed and 2 px is kept at the bottom.
			primaryStyle.Padding = new C1.Framework.Thickness(obPadding.Left, 0, obPadding.Right, 2);

			// Reset the border
			primaryStyle.Border = new C1.Framework.Thickness(0);

			#region Top ruler
			hourStyle = primaryStyle.Clone();
			// Hour cells keep the left, top and right borders and drop the bottom border.
			hourStyle.Border = new C1.Framework.Thickness(obBorder.Left, obBorder.Top, obBorder.Right, 0);

			secondaryStyle = primaryStyle.Clone();
			// Minute cells keep the left, right and bottom borders and stretch across their
			// column.
			secondaryStyle.Border = new C1.Framework.Thickness(obBorder.Left, 0, obBorder.Right, obBorder.Bottom);
			secondaryStyle.HorizontalAlignment = C1.Framework.Alignment.Stretch;
			#endregion

			#region Base
			dayStyle = scheduleControl.GetStyles().TimeLine.Clone();
			dayStyle.BackColor = System.Drawing.Color.Transparent;
			dayStyle.GradientMode = C1.Framework.GradientMode.None;
			dayStyle.BackImage = null;
			dayStyle.HorizontalAlignment = C1.Framework.Alignment.Near;
			dayStyle.ForeColor = scheduleControl.GetStyles().TimeLineRuler.ForeColor;
			// Day cells take their text color and side border colors from the ruler style and use
			// fixed padding.
			dayStyle.BorderEdges.Right = dayStyle.BorderEdges.Left = scheduleControl.GetStyles().TimeLineRuler.BorderColor;
			dayStyle.Border = new C1.Framework.Thickness(obBorder.Left, 0, obBorder.Right, 1);
			dayStyle.Padding = new C1.Framework.Thickness(5, 3, 0, 3);

			dayTextStyle = dayStyle.Clone();
			dayTextStyle.Border = new C1.Framework.Thickness(0);
			// Minute text is borderless, unpadded, top-aligned and drawn in the minutes font.
			minuteTextStyle = primaryStyle.Clone();
			minuteTextStyle.Border = new C1.Framework.Thickness(0);
			minuteTextStyle.Padding = new C1.Framework.Thickness(0);
			minuteTextStyle.Font = scheduleControl.GetStyles().TimeRulerMinutesFont;
			minuteTextStyle.VerticalAlignment = C1.Framework.Alignment.Near;
			#endregion
			#endregion

			using (System.Drawing.Graphics obOg = System.Drawing.Graphics.FromHwnd(scheduleControl.Handle))
			{
				// A sample "220" sizes each slot column, which is never narrower than 21 px.
				System.Drawing.Size obSize = new C1.Framework.TextElement(primaryStyle).Measure(obOg, "220");

				slotWidth = System.Math.Max(21, obSize.Width);

				// Slots lasting a whole day hide both rulers, and the header holds only the day
				// row plus half of its padding height.
				if (host.GetSlotDuration().TotalDays == 1)
				{
					rulerHeight = 0;
					minuteRulerHeight = 0;

					// Store the sizes for later
					obSize = new C1.Framework.TextElement(dayTextStyle).Measure(obOg, "220");

					timelineHeight = obSize.Height + dayStyle.Padding.Height + dayStyle.Border.Height;

					// Set height
					base.Height = timelineHeight + dayStyle.Padding.Height / 2;
				}
				else
				{
					// Compute the world
					rulerHeight = obSize.Height + (primaryStyle.Padding.Height * 2 + primaryStyle.Border.Height * 2) + 8;
					// The minute row is only as tall as the original bottom padding plus the
					// minute bottom border.
					minuteRulerHeight = obPadding.Bottom + secondaryStyle.Border.Bottom;
					obSize = new C1.Framework.TextElement(dayTextStyle).Measure(obOg, "220");

					// Store the sizes for later
					timelineHeight = obSize.Height + dayStyle.Padding.Height + dayStyle.Border.Height;

					// Set height
					base.Height = rulerHeight + minuteRulerHeight + timelineHeight;
				}
			}
		}

		/**
		 * See base class.
		 */
		internal override void SetContentSize(int intWidth)
		{
			// Get available space
			int intWid	= base.Parent.Width - base.Columns[1].Width - 10;

			// Apply height
			base.Columns[2].Width = intWid;
			
			int intColCount;
			
			// The stacks take the larger of the requested width and the available width, so wider
			// content scrolls.
			headerPanel.Width = hourStack.Width = minuteStack.Width = System.Math.Max(intWidth, intWid);
			dayStack.Width = daySeparatorStack.Width = headerPanel.Width;

			// Apply width
			intColCount = dayStack.Columns.Count;

			// With a single day, its column width is left to the day stack.
			if (intColCount > 1)
			{
				// Scalable part
				int intCol = dates.Count - 1;
				// Rounds the width down to a whole number of pixels per slot and splits it evenly;
				// a width of 1000 with 24 slots and 2 days gives 41*24/2 = 492.
				int intWidth0 = (headerPanel.Width / intCol) * intCol / intColCount;
				
				// Adapt
				for (int intCpt = 0; intCpt < (intColCount - 1); intCpt++)
				{
					var obSeparatorColumn = daySeparatorStack.Columns[intCpt];
					
					dayStack.Columns[intCpt].Width = intWid = intWidth0;
					obSeparatorColumn.Width = intWid;
				}

				// Final
				var obLastSeparatorColumn = daySeparatorStack.Columns[intColCount - 1];
				
				// The last day takes the remainder, 1000 - 492 = 508 in that example, so the
				// columns fill the full width.
				dayStack.Columns[intColCount - 1].Width = intWid = dayStack.Width - (intWidth0 * (intColCount - 1));
				obLastSeparatorColumn.Width = intWid;
			}

			// Dirty
			if (base.IsDirty)
			{
				Layout();

				// After relayout, the horizontal scroll is synced to the main view's offset.
				scrollPanel.ScrollPosition = new System.Drawing.Point(((TimeLineView2)base.Parent).GetMainScrollOffset(), 0);
			}
		}
	}
}
