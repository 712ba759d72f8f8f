using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia.UI
{
    /// <summary>
    /// Clickable date caption for a day column or a week-view day header; clicking it opens that
    /// single date in the schedule.
    /// </summary>
    internal class DateLabel : ValueElement
    {
        protected DateTime CellDate;
        Style normalStyle;
        Style selectedStyle;

        System.Globalization.CultureInfo cultInfo;
        bool isDay;
        string zeroFormat;

        /// <summary>
        /// Convenience overload that builds a non-day label, so the caption always shows the full
        /// date pattern.
        /// </summary>
        internal DateLabel(Style style, Style selectedStyle, DateTime time, System.Globalization.CultureInfo cultInfo, string zeroFormat = "%d") :
            this(style, selectedStyle, time, cultInfo, false, zeroFormat)
        { }

        internal DateLabel(Style style, Style selectedStyle, DateTime time, System.Globalization.CultureInfo cultInfo, bool isDay, string zeroFormat)
            : base(style, time.ToString(style.Format, cultInfo))
        {
            this.zeroFormat = zeroFormat;
            CellDate = time;
            normalStyle = style;
            this.selectedStyle = selectedStyle;
            this.cultInfo = cultInfo;
            this.isDay = isDay;
            if (isDay)
            {
                // Day labels show the full date only on the first of a month; other days use the
                // zero format (by default "%d", the bare day number).
                SetFullDate(CellDate.Day == 1);
            }
            else
            {
                SetFullDate(true);
            }

            Focusable = true;
            HitTestable = true;
            ShowFocusRectangle = false;
        }

        public System.DateTime GetCellDate()
        {
            return CellDate;
        }

        public bool IsSelectedStyle()
        {
            return Style == selectedStyle;
        }

        public void SetSelectedStyle(bool value)
        {
            if (value)
            {
                Style = selectedStyle;
            }
            else
            {
                Style = normalStyle;
            }
        }

        bool fullDate = true;

        public bool IsFullDate()
        {
            return fullDate;
        }

        public void SetFullDate(bool value)
        {
            fullDate = value;
            if (value)
            {
                // The style's format is turned into a date pattern; for day labels the year parts
                // are stripped below, except on January 1.
                string str = Utils.ParseDateFormatIntoDatePattern(Style.Format, cultInfo).Trim();
                if (isDay)
                {
                    if (!(CellDate.Day == 1 && CellDate.Month == 1))
                    {
                        string separator = cultInfo.DateTimeFormat.DateSeparator;
                        // Removing the year can leave a dangling comma or separator, as in "d/M/"
                        // from "d/M/yyyy", and the checks below trim one from each end.
                        str = str.Replace("y", "").Trim();
                        str = str.Replace("Y", "").Trim();

                        if (str.EndsWith(",") || str.EndsWith(separator))
                        {
                            str = str.Remove(str.Length - 1, 1).Trim();
                        }
                        if (str.StartsWith(",") || str.StartsWith(separator))
                        {
                            str = str.Remove(0, 1).Trim();
                        }
                    }
                }
                Value = CellDate.Date.ToString(str, cultInfo);
            }
            else
            {
                // The zero format is used as a .NET custom pattern; "%d" forces the single "d" to
                // be read as day of month, not as the short-date standard format.
                Value = CellDate.Date.ToString(zeroFormat, cultInfo);
            }
        }

        public override void OnClick(EventArgs e)
        {
            ((ScheduleEngine)HostControl).GetSchedule().ShowDates(new DateTime[] { CellDate });
            base.OnClick(e);
        }
    }
}
