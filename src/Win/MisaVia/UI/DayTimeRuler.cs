/*
 * Builds the vertical time ruler for a grouped schedule view as a scrolling two-column grid, with
 * an hour text cell and a minute text cell for each time slot. OnCultureChanged measures text to
 * set the styles and column widths. The constructor then creates one row per interval between
 * consecutive times. RefreshLayout writes labels only into rows visible on the canvas and
 * positions the current-time marker that ApplyLayout creates and adds to the parent.
 * SetContentSize sizes the scrolling row and re-syncs its scroll position with the main view, and
 * GetDateAtPoint maps a y coordinate back to a slot time.
 */
namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// Describes the canvas for the time ruler inside the schedule view.
	/// </summary>
	internal class DayTimeRuler : ScheduleViewBase
	{
		/**
		 * Fields
		 */
		private int hourWidth;
		/// <summary>
		/// Column widths measured in OnCultureChanged: hourWidth is the width of "20" plus 8, and
		/// minuteWidth is the width of the AM designator (or "m0") plus 4.
		/// </summary>
		private int minuteWidth;

		/// <summary>
		/// The hour and minute stacks.
		/// </summary>
		private GridTable hourStack;
		/// <summary>
		/// Both stacks have one row per slot and share row indexes, so row i of each describes the
		/// slot that starts at dates[i].
		/// </summary>
		private GridTable minuteStack;

		/// <summary>
		/// gets/sets the time ruler style
		/// </summary>
		private C1.Framework.Style hourBoundaryStyle;
		/// <summary>
		/// Used in place of primaryStyle and secondaryStyle for rows that end on a full hour; they
		/// are clones of those styles with different borders.
		/// </summary>
		private C1.Framework.Style minuteBoundaryStyle;

		/**
		 * C'tor.
		 */
		///<summary>
        /// Initializes a new instance of the <see cref="DayTimeRuler"></see> class.
        ///</summary>
        ///<param name="obParent">Scheduler view</param>
        ///<param name="obTimes">Time collection</param>
        ///<param name="blnShowTimeLine">If time line is shown</param>
		internal DayTimeRuler(GroupedScheduleView obParent, System.Collections.Generic.List<System.DateTime> obTimes, bool blnShowTimeLine)
			: base(obParent,
			obTimes,
			2,
			1, blnShowTimeLine)
		{
			// Initialize grid panel
			base[0, 0].Element = new C1.Framework.Element(scheduleControl.GetStyles().TimeRuler);
			// One row and two columns, with the hour stack on the left and the minute stack on the
			// right; the panel sits inside scrollPanel in cell [1,0], under the TimeRuler-styled
			// cell [0,0].
			headerPanel = new C1.Framework.GridPanel(1, 2);

			// Sets stack
			hourStack = new GridTable(obTimes.Count - 1, 1);
			// n times give n-1 slots, so 9:00, 9:30 and 10:00 produce two rows.
			hourStack.Width = hourWidth;
			minuteStack = new GridTable(obTimes.Count - 1, 1);
			// The minute column gets 4 extra pixels beyond the measured minute width.
			minuteStack.Width = minuteWidth + 4;

			// Initialize grid
			headerPanel[0, 0].Element = hourStack;
			headerPanel[0, 1].Element = minuteStack;
			scrollPanel.ContentElement = headerPanel;
			base[1, 0].Element = scrollPanel;

			// Build
			for (int intCpt = 0; intCpt < (obTimes.Count - 1); intCpt++)
			{
				// Minutes is 0 to 59, so this is true only when the slot's end time has zero
				// minutes; with a 30-minute scale, 9:30–10:00 gets the boundary styles and
				// 9:00–9:30 does not.
				bool blnMakeBold = (obTimes[intCpt + 1].TimeOfDay.Minutes % 60) == 0;

				// The text is left empty here and is filled in by RefreshLayout.
				hourStack[intCpt, 0].Element =  new C1.Framework.TextElement(blnMakeBold ? hourBoundaryStyle : primaryStyle);
				minuteStack[intCpt, 0].Element = new C1.Framework.TextElement(blnMakeBold ? minuteBoundaryStyle : secondaryStyle);
			}

			// Apply width
			C1.Framework.GridColumn obColumn = base.Columns[0];

			// The ruler width computed in OnCultureChanged is pushed down to the scroll panel, the
			// header panel and the single column.
			scrollPanel.Width = headerPanel.Width = base.Width;
			obColumn.Width = scrollPanel.Width;

			// Build UI
			RefreshLayout();
		}

		/**
		 * Methods
		 */
		/**
		 * See base class.
		 */
		internal override void RefreshLayout()
		{
			// Get the bounds of the canvas
			System.Drawing.Rectangle obCanvasBounds = scheduleControl.ScrollableRectangle;

			// Get the pattern
			string strPatternTL = Utils.ParseTimeFormatIntoTimePattern(scheduleControl.GetStyles().TimeRuler.Format, calendarInfo.CultureInfo);
			// When TimeRulerFormat2 is not set, this pattern is empty, so after the first labelled
			// row only rows on the hour get text, because empty patterns are skipped below.
			string strPatternBR = string.IsNullOrEmpty(scheduleControl.GetStyles().TimeRulerFormat2) ? "" : Utils.ParseTimeFormatIntoTimePattern(scheduleControl.GetStyles().TimeRulerFormat2, calendarInfo.CultureInfo);
			// Becomes true at the first row that actually receives text; until then every row uses
			// the main pattern, so the first visible row is labelled even if it starts mid-hour.
			bool blnIsFirst = false; // We don't wanna use IF ind the loop

			// Starts at midnight, so the first labelled row is compared against 00:00 when the
			// AM/PM gap is tested.
			System.TimeSpan obPreviousTs = new System.TimeSpan();
			int intRowCpt;
			System.DateTime currentDt;

			// Loops over every slot on each refresh and clears its text, so labels left over from
			// an earlier scroll position do not survive.
			for (intRowCpt = 0; intRowCpt < minuteStack.Rows.Count; intRowCpt++)
			{
				currentDt = dates[intRowCpt];
				System.TimeSpan obTs = currentDt.TimeOfDay;
				C1.Framework.TextElement obTLElement = (C1.Framework.TextElement)hourStack[intRowCpt, 0].Element;
				C1.Framework.TextElement obBRElement = (C1.Framework.TextElement)minuteStack[intRowCpt, 0].Element;

				// Default
				obBRElement.Text = obTLElement.Text = "";

				// Get pattern
				string strPattern = !blnIsFirst || ((obTs.Minutes % 60) == 0) ? strPatternTL : strPatternBR;

				// AM/PM
				bool blnNeedAMPM = !string.IsNullOrEmpty(amDesignator) && strPattern.EndsWith("t");

				// Rows with an empty pattern stay blank and do not mark the first row.
				if (!string.IsNullOrEmpty(strPattern))
				{
					// Visibility is judged on the minute element's bounds after clipping them to
					// the scrollable rectangle.
					System.Drawing.Rectangle obElementBounds = scheduleControl.GetBounds(obBRElement);

					obElementBounds.Intersect(obCanvasBounds);

					// Both clipped dimensions must be at least 11 pixels; rows scrolled out of
					// view or mostly clipped stay blank.
					if (obElementBounds.Width > 10 && obElementBounds.Height > 10)
					{
						// Apply format
						obTLElement.Text = FormatHour(obTs, strPattern, blnNeedAMPM).ToLower();
						// The hour and minute parts come from the same pattern, and both are
						// lowercased.
						obBRElement.Text = FormatMinute(obTs, strPattern, blnNeedAMPM).ToLower();

						// First
						if (!blnIsFirst)
						{
							// Later rows use the secondary pattern unless they fall on the hour.
							blnIsFirst = true;

							// On the first labelled row, the minute cell shows the AM or PM
							// designator instead of minutes, chosen by whether the time of day is
							// before 12:00.
							if (blnNeedAMPM)
							{
								obBRElement.Text = (obTs.TotalHours < 12 ? amDesignator : pmDesignator).ToLower();
							}
						}

						// Between noon
						if (blnNeedAMPM && obTs.Subtract(obPreviousTs) > calendarInfo.TimeScale)
						{
							// A jump larger than the time scale since the previous row also shows
							// the designator; because obPreviousTs starts at 00:00, a first row at
							// 08:00 with a 30-minute scale qualifies, while rows 30 minutes apart
							// do not.
							obBRElement.Text = (obTs.TotalHours < 12 ? amDesignator : pmDesignator).ToLower();
						}
					}
				}

				// Set previous
				obPreviousTs = obTs;
			}

			// Current time
			if (currentTimeMarker != null)
			{
				// The marker is hidden first and shown only if every check below passes.
				currentTimeMarker.Visible = false;

				// Projects the current local time of day onto the first displayed date, so the
				// marker is placed by clock time whichever day is shown.
				System.DateTime obNow = FirstDate().Date.Add(System.DateTime.UtcNow.ToLocalTime().TimeOfDay);

				if (obNow >= FirstDate() && obNow < LastDate())
				{
					// Top of the scrolling row; the marker must not be drawn above it.
					int shift = this.Rows[1].Top;
					// BinarySearch relies on dates being sorted in ascending order.
					int index = this.dates.BinarySearch(obNow);

					if (index < 0)
					{
						// The complement gives the first larger entry, and minus one gives the
						// slot that started before now; for dates 9:00, 9:30 and 10:00 with now at
						// 9:40, the result is ~2, so index becomes 1, the 9:30 slot.
						index = ~index - 1;
					}

					if (index >= 0 && this.dates[index] <= obNow)
					{
						currentDt = this.dates[index];
						// Skips the marker when now lies beyond the end of the slot found.
						if (currentDt.Add(host.GetSlotDuration()) >= obNow)
						{
							var row = ((C1.Framework.GridPanel)headerPanel[0, 0].Element).Rows[index];
							// Offsets the slot's row by the elapsed fraction of the slot,
							// multiplying before dividing; with a 40 px row, a 30-minute slot and
							// 10 minutes elapsed, 400/30 gives 13. The -12 puts the marker's
							// bottom edge on that point.
							currentTimeMarker.Top = row.Top + shift - 12 + row.Height * (int)obNow.Subtract(this.dates[index]).TotalMinutes / (int)host.GetSlotDuration().TotalMinutes + host.GetMainScrollOffset();
							currentTimeMarker.Height = 12;
							currentTimeMarker.Visible = true;
							// A marker that starts above the scrolling row is hidden if it lies
							// fully above it, and otherwise clipped; with shift 30 and top 25, the
							// height becomes 7 and the top becomes 30.
							if (currentTimeMarker.Top < shift)
							{
								if (currentTimeMarker.Top + 12 < shift)
								{
									currentTimeMarker.Visible = false;

									return;
								}
								else
								{
									currentTimeMarker.Height = currentTimeMarker.Top + 12 - shift;
									currentTimeMarker.Top = shift;
								}
							}
						}
					}
				}
			}
		}

		/**
		 * See base class.
		 */
		internal override System.DateTime GetDateAtPoint(System.Drawing.Point obPoint)
		{
			// Points in the fixed top row map to the first visible day.
			if (obPoint.Y < this.Rows[1].Top)
			{
				return host.VisibleDays[0];
			}

			// Converts to a y coordinate inside the hour stack by removing the scrolling row's top
			// and the main scroll offset.
			int intTop = obPoint.Y - this.Rows[1].Top - host.GetMainScrollOffset();

			// Find correct row
			var rows = hourStack.Rows;

			// Linear scan with inclusive edges, so a point on a shared border matches the upper
			// row first.
			for (int intCpt = 0; intCpt < dates.Count - 1; intCpt++)
			{
				if (intTop >= rows[intCpt].Top && intTop <= rows[intCpt].Bounds.Bottom)
				{
					// Adds the slot's time of day to the first visible day, so the row's own date
					// part is not used.
					return this.host.VisibleDays[0].Add(GetDates()[intCpt].TimeOfDay);
				}
			}

			// Points below the last slot return MinValue.
			return System.DateTime.MinValue;
		}

		/**
		 * See base class.
		 */
		internal override void ApplyLayout()
		{
			// Clones the CurrentTime style so zeroing its top border does not change the shared
			// style.
			C1.Framework.Style obMarkerStyle = scheduleControl.GetStyles().CurrentTime.Clone();
			obMarkerStyle.Border = new C1.Framework.Thickness(obMarkerStyle.Border.Left, 0, obMarkerStyle.Border.Right,
			obMarkerStyle.Border.Bottom);
			currentTimeMarker = new C1.Framework.TextElement(obMarkerStyle);

			// The marker is inset 3 px from the left, spans the rest of the ruler width, and is 12
			// px high; it belongs to the parent's children rather than to this grid.
			currentTimeMarker.Left = 3;
			currentTimeMarker.Width = this.Width - 3;
			currentTimeMarker.Height = 12;

			this.Parent.Children.Add(this.currentTimeMarker);
		}

		/// <summary>
        /// Sets the left for current time marker.
        /// </summary>
        /// <param name="intLeft">Left</param>
		internal void SetCurrentTimeMarkerLeft(int intLeft)
		{
			if (currentTimeMarker != null)
			{
				// Keeps the same 3 px inset used by ApplyLayout.
				currentTimeMarker.Left = intLeft + 3;
			}
		}

		/**
		 * See base class.
		 */
		protected override void OnCultureChanged()
		{
			// Find default width
			base.Style = scheduleControl.GetStyles().TimeRuler.Clone();
			// The ruler itself drops its vertical padding, while the original padding values are
			// kept in obPadding for the cell styles below.
			var obPadding = base.Style.Padding;
			base.Style.Padding = new C1.Framework.Thickness(obPadding.Left, 0, obPadding.Right, 0);

			// Set styles for ticks and letters
			primaryStyle = scheduleControl.GetStyles().TimeRuler.Clone();

			var obBorder = primaryStyle.Border;

			// Hour cells get 4 px of side padding, and their bottom padding is reduced by 2 but
			// not below 0.
			primaryStyle.Padding = new C1.Framework.Thickness(4, obPadding.Top, 4, System.Math.Max(0, obPadding.Bottom - 2));

			hourBoundaryStyle = primaryStyle.Clone();
			// The hour boundary style keeps only the top and bottom borders.
			hourBoundaryStyle.Border = new C1.Framework.Thickness(0, obBorder.Top, 0, obBorder.Bottom);

			secondaryStyle = primaryStyle.Clone();
			// Minute text uses a smaller font, is aligned to the far vertical and near horizontal
			// edges, and has top padding reduced by 2 but not below 0.
			secondaryStyle.Padding = new C1.Framework.Thickness(2, System.Math.Max(0, obPadding.Top - 2), 2, obPadding.Bottom);
			secondaryStyle.VerticalAlignment = C1.Framework.Alignment.Far;
			secondaryStyle.HorizontalAlignment = C1.Framework.Alignment.Near;
			secondaryStyle.Font = scheduleControl.GetStyles().TimeRulerMinutesFont;

			minuteBoundaryStyle = secondaryStyle.Clone();
			// Unlike the hour boundary, the minute boundary keeps the right border.
			minuteBoundaryStyle.Border = new C1.Framework.Thickness(0, obBorder.Top, obBorder.Right, obBorder.Bottom);

			// TimeScale.Minutes is only the minutes component, so a one-hour scale (Minutes 0)
			// passes this test as well.
			if (calendarInfo.TimeScale.Minutes <= 30)
			{
				primaryStyle.Border = new C1.Framework.Thickness(0, obBorder.Top, 0, 0);
			}

			// The minute cell's bottom border is 1 px unless the minute line is hidden and the
			// scale test above passes.
			secondaryStyle.Border = new C1.Framework.Thickness(0, obBorder.Top, (obBorder.Right), (!scheduleControl.GetStyles().ShowMinuteLine && calendarInfo.TimeScale.Minutes <= 30) ? 0 : 1);

			using (System.Drawing.Graphics obOg = System.Drawing.Graphics.FromHwnd(scheduleControl.Handle))
			{
				// Measures a sample two-digit hour in the hour style.
				System.Drawing.Size obSize = new C1.Framework.TextElement(primaryStyle).Measure(obOg, "20");

				hourWidth = obSize.Width + 8;
				// Rows are never shorter than 21 px.
				slotWidth = System.Math.Max(21, obSize.Height + obPadding.Height);

				// Sizes the minute column to the AM designator when the culture has one, otherwise
				// to the sample "m0".
				obSize = new C1.Framework.TextElement(secondaryStyle).Measure(obOg, (string.IsNullOrEmpty(amDesignator) ? "m0" : amDesignator));

				minuteWidth = obSize.Width + 4;

				// Total ruler width is the hour column, the minute column, the horizontal padding
				// and the border width.
				base.Width = this.hourWidth + minuteWidth + base.Style.Padding.Width + obBorder.Width;
			}
		}

		/**
		 * See base class.
		 */
		public override bool OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
			// Wheel input scrolls the inner scroll panel.
			return scrollPanel.OnMouseWheel(e);
		}

		/**
		 * See base class.
		 */
		internal override void SetContentSize(int intMinHeight)
		{
			// Get available space
			int intHeight = base.Parent.Height - base.Rows[0].Height;

			// Apply height
			base.Rows[1].Height = intHeight;
			// The content takes the larger of the requested minimum and the available height, so a
			// taller schedule scrolls inside the row.
			headerPanel.Height = hourStack.Height = minuteStack.Height = System.Math.Max(intMinHeight, intHeight);

			// Dirty
			if (base.IsDirty)
			{
				Layout();

				// After relayout, the scroll position is set to the main view's offset so the
				// ruler rows line up with the schedule rows.
				scrollPanel.ScrollPosition = new System.Drawing.Point(0, ((GroupedScheduleView)base.Parent).GetMainScrollOffset());
			}
		}
	}
}
