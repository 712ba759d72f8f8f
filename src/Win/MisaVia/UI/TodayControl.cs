/*
 * Navigation panels that send the schedule to a target date. DateLinkPanel stacks an empty spacer,
 * an ArrowElement, another spacer and a label, and it starts disabled. SetDate enables it only
 * when the goal date differs from the date it was built with, and a left click then calls GoToDate
 * with that goal. PreviousLinkPanel draws the back arrow and NextLinkPanel the forward one, and
 * each gives its normal, disabled and hot styles mirror-image Corners values.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using C1.Framework;

namespace C1.Win.MisaVia.UI
{
    internal class DateLinkPanel : DockPanel
    {
        #region Private data
        DateTime date;
        /// <summary>
        /// The target of a click. It starts equal to date and is changed only by SetDate.
        /// </summary>
        DateTime goalDate;
        Element textElement;
        Element arrowElement;
        #endregion

        #region Initialization & disposal
        internal DateLinkPanel(Style style, string value, bool renderGoBackArrow, TextDirection textDirection, DateTime date)
        {
            goalDate = this.date = date;

            base.Style = style.Clone();
            // The disabled style starts from the panel style; both of its back colors are then
            // darkened by ChangeColor with toDisabled false.
            base.Style.Disabled = base.Style.Clone();

            base.Style.Disabled.BackColor = ChangeColor(base.Style.BackColor, false);
            base.Style.Disabled.BackColor2 = ChangeColor(base.Style.BackColor2, false);

            Style textStyle = new Style();
            // Text and arrow take the panel's fore color, or black when it is transparent. A hot
            // fore color is copied only when the panel has a hot style whose fore color is not
            // transparent.
            textStyle.ForeColor = style.ForeColor == Color.Transparent ? Color.Black : style.ForeColor;
            textStyle.VerticalAlignment = Alignment.Center;
            textStyle.HorizontalAlignment = Alignment.Center;

            if (style.Hot != null)
            {
                textStyle.Hot = textStyle.Clone();
                if (style.Hot.ForeColor != Color.Transparent)
                {
                    textStyle.Hot.ForeColor = style.Hot.ForeColor;
                }
            }

            textStyle.Disabled = textStyle.Clone();
            // The disabled text color is shifted channel by channel by ChangeColor with toDisabled
            // true.
            textStyle.Disabled.ForeColor = ChangeColor(textStyle.ForeColor, true);

            Style arrowStyle = textStyle.Clone();
            arrowStyle.Padding = new Thickness(2);

            AddChild(new TextElement(""), DockStyle.Top);
            this.arrowElement = new ArrowElement(arrowStyle, renderGoBackArrow);
            AddChild(arrowElement, DockStyle.Top);
            AddChild(new TextElement(""), DockStyle.Bottom);
            this.textElement = new LabelElement(textStyle, value, textDirection);
            AddChild(textElement, DockStyle.Fill);

            // Children 0 and 2 are the empty top and bottom spacers, added in that order, each 7
            // pixels high.
            this.Children[0].Height = this.Children[2].Height = 7;

            Focusable = true;
            HitTestable = true;
            ShowFocusRectangle = false;
            // The panel starts disabled; only SetDate enables it.
            Enabled = false;
        }

        /// <summary>
        /// Adjusts one color channel. For disabled text, dark channels gain 80, middle ones gain 30
        /// and light ones lose 20, so 50 becomes 130, 100 becomes 130 and 200 becomes 180.
        /// Otherwise the channel is darkened by 16 and held at 0 or above, so 200 becomes 184 and
        /// 10 becomes 0.
        /// </summary>
        private static int ChangeColor(int channel, bool toDisabled)
        {
            if (toDisabled)
            {
                if (channel < 60)
                {
                    channel = channel + 80;
                }
                else if (channel < 180)
                {
                    channel = channel + 30;
                }
                else
                {
                    channel = channel - 20;
                }
            }
            else
            {
                channel = Math.Max(0, channel - 16);
            }
            return channel;
        }

        private static Color ChangeColor(Color origColor, bool toDisabled)
        {
            int red = ChangeColor(origColor.R, toDisabled);
            int green = ChangeColor(origColor.G, toDisabled);
            int blue = ChangeColor(origColor.B, toDisabled);
            // Alpha is kept unchanged.
            return Color.FromArgb(origColor.A, red, green, blue);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Copies the panel's hot state to the arrow and the text so that they highlight together.
        /// textElement is null until the constructor assigns it, and the check covers calls made
        /// before then.
        /// </summary>
        protected override void OnStateChanged(C1.Framework.Element.ElementFlags oldFlags)
        {
            if (this.textElement != null)
            {
                this.arrowElement.IsHot = this.textElement.IsHot = this.IsHot;
            }
            base.OnStateChanged(oldFlags);
        }

        /// <summary>
        /// The base handler runs first; only a left click navigates.
        /// </summary>
        public override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (((MouseEventArgs)e).Button == MouseButtons.Left)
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

        /// <summary>
        /// Panel, arrow and text are enabled together only when the goal differs from the panel's
        /// own date. For example, a goal equal to that date keeps all three disabled.
        /// </summary>
        internal void SetDate(DateTime value)
        {
            this.goalDate = value;
            this.arrowElement.Enabled = this.textElement.Enabled = base.Enabled = this.goalDate != this.date;
        }
        #endregion
    }

    internal class PreviousLinkPanel : DateLinkPanel
    {
        internal PreviousLinkPanel(Style style, string value, TextDirection textDirection, DateTime date)
            : base(style, value, true, textDirection, date)
        {
            Style disabledStyle = Style.Disabled;
            Style thisStyle = Style;
            Corners corners = new Corners(0, 6, 0, 6);
            thisStyle.Corners = corners;
            disabledStyle.Corners = corners;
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
            Style disabledStyle = Style.Disabled;
            Style thisStyle = Style;
            Corners corners = new Corners(6, 0, 6, 0);
            thisStyle.Corners = corners;
            disabledStyle.Corners = corners;
            if (Style.Hot != null)
            {
                Style.Hot.Corners = new Corners(6, 0, 6, 0);
            }
        }
    }
}
