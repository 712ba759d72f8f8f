using System;

using System.Drawing;
using System.Windows.Forms;
using C1.Framework;

namespace C1.Win.MisaVia.UI
{
    /// <summary>
    /// Link strip at a view edge that jumps to the nearest earlier or later appointment; it starts
    /// disabled until SetDate gives it a goal other than its own date.
    /// </summary>
    internal class DateLinkPanel : DockPanel
    {
        #region Private data
        DateTime date;
        DateTime goalDate;
        Element textElement;
        Element element;
        #endregion

        #region Initialization & disposal
        internal DateLinkPanel(Style style, string value, bool renderGoBackArrow, TextDirection textDirection, DateTime date)
        {
            goalDate = this.date = date;

            base.Style = style.Clone();
            base.Style.Disabled = base.Style.Clone();

            // Disabled backgrounds are darkened by 16 per channel, clamped at 0.
            base.Style.Disabled.BackColor = ChangeColor(base.Style.BackColor, false);
            base.Style.Disabled.BackColor2 = ChangeColor(base.Style.BackColor2, false);

            Style oldHotStyle = new Style();
            oldHotStyle.ForeColor = style.ForeColor == Color.Transparent ? Color.Black : style.ForeColor;
            oldHotStyle.VerticalAlignment = Alignment.Center;
            oldHotStyle.HorizontalAlignment = Alignment.Center;

            if (style.Hot != null)
            {
                oldHotStyle.Hot = oldHotStyle.Clone();
                if (style.Hot.ForeColor != Color.Transparent)
                {
                    oldHotStyle.Hot.ForeColor = style.Hot.ForeColor;
                }
            }

            oldHotStyle.Disabled = oldHotStyle.Clone();
            oldHotStyle.Disabled.ForeColor = ChangeColor(oldHotStyle.ForeColor, true);

            Style distanceStyle = oldHotStyle.Clone();
            distanceStyle.Padding = new Thickness(2);

            AddChild(new TextElement(""), DockStyle.Top);
            this.element = new ArrowElement(distanceStyle, renderGoBackArrow);
            AddChild(element, DockStyle.Top);
            AddChild(new TextElement(""), DockStyle.Bottom);
            this.textElement = new LabelElement(oldHotStyle, value, textDirection);
            AddChild(textElement, DockStyle.Fill);

            // Children 0 and 2 are the empty top and bottom spacers, added in that order, each 7
            // pixels high.
            this.Children[0].Height = this.Children[2].Height = 7;

            Focusable = true;
            HitTestable = true;
            ShowFocusRectangle = false;
            Enabled = false;
        }

        /// <summary>
        /// Shifts one color channel. Toward disabled, dark values lighten a lot and bright ones dim
        /// slightly: 40 gives 120, 100 gives 130, 200 gives 180.
        /// </summary>
        private static int ChangeColor(int index, bool toDisabled)
        {
            if (toDisabled)
            {
                if (index < 60)
                {
                    index = index + 80;
                }
                else if (index < 180)
                {
                    index = index + 30;
                }
                else
                {
                    index = index - 20;
                }
            }
            else
            {
                index = Math.Max(0, index - 16);
            }
            return index;
        }

        private static Color ChangeColor(Color origColor, bool toDisabled)
        {
            int red = ChangeColor((int)origColor.R, toDisabled);
            int green = ChangeColor((int)origColor.G, toDisabled);
            int blue = ChangeColor((int)origColor.B, toDisabled);
            return Color.FromArgb((int)origColor.A, red, green, blue);
        }
        #endregion

        #region Overrides
        protected override void OnStateChanged(C1.Framework.Element.ElementFlags oldFlags)
        {
            if (this.textElement != null)
            {
                // Hover is mirrored onto the arrow and the text so they highlight with the panel.
                this.element.IsHot = this.textElement.IsHot = this.IsHot;
            }
            base.OnStateChanged(oldFlags);
        }

        public override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // Navigation happens after the base click handling and only for the left button.
            if (((System.Windows.Forms.MouseEventArgs)e).Button == System.Windows.Forms.MouseButtons.Left)
            {
                ((ScheduleEngine)this.HostControl).GetSchedule().GoToDate(this.goalDate);
            }
        }
        #endregion

        #region DateLinkPanel internal members
        internal DateTime GetDate()
        {
            return this.goalDate;
        }

        internal void SetDate(DateTime value)
        {
            this.goalDate = value;
            Element element = this.element;
            bool flag;
            // The link is enabled only when the goal date differs from the panel's own date.
            this.textElement.Enabled = flag = (base.Enabled = this.goalDate != this.date);
            element.Enabled = flag;
        }
        #endregion
    }

    internal class PreviousLinkPanel : DateLinkPanel
    {
        internal PreviousLinkPanel(Style style, string value, TextDirection textDirection, DateTime date)
            : base(style, value, true, textDirection, date)
        {
            Style revStyle = Style.Disabled;
            Style thisStyle = Style;
            // The rounded corners sit on the side facing away from the previous link.
            Corners corners = new Corners(0, 6, 0, 6);
            thisStyle.Corners = corners;
            revStyle.Corners = corners;
            if (Style.Hot != null)
            {
                Style.Hot.Corners = new Corners(0, 6, 0, 6);
            }
        }
    }

    internal class NextLinkPanel : DateLinkPanel
    {
        internal NextLinkPanel(Style style, string value, TextDirection textDirection, DateTime date)
            : base(style, value, false, textDirection, date)
        {
            Style revStyle = Style.Disabled;
            Style thisStyle = Style;
            Corners corners = new Corners(6, 0, 6, 0);
            thisStyle.Corners = corners;
            revStyle.Corners = corners;
            if (Style.Hot != null)
            {
                Style.Hot.Corners = new Corners(6, 0, 6, 0);
            }
        }
    }
}
