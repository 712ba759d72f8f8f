/*
 * A 14 by 14 button that, when clicked, shows the date of the DayCell it sits in, and that offers
 * a localized tooltip. All instances share one static style, built once by the static constructor,
 * with a 12-point Webdings font, a hand cursor and a semi-transparent gray brush.
 */
using System;
using System.Windows.Forms;
using C1.Framework;
using C1.Win.MisaVia.Localization;

namespace C1.Win.MisaVia.UI
{
    internal class MoreAppointmentsButton : ButtonElement, IToolTipElement
    {
        static Style style;
        ViewBase view;

        #region Initalization

        static MoreAppointmentsButton()
        {
            style = new Style();
            style.Padding = style.Margins = new Thickness(0);
            style.Font = new System.Drawing.Font("Webdings", 12);
            style.Cursor = Cursors.Hand;
            style.ForeBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(128, 106, 106, 106));
            style.HorizontalAlignment = style.VerticalAlignment = Alignment.Center;
        }

        internal MoreAppointmentsButton(ViewBase view)
        {
            this.view = view;
            char arrowChar = '6';

            TextElement textEl = new TextElement(arrowChar.ToString());
            textEl.Style = style;
            this.Children.Add(textEl);

            Height = 14;
            Width = 14;

            HitTestable = true;
        }
        #endregion Initalization

        /// <summary>
        /// Walks up to the enclosing DayCell. When there is none, the click only reaches the base
        /// handler.
        /// </summary>
        public override void OnClick(EventArgs e)
        {
            DayCell cell =
                (DayCell)GetParentOfType(typeof(DayCell));
            if (cell != null)
            {
                view.GetSchedule().ShowDates(new DateTime[] { cell.StartTime });
            }
            base.OnClick(e);
        }

        #region IToolTipElement Members

        /// <summary>
        /// Read on each access from the "MoreAppointments" entry for the schedule's calendar
        /// culture.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return C1.Win.MisaVia.Localization.Strings.MisaVia.MiscStrings["MoreAppointments", ((ScheduleEngine)this.HostControl).GetSchedule().CalendarInfo.CultureInfo];
            }
        }

        #endregion
    }
}
