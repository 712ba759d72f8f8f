/*
 * Draws a one-pixel vertical bar and a chevron inside the bounds left after the style deflates
 * them. The pen uses the render style's fore color, or black when that color is transparent.
 */
using System.Drawing;

using C1.Framework;

namespace C1.Win.MisaVia.UI
{
    /// <summary>
    /// Draws a bar with a chevron next to it, at the left edge when backArrow is set (back arrow)
    /// and mirrored at the right otherwise.
    /// </summary>
    internal class ArrowElement : ValueElement
    {
        bool backArrow;

        internal ArrowElement(Style style, bool backArrow)
            : base(style, " ")
        {
            this.backArrow = backArrow;
        }

        public override void RenderContent(Graphics g, Rectangle r)
        {
            r = Style.Deflate(r);
            if (r.Width > 0 && r.Height > 0)
            {
                Style renderStyle = RenderStyle;
                using (Pen pen = (renderStyle.ForeColor == Color.Transparent) ? new Pen(Color.Black, 1f) : new Pen(renderStyle.ForeColor, 1f))
                {
                    // Both w and h end up as the smaller of width minus 5 and half of height minus
                    // 2. For example, a 20 by 30 area gives w 15 and h 14, so both become 14. Then
                    // shift = 15 - 14 = 1 centers the 28-pixel chevron vertically.
                    int w = r.Width - 5;
                    int h = (r.Height - 2) / 2;
                    if (h > w)
                    {
                        h = w;
                    }
                    else
                    {
                        w = h;
                    }
                    int shift = r.Height / 2 - h;
                    if (backArrow)
                    {
                        // The bar sits 2 pixels in from the edge, and the chevron's point sits 5
                        // pixels in, pointing toward the bar.
                        g.DrawLine(pen, r.Left + 2, r.Top, r.Left + 2, r.Bottom);
                        Point endPoint = new Point(r.Left + 5, r.Top + h + shift);

                        g.DrawLine(pen, r.Left + 5 + w, r.Top + shift, endPoint.X, endPoint.Y);
                        g.DrawLine(pen, endPoint.X, endPoint.Y, r.Left + 5 + w, r.Top + shift + 2 * h);
                    }
                    else
                    {
                        g.DrawLine(pen, r.Right - 2, r.Top, r.Right - 2, r.Bottom);
                        Point endPoint = new Point(r.Right - 5, r.Top + h + shift);

                        g.DrawLine(pen, r.Right - 5 - w, r.Top + shift, endPoint.X, endPoint.Y);
                        g.DrawLine(pen, endPoint.X, endPoint.Y, r.Right - 5 - w, r.Top + shift + 2 * h);
                    }
                }
            }
        }
    }
}
