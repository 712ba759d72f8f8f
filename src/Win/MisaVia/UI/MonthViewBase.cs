/*
 * Shared base for month-style views whose slot is one day, with the groups laid side by side as
 * DayRowBase rows. Subclasses supply AdjustViewStart, which aligns FirstDate; the navigation, drag
 * and selection code here calls it and then selects the current range in the selected group. A
 * height change after initialization records FirstDate as pending, and LayoutChildren then posts
 * ForceLayout through the host's BeginInvoke so that the start date is realigned, or the scroll
 * reset, after the current layout pass.
 */
using C1.MisaVia;
using C1.Framework;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.MisaVia.UI
{
  internal abstract class MonthViewBase : ViewBase
  {
    protected abstract void AdjustViewStart(DateTime firstDate, bool normalizeDate);

    #region ctors
    internal MonthViewBase(ScheduleEngine schedule, CalendarInfo provider) : base(schedule, provider)
    {
      HitTestable = true;
    }
    #endregion

    #region protected properties
    internal override TimeSpan GetSlotDuration()
    {
      return TimeSpan.FromDays(1);
    }
    #endregion

    #region public methods
    internal int GetDateTop(DateTime dt)
    {
      return ((DayRowBase)GetGroups()[0]).GetDateTop(dt);
    }
    #endregion

    #region protected methods
    internal override void NavigateToDate(DateTime date, bool firstRow)
    {
      // A pending realignment is retargeted to the navigated date so that the deferred ForceLayout
      // does not move the view back.
      if (_pendingStartDate != null)
        _pendingStartDate = date;
      // The start snaps to the first of the month only for WeekTabMonthView and only when firstRow
      // is set.
      AdjustViewStart(date, firstRow && this is WeekTabMonthView);
      if (firstRow)
      {
        DateTime dt = date.Date;
        GetSchedule().SetSelectionInterval(dt, dt.AddDays(1));
      }
      else
      {
        SetSelectionDays(GetDayCount() - 1);
      }
      foreach (DayRowBase m in GetGroups())
      {
        if (m.Group.IsSelected)
        {
          m.SelectRange(GetSchedule().CurrentDate, GetSchedule().SelectionEnd);
          break;
        }
      }
      SetDirty(); // force the view to redraw itself after CurrentDate prop change
    }
    protected override bool ApplyDragPosition(AppointmentElement element, Point point, DateTime date)
    {
      // The start moves by the distance from the drag start to the drop date, counted from the
      // last accepted start: a drag from Jan 3 to Jan 5 with a last accepted start of Jan 3 10:00
      // gives Jan 5 10:00. When no drag start value is set, the element's start time is used
      // instead.
      bool changed = base.ApplyDragPosition(element, point, date);
      Appointment app = element.Appointment;
      DateTime oldStart = app.Start;
      DateTime dragStart = app.DragStartValue;
      if (dragStart == DateTime.MinValue)
        dragStart = element.StartTime;
      app.Start = app.LastAcceptedStart.Add(date.Subtract(dragStart));
      return changed || app.Start != oldStart;
    }
    internal override void SyncDateFromGroups()
    {
      DateTime date = DateTime.MinValue;
      // Each pass overwrites date, so the last group's top visible date decides.
      foreach (DayRowBase item in GetGroups())
      {
        date = item.GetTopVisibleDate();
      }
      if (date != DateTime.MinValue && date != FirstDate)
        AdjustViewStart(date, false);
    }
    // moves the current selection into the visible range keeping its day offset within the week
    protected void SetSelectionDays(int days)
    {
      DateTime dt = GetSchedule().CurrentDate;
      DateTime et = GetSchedule().SelectionEnd;
      // Example with weeks starting Monday: for FirstDate Monday Jan 1 and a current date of
      // Wednesday Mar 13 10:00, the offset is 2, giving Jan 3 10:00; an end at midnight becomes
      // the following midnight, Jan 4.
      if (dt.Date < FirstDate || dt.Date > FirstDate.AddDays(days))
      {
        int dayOffset = (int)dt.Subtract(CalendarSettings.GetWeekStartDate(dt)).TotalDays;
        dt = FirstDate.AddDays(dayOffset) + dt.TimeOfDay;
        if (et.TimeOfDay.Ticks != 0)
          et = FirstDate.AddDays(dayOffset) + et.TimeOfDay;
        else
          et = FirstDate.AddDays(dayOffset + 1);
      }
      GetSchedule().SetSelectionInterval(dt, et);
    }
    protected internal override void BuildVisibleDates(DateTime date)
    {
      VisibleDays = new List<DateTime>(GetDayCount());
      DateTime dt = FirstDate;
      for (int i = 0; i < GetDayCount(); i++)
      {
        VisibleDays.Add(dt);
        dt = dt.AddDays(1);
      }
      VisibleDays.Sort();
      foreach (DayRowBase wk in GetGroups())
      {
        wk.RefreshDayCells();
      }
      if (GetGroups().Count > 0)
        base.RebuildLayout(false);
    }
    protected override void LayoutChildren(Graphics g)
    {
      Rectangle cntBnd = ContentBounds;
      Point ptLoc = cntBnd.Location;
      Size sz = Size.Empty;
      int itemOffset = GetGroupSpacing();
      // Use the already set width (i.e. PreferredWidth on designer) for AutoSize children
      foreach (Element el in this.Children)
      {
        if (el.AutoSize)
        {
          el.SetFlags(Element.ElementFlags.AutoSized, true);
          el.Layout(g);
        }
      }
      // Groups sit left to right, each followed by the group spacing. Zero-width groups take no
      // space, the tallest group sets the height, and the trailing spacing is taken off the width.
      if (GetStyles().GroupTabStyle == GroupTabStyle.Office2016)
        ptLoc.Offset(4, 0);
      foreach (ViewGroup item in this.GetGroups())
      {
        item.Location = ptLoc;
        if (item.Width > 0)
          ptLoc.Offset(item.Width + itemOffset, 0);
        if (item.Height > sz.Height)
          sz.Height = item.Height;
      }
      sz.Width = ptLoc.X - cntBnd.X;
      sz.Width -= itemOffset; // remove last item width extension if any
      SizeToContent(g, false, sz);
      foreach (ViewGroup wk1 in GetGroups())
      {
        wk1.CheckRowsHeaderSize();
      }
      foreach (ViewGroup wk in GetGroups())
      {
        if (wk.IsDirty)
          wk.Layout(g);
      }
      foreach (Element el1 in this.Children)
      {
        if (el1.IsDirty)
          el1.Layout(g);
      }
      // ForceLayout is posted only once; _forceLayout blocks a second post until ForceLayout
      // clears it.
      if (_pendingStartDate != null && _forceLayout == null)
        _forceLayout = GetHostControl().BeginInvoke(new Action(ForceLayout));
    }
    protected void ResetScroll()
    {
      // Scrolling is negative: the view rolls down by the top of the first shown date's row.
      int rollDownBy = -GetDateTop(FirstDate);
      if (GetHostControl().ScrollPosition.Y != rollDownBy)
        GetHostControl().ScrollPosition = new Point(0, rollDownBy);
      foreach (ViewGroup item in GetGroups())
      {
        item.RestorePosition();
      }
    }
    public override Point GetScrollOrigin()
    {
      if (GetGroups().Count == 0)
        return new Point(0, 0);
      DayRowBase wk = ((DayRowBase)GetGroups()[0]);
      int height = 0;
      // The origin is the total height of the rows above the first group's content row.
      for (int i = 0; i < wk.GetRowIndex(); i++)
        height += wk.Rows[i].Height;
      return new Point(0, height);
    }
    internal override void HandleResize(Size prevSize, Size newSize)
    {
      if ((GetSchedule().IsInitialized) && (!GetSchedule().Disposing) && _pendingStartDate == null)
      {
        // Only a height change records FirstDate as the date to restore after layout.
        if (prevSize.Height != newSize.Height)
          _pendingStartDate = FirstDate;
      }
      base.HandleResize(prevSize, newSize);
    }
    #endregion

    #region private methods
    private void ForceLayout()
    {
      // The view is realigned when the pending date differs from FirstDate; otherwise only the
      // scroll and the group positions are reset. Both paths clear the pending state so that a
      // later resize can record again.
      if (_pendingStartDate != null && _pendingStartDate.Value != FirstDate)
      {
        AdjustViewStart(_pendingStartDate.Value, false);
        _pendingStartDate = null;
        _forceLayout = null;
      }
      else
      {
        ResetScroll();
        _pendingStartDate = null;
        _forceLayout = null;
      }
    }
    #endregion

    #region private fields
    private DateTime? _pendingStartDate = null;
    private IAsyncResult _forceLayout = null;
    #endregion
  }
}
