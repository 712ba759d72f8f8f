/*
 * Builds one schedule group's part of a week-tab month view: a header row of weekday names, a
 * column of week tabs and a grid of day cells with one row per seven days from the first date to
 * the last. The constructor places these in fixed cells of the row and, when this group is
 * selected, selects the schedule's current range. Date lookups turn a date into a grid cell by its
 * day offset from the base field date, and the view uses them for selection, hit testing and
 * scrolling.
 */
using C1.MisaVia;
using C1.Framework;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.MisaVia.UI
{
  internal class MonthGroupRow : DayRowBase
  {
    internal GridTable WeekColumn;
    internal Style AlternateStyle;
    internal Style HighlightStyle;
    internal GridTable DayGrid;

    internal Style GetWeekTabStyle()
    {
      return ScheduleStyles.WeekTab;
    }

    internal MonthGroupRow(WeekTabMonthView parent, CalendarInfo calendarInfo, DateTime firstDate, DateTime lastDate, ScheduleGroupItem gi)
      : base(parent, calendarInfo, firstDate, 2, 2, gi)
    {
      this.DayGrid = new GridTable(1, 7);
      _showWeekends = true;
      // With no visible group items only DayGrid is created; the rest of the row is not built and
      // the row is not added to the panel.
      if (ScheduleControl.VisibleGroupItems.Count == 0)
        return;
      _showWeekends = parent.GetShowWeekends();
      SetRowIndex(2);
      Style style;
      // Grouped Office2007 tabs build the header style from palette colors, let MonthGridText
      // override the fore color and then enforce a readable fore color.
      if (ScheduleControl.IsGrouped && DisplaySettings.GroupTabStyle == GroupTabStyle.Office2007)
      {
        style = Palette.ApplyStyleColors(ScheduleStyles.MonthViewGridHeader, ScheduleStyles.DayHeaderBorder, Color.Empty, ScheduleStyles.MonthGridBorder);
        if (ScheduleStyles.MonthGridText != Color.Empty)
          style.ForeColor = ScheduleStyles.MonthGridText;
        Palette.EnsureReadableForeColor(style);
      }
      else
      {
        style = ScheduleStyles.MonthViewGridHeader;
      }
      Style wkDayHeaderStyle = style.Clone();
      wkDayHeaderStyle.Border = new Thickness(0);
      this[1, 1].Element = new ValueElement(wkDayHeaderStyle, "");
      String fmtWk = DisplaySettings.MonthViewGridHeader.Format;
      this[1, 2].Element = DayGrid;
      // filling up the week day headers with values
      for (int i = 0; i < 7; i++)
        DayGrid[0, i].Element = new ValueElement(style, date.AddDays(i).ToString(fmtWk, LocaleSettings.CultureInfo));
      // Rows cover the inclusive date range: a first date of Monday Jan 1 and a last date of
      // Sunday Feb 4 give (34 + 1) / 7 = 5 rows.
      table = new GridTable(((lastDate - firstDate).Days + 1) / 7, 7); // 7 only days displayed
      m_AppointmentsPanel.Children.Add(table);
      this[2, 2].Element = m_AppointmentsPanel;
      // creating a table for the week tabs
      WeekColumn = new GridTable(table.Rows.Count, 1);
      this[2, 1].Element = WeekColumn;
      // set up the styles
      AlternateStyle = this.GetDayStyle().Clone();
      if (ScheduleStyles.AlternateMonth != Color.Empty)
      {
        AlternateStyle.BackColor = ScheduleStyles.AlternateMonth;
      }
      this.SetHeaderStyle(ScheduleStyles.MonthDayHeader.Clone());
      this.SetDayHeaderStyle(ScheduleStyles.MonthDayHeaderSelected.Clone());
      // A transparent, gradient-free selected day header takes the day background, and
      // HighlightStyle becomes a copy with the alternate background, hot states included;
      // otherwise HighlightStyle is the day header style object itself.
      if (this.GetDayHeaderStyle().BackColor == Color.Transparent && this.GetDayHeaderStyle().GradientMode == GradientMode.None)
      {
        this.GetDayHeaderStyle().BackColor = this.GetDayStyle().BackColor;
        HighlightStyle = this.GetDayHeaderStyle().Clone();
        HighlightStyle.BackColor = AlternateStyle.BackColor;
        if (this.GetDayHeaderStyle().Hot != null)
        {
          HighlightStyle.Hot.BackColor = AlternateStyle.BackColor;
          this.GetDayHeaderStyle().Hot.BackColor = this.GetDayStyle().BackColor;
        }
      }
      else
        HighlightStyle = this.GetDayHeaderStyle();
      int idx = 0;
      Style weekTabStyle = new Style();
      weekTabStyle.BackColor = style.BackColor;
      weekTabStyle.BorderColor = ScheduleStyles.MonthDayHeader.BorderColor;
      weekTabStyle.Border = new Thickness(0, 0, 1, 0);
      Style weekTabLabelStyle = GetWeekTabStyle().Clone();
      string shortMonthDayFormat = DisplaySettings.ShortMonthDayFormat;
      while (firstDate <= lastDate)
      {
        WeekColumn[idx, 0].Element = new WeekTab(weekTabStyle, this, firstDate, weekTabLabelStyle);
        for (int j = 0; j < 7; j++) // 7 columns only
        {
          // Months an even number away from today's month get plain styles and the rest get the
          // alternate ones: with today in March, May (2) is plain, while April (1) and February
          // (-1, since -1 % 2 is -1 in C#) are alternate.
          if ((firstDate.Month - DateTime.Today.Month) % 2 == 0)
            table[idx, j].Element = DayColumn.CreateStyled(this, firstDate, false, null, null, LocaleSettings.CultureInfo, shortMonthDayFormat);
          else
            table[idx, j].Element = DayColumn.CreateStyled(this, firstDate, true, HighlightStyle, AlternateStyle, LocaleSettings.CultureInfo, shortMonthDayFormat);
          firstDate = firstDate.AddDays(1);
        }
        idx++;
      }
      // When weekends are hidden, each column whose weekday, taken from the first row, is not a
      // work day is hidden in both the grid and the weekday header; a locale with no working days
      // hides nothing.
      if (!_showWeekends && !LocaleSettings.NoWorkingDays)
      {
        for (int i = 0; i < 7; i++)
        {
          DayOfWeek dw = date.AddDays(i).DayOfWeek;
          if (!LocaleSettings.WorkDays.Contains(dw))
            table.Columns[i].Visible = DayGrid.Columns[i].Visible = false;
        }
      }
      RefreshDayCells();
      m_SchedulePanel.Children.Add(this);
      InitializeGroup();
      if (ScheduleControl.SelectedGroupItem == null)
        Group.IsSelected = true;
      if (Group.IsSelected)
        SelectRange(ScheduleControl.CurrentDate, ScheduleControl.SelectionEnd);
    }

    /// <summary>
    /// Called by the view's AdjustViewStart with the old and new first dates. The label for
    /// selStart loses its selected style unless it is the first of a month, and the label for
    /// selEnd gains it. With weekends hidden, up to seven days per shown week are then walked, and
    /// the first label found in each new month gets the selected style.
    /// </summary>
    internal void UpdateSelection(DateTime selStart, DateTime selEnd)
    {
      DateLabel headLast = null, headFirst = null;
      // unselect first cell if needed
      if (selStart.Day > 1)
      {
        headFirst = FindDayElement(selStart);
        if (headFirst != null)
          headFirst.SetSelectedStyle(false);
      }
      headLast = FindDayElement(selEnd);
      if (headLast != null)
        headLast.SetSelectedStyle(true);
      if (!ScheduleControl.ShowWeekends)
      {
        DateTime includeDateMax = selEnd.AddDays(7 * ((WeekTabMonthView)m_SchedulePanel).GetWeekCount());
        int prevMonth = selEnd.Month;
        while (selEnd < includeDateMax)
        {
          selEnd = selEnd.AddDays(1);
          if (selEnd.Month != prevMonth)
          {
            headFirst = FindDayElement(selEnd);
            if (headFirst != null)
            {
              headFirst.SetSelectedStyle(true);
              prevMonth = selEnd.Month;
            }
          }
        }
      }
    }

    #region Overridden methods and properties
    protected override DayCell FindDayCell(DateTime t)
    {
      // The day offset from date gives the row and column: with date on Jan 1, Jan 10 is 9 days
      // on, so row 1, column 2. Three days before date gives column -3 and returns null, as does a
      // row past the grid. Children[1] of a day column is its DayCell.
      int r = (t.Date - date).Days / 7, wd = (t.Date - date).Days % 7;
      if (r < 0 || r > table.Rows.Count - 1 || wd < 0)
        return null;
      return (DayCell)table[r, wd].Element.Children[1];
    }
    protected override DateLabel FindDayElement(DateTime t)
    {
      int r = (t.Date - date).Days / 7, wd = (t.Date - date).Days % 7;
      if (r < 0 || r > table.Rows.Count - 1 || wd < 0)
        return null;
      // A hidden column moves the lookup right to the next visible one, wrapping to column 0 of
      // the next row; on the last row the search stops, and a column that is still hidden returns
      // null.
      while (!table.Columns[wd].Visible)
      {
        wd++;
        if (wd > 6)
        {
          wd = 0;
          if (r == table.Rows.Count - 1)
            break;
          else
            r++;
        }
      }
      if (table.Columns[wd].Visible == false || table[r, wd].Element == null)
        return null;
      return (DateLabel)table[r, wd].Element.Children[0];
    }
    internal override Element HitTestElement(Point p)
    {
      // The point is shifted into the day grid's coordinates by removing this row's left, the
      // day-area column's left, the parent's top, the content row's top and the grid's top.
      p = new Point(p.X - Left - Columns[2].Left, p.Y - Parent.Top - Rows[GetRowIndex()].Top - table.Top);
      return HitTestChildren(p);
    }
    internal override bool PositionNavigationButtons()
    {
      // Left to right, the previous link starts at the day area and the next link ends one
      // last-column width before the row's right edge; right to left keeps the base positions.
      if (base.PositionNavigationButtons())
      {
        if (!RightToLeft)
        {
          _previousLink.Left = Left + Columns[2].Left;
          _nextLink.Left = Left + base.Width - Columns[Columns.Count - 1].Width - _nextLink.Width;
        }
        return true;
      }
      return false;
    }
    public override void OnKeyDown(KeyEventArgs e)
    {
      // Left and Right move one day, swapped in right-to-left layout; Up and Down move a week; the
      // page keys move the view's day count. Other keys leave ts at zero, so the event stays
      // unhandled.
      TimeSpan ts = TimeSpan.FromTicks(0);
      switch (e.KeyCode)
      {
        case Keys.Left:
          ts = RightToLeft ? TimeSpan.FromDays(1) : TimeSpan.FromDays(-1);
          break;
        case Keys.Right:
          ts = RightToLeft ? TimeSpan.FromDays(-1) : TimeSpan.FromDays(1);
          break;
        case Keys.Up:
          ts = TimeSpan.FromDays(-7);
          break;
        case Keys.Down:
          ts = TimeSpan.FromDays(7);
          break;
        case Keys.PageDown:
          ts = TimeSpan.FromDays(m_SchedulePanel.GetDayCount());
          break;
        case Keys.PageUp:
          ts = TimeSpan.FromDays(-m_SchedulePanel.GetDayCount());
          break;
      }
      if (ts.Ticks != 0)
      {
        ExtendSelection(ts);
        e.Handled = true;
        // reset cache
        m_SchedulePanel.SetFocusDate(null);
      }
    }
    internal override void ScrollToDate(DateTime t)
    {
      // A date outside the grid has no cell, and nothing is scrolled.
      DayCell cell = FindDayCell(t);
      if (cell != null)
        ((WeekTabMonthView)m_SchedulePanel).ScrollElementIntoView(cell.Parent);
    }
    internal override AppointmentElement CreateAppointmentItem(Appointment appointment, DateTime startTime, DateTime endTime)
    {
      AppointmentElement element = new AppointmentElement(m_SchedulePanel, appointment, true, DisplaySettings.ShowTimeMonthView, DisplaySettings.ShowEndTimeMonthView, startTime, endTime);
      // The element is kept in m_AppointmentItems and the row is marked dirty so the next layout
      // places it.
      m_AppointmentItems.Add(element);
      SetDirty(true);
      return element;
    }
    #endregion Overridden methods and properties

    #region Private Fields
    private bool _showWeekends;
    #endregion Private Fields
  }
}
