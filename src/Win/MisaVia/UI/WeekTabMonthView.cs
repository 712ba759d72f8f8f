/*
 * A month view that shows a set number of week rows per page. Each group is a MonthGroupRow
 * holding every week of the calendar range, and ResetScroll scrolls it to the row for FirstDate.
 * SetWeekCount keeps the week and day counts together, and CheckWeeks limits them to the weeks in
 * the calendar range. AdjustViewStart aligns and clamps FirstDate, while RebuildLayout and Layout
 * size the scroll area and rows from the host height divided by the week count. ShiftPeriod moves
 * by months when five weeks are shown and by whole pages otherwise, then selects one day.
 */
using C1.MisaVia;
using C1.Framework;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.MisaVia.UI
{
  internal class WeekTabMonthView : MonthViewBase
  {
    #region ctors
    /// <summary>
    /// Five weeks are shown, and the start snaps to the first of the month holding date.
    /// </summary>
    internal WeekTabMonthView(ScheduleEngine schedule, CalendarInfo provider, DateTime date) : base(schedule, provider)
    {
      _showWeekends = schedule.GetSchedule().ShowWeekends;
      _weekTabFormat = schedule.GetSchedule().WeekTabFormat;
      SetWeekCount(5);
      CheckWeeks();
      AdjustViewStart(date, true);
      RebuildLayout(false);
    }
    /// <summary>
    /// Here the start date is only aligned to its week, not to the month start.
    /// </summary>
    internal WeekTabMonthView(ScheduleEngine schedule, CalendarInfo provider, DateTime date, int weekCount) : base(schedule, provider)
    {
      _showWeekends = schedule.GetSchedule().ShowWeekends;
      _weekTabFormat = schedule.GetSchedule().WeekTabFormat;
      SetWeekCount(weekCount);
      CheckWeeks();
      AdjustViewStart(date, false);
      RebuildLayout(false);
    }
    #endregion

    #region public properties
    internal WeekTabFormat GetTabFormat()
    {
      return _weekTabFormat;
    }
    internal void SetTabFormat(WeekTabFormat value)
    {
      if (_weekTabFormat != value)
      {
        _weekTabFormat = value;
        // Only a rebuild with week tabs showing picks up the new format.
        if (GetStyles().ShowWeekTabs)
          RebuildLayout(true);
      }
    }
    internal bool GetShowWeekends()
    {
      return _showWeekends;
    }
    internal void SetShowWeekends(bool value)
    {
      if (_showWeekends != value)
      {
        _showWeekends = value;
        RebuildLayout(true);
      }
    }
    #endregion

    #region protected methods
    protected override DateTime ClampAppointmentEnd(Appointment appointment, DateTime date, DateTime defaultValue)
    {
      // appointments have to stay within week bounds
      TimeSpan ts = defaultValue.Subtract(date);
      // With weeks starting Monday, an appointment from a Thursday ending the next Tuesday falls
      // in another week, so its end is cut to the following Monday.
      if (ts.Days > 7 || CalendarSettings.GetWeekNumber(defaultValue) != CalendarSettings.GetWeekNumber(date))
        defaultValue = CalendarSettings.GetWeekStartDate(date).AddDays(7);
      return base.ClampAppointmentEnd(appointment, date, defaultValue);
    }
    internal override int GetDayCount()
    {
      return _daysCount;
    }
    internal override void SetDates(DateTime[] dates)
    {
      // The week count is the integer part of the date count over seven, so ten dates give one
      // week; dates[0] needs at least one element.
      SetWeekCount(dates.Length / 7);
      CheckWeeks();
      AdjustViewStart(dates[0], false);
      base.SetSelectionDays(GetDayCount() - 1);
      foreach (DayRowBase m in GetGroups())
      {
        if (m.Group.IsSelected)
        {
          m.SelectRange(GetSchedule().CurrentDate, GetSchedule().SelectionEnd);
          break;
        }
      }
      SetDirty();
    }
    internal override void ShiftPeriod(int direction)
    {
      DateTime date = FirstDate;
      DateTime currDate = GetSchedule().CurrentDate;
      // The month distance from FirstDate to the current date before the shift; after the shift it
      // keeps the current date from drifting a month further ahead.
      int currMonthInc = (currDate.Year - FirstDate.Year) * 12 + currDate.Month - FirstDate.Month;
      // Five weeks move by calendar months from the 1st found in the first row, or from FirstDate
      // when that row has none; other counts move by a page of days.
      if (GetWeekCount() == 5)
      {
        // changing date position to multiple weeks
        // that begins from the first day of the month
        for (int i = 0; i < 7; i++)
        {
          DateTime d = FirstDate.AddDays(i);
          if (d.Day == 1)
          {
            date = d;
            break;
          }
        }
        date = date.AddMonths(direction);
        currDate = currDate.AddMonths(direction);
      }
      else
      {
        int scroll = direction * GetDayCount();
        date = date.AddDays(scroll);
        currDate = currDate.AddDays(scroll);
      }
      //checking for correct date after the start manipulations during week switch
      int monthInc = (currDate.Year - date.Year) * 12 + currDate.Month - date.Month;
      // If the current date now lies more months past the start than before, it is pulled back to
      // the last day of the month before its own.
      if (monthInc > currMonthInc)
        currDate = new DateTime(currDate.Year, currDate.Month, 1).AddDays(-1);
      // A current date past the day after LastDate moves the start one week earlier.
      if (currDate > LastDate.AddDays(1))
        AdjustViewStart(date.AddDays(-7), false);
      else
        AdjustViewStart(date, false);
      GetSchedule().SetSelectionInterval(currDate, currDate.AddDays(1));
      foreach (DayRowBase m in GetGroups())
      {
        if (m.Group.IsSelected)
        {
          m.SelectRange(GetSchedule().CurrentDate, GetSchedule().SelectionEnd);
          break;
        }
      }
      SetDirty();
    }
    private void CheckWeeks()
    {
      // Counts the weeks from the week holding the calendar's first date to the week end of its
      // last date; the week count is cut to this number and kept at one or more.
      DateTime date = CalendarSettings.GetWeekStartDate(CalendarSettings.FirstDate);
      int weeks = ((int)(CalendarSettings.GetWeekEnd(CalendarSettings.LastDate).AddDays(1) - date).TotalDays / 7);
      if (weeks < _weeksCount)
      {
        SetWeekCount(weeks);
      }
      if (_weeksCount == 0)
        SetWeekCount(1);
    }
    protected override void AdjustViewStart(DateTime firstDate, bool normalizeDate)
    {
      DateTime requestedDate = firstDate;
      DateTime oldFirstDate = FirstDate;
      if (normalizeDate)
        firstDate = new DateTime(firstDate.Year, firstDate.Month, 1);
      // assure for dates to be aligned to a week
      DateTime first = CalendarSettings.GetWeekStartDate(firstDate);
      // Stepping a week at a time matters when normalizing moved the start far back: a one-week
      // view asked for Wednesday Mar 20, with Mar 1 in the week of Monday Feb 26, steps from Feb
      // 26 to Mar 18.
      while ((requestedDate - first).TotalDays > GetDayCount() - 1)
      {
        first = first.AddDays(7);
      }
      firstDate = first;
      // get the adjustment value
      int adjustVal = (firstDate.AddDays((GetDayCount() - 1)) - CalendarSettings.GetWeekEnd(CalendarSettings.LastDate)).Days;
      if (adjustVal > 0)
        SetFirstDate(firstDate.AddDays(-adjustVal));
      else if (firstDate < CalendarSettings.FirstDate)
        SetFirstDate(CalendarSettings.GetWeekStartDate(CalendarSettings.FirstDate));
      else
        SetFirstDate(firstDate);
      foreach (MonthGroupRow row in GetGroups())
      {
        row.UpdateSelection(oldFirstDate, FirstDate);
      }
    }
    internal override void RebuildLayout(bool force)
    {
      base.Style.BackColor = GetSchedule().BackColor;
      RightToLeft = GetHostControl().RightToLeft == System.Windows.Forms.RightToLeft.Yes;
      ResetLayout();
      ClearGroups();
      CheckWeeks();
      foreach (ScheduleGroupItem gi in GetSchedule().VisibleGroupItems)
      {
        // Each visible group gets a row spanning the whole calendar range, week-aligned at both
        // ends.
        GetGroups().Add(new MonthGroupRow(this, CalendarSettings, CalendarSettings.GetWeekStartDate(CalendarSettings.FirstDate), CalendarSettings.GetWeekEnd(CalendarSettings.LastDate), gi));
      }
      Graphics g = Graphics.FromHwnd(GetHostControl().Handle);
      Size headerSize = (new TextElement(GetStyles().MonthViewGridHeader)).Measure(g, " MM");
      int groupHdrHeight = string.IsNullOrEmpty(GetSchedule().GroupBy) ? 0 : headerSize.Height + GetStyles().MonthViewGridHeader.Padding.Height;
      headerSize = new TextElement(GetStyles().MonthDayHeader).Measure(g, " MM");
      int monthHdrHeight = headerSize.Height + GetStyles().MonthDayHeader.Padding.Height + 2;
      g.Dispose();
      // Assumes at least one visible group; GetGroups()[0] throws otherwise.
      int itemHeight = (int)(Math.Ceiling((double)GetHostControl().ScrollableRectangle.Height - groupHdrHeight - monthHdrHeight) / _weeksCount) * ((DayRowBase)GetGroups()[0]).GetRowCount();
      // With 500 pixels of scrollable height, 45 of headers and 5 weeks, each week gets 455 / 5 =
      // 91 pixels, multiplied by the first group's row count, and the headers are added back.
      GetHostControl().ScrollSize = new
        Size(GetHostControl().ScrollableRectangle.Width, itemHeight + groupHdrHeight + monthHdrHeight);
      NavigateToDate(FirstDate, false);
    }
    protected override void MoveAppointmentToPrevious(Appointment app)
    {
      DateTime startPrev = app.Start.AddDays(-7);
      if (VisibleDays.Contains(startPrev.Date))
        app.Start = startPrev;
    }
    protected override void MoveAppointmentToNext(Appointment app)
    {
      DateTime startNext = app.Start.AddDays(7);
      if (VisibleDays.Contains(startNext.Date))
        app.Start = startNext;
    }
    internal override int GetWheelScrollStep(MouseEventArgs e)
    {
      if ((Control.ModifierKeys & Keys.Shift) != 0)
      {
        return GetPageScrollStep();
      }
      return RowHeight;
    }
    internal override int GetPageScrollStep()
    {
      return RowHeight * _weeksCount;
    }
    public override void Layout(Graphics g)
    {
      if (GetGroups().Count == 0)
        return;
      PrepareLayout(g);
      // calculating the height of the grid header
      Size size = (new TextElement(GetStyles().MonthViewGridHeader)).Measure(g, " MM");
      int gridHeaderH = size.Height + GetStyles().MonthViewGridHeader.Padding.Height;
      if (gridHeaderH > 0)
      {
        foreach (MonthGroupRow item in GetGroups())
          item.Rows[1].Height = gridHeaderH;
      }
      // calculate the height of the day header
      size = (new TextElement(GetStyles().MonthDayHeader)).Measure(g, " MM");
      HeaderHeight = size.Height + GetStyles().MonthDayHeader.Padding.Height + 2;
      int scrollBarsWidth = GetGroupSpacing();
      int dayItemWidth = GetHostControl().ClientSize.Width;
      if (GetStyles().GroupTabStyle == GroupTabStyle.Office2016)
        dayItemWidth -= 4;
      // Groups share the client width with group-spacing gaps. With 1000 pixels, spacing 10 and
      // three groups, each gets 1010 / 3 - 10 = 326; for the last group 328 pixels remain,
      // exceeding 326 by less than a group width, so it takes all 328 and the groups fill the
      // width exactly.
      int itemWidth = (dayItemWidth + scrollBarsWidth) / GetGroups().Count - scrollBarsWidth;
      int weekTabWidth = GetStyles().ShowWeekTabs ? HeaderHeight + 3 : 0;
      // calculate an item height on the one page so all control would be visible and no vertical scroll would be used
      RowHeight = (int)Math.Ceiling(((double)GetHostControl().ScrollableRectangle.Height / _weeksCount));
      // A week's height is the scrollable height over the week count, rounded up, and row 2 of
      // each group holds all its weeks.
      int rowHeight = ((DayRowBase)GetGroups()[0]).GetRowCount() * RowHeight;
      if ((itemWidth > 0) && (RowHeight > 0))
      {
        foreach (MonthGroupRow item in GetGroups())
        {
          // recalculate the item width for odd day item
          if (((dayItemWidth > itemWidth)) && (dayItemWidth - itemWidth < itemWidth))
            itemWidth = dayItemWidth;
          if (item.Width != itemWidth)
            item.Resize(itemWidth, 1, weekTabWidth);
          dayItemWidth -= itemWidth + scrollBarsWidth;
          item.Rows[2].Height = rowHeight;
          item.Layout(g);
        }
      }
      ResetScroll();
      base.Layout(g);
    }
    internal int GetWeekCount()
    {
      return _weeksCount;
    }
    /// <summary>
    /// Sets the week count; the day count is derived as weeks times seven.
    /// </summary>
    internal void SetWeekCount(int weekCount)
    {
      _weeksCount = weekCount;
      _daysCount = _weeksCount * 7;
    }
    internal void ScrollElementIntoView(Element element)
    {
      // Bounds are taken in view coordinates and shifted by the scroll position; the visible area
      // starts below the headers given by the scroll origin.
      Rectangle clntRect = GetHostControl().ClientRectangle;
      Rectangle elementRect = element.GetBounds(this);
      elementRect.Y += GetHostControl().ScrollPosition.Y;
      bool scrollNeeded = true;
      Point scrollOrig = GetScrollOrigin();
      if (scrollOrig != Point.Empty)
      {
        // for the MonthView items scroll origin is the y coordinate only.
        clntRect.Y = scrollOrig.Y;
        clntRect.Height -= scrollOrig.Y;
      }
      if ((elementRect.Bottom <= clntRect.Bottom) && (elementRect.Top >= clntRect.Top))
        scrollNeeded = false;
      scrollOrig = Point.Empty;
      // An element below the visible area is scrolled so that its bottom meets the area's bottom,
      // and one above it so that its top meets the area's top; the result passes through ScrollTo,
      // and FirstDate is then read back from the groups.
      if (scrollNeeded)
      {
        if (elementRect.Bottom > clntRect.Bottom)
          scrollOrig.Y = -GetScrollOrigin().Y + clntRect.Bottom - elementRect.Bottom;
        else if (elementRect.Top < clntRect.Top)
          scrollOrig.Y = clntRect.Top - elementRect.Top;
      }
      if (scrollNeeded && scrollOrig != Point.Empty)
      {
        scrollOrig.Y += GetHostControl().ScrollPosition.Y;
        scrollOrig.Y = -ScrollTo(-scrollOrig.Y);
        GetHostControl().ScrollPosition = new Point(0, scrollOrig.Y);
        SyncDateFromGroups();
      }
    }
    #endregion

    #region private fields
    private int _weeksCount;
    private WeekTabFormat _weekTabFormat;
    private int _daysCount; // number of rows multiplied by days per week
    private bool _showWeekends = true;
    #endregion
  }
}
