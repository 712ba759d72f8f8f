/*
 * Draws the arrow part of a group tab as a right triangle with its side equal to the smaller of
 * the height minus 3 and the width. The triangle is filled with the style's background brush over
 * a 3 px strip along the bottom and outlined by the border pen. The shape is mirrored to the right
 * edge when right-to-left is enabled, and tiny areas get only a vertical line.
 */
namespace C1.Win.MisaVia.UI
{
	internal class GroupTabArrow : C1.Framework.Element
	{
		/**
		 * Fields
		 */
		private bool rightToLeft;

		/**
		 * Methods
		 */
		internal GroupTabArrow(C1.Framework.Style obStyle, bool blnEnableRightToLeft)
			: base(obStyle)
		{
			rightToLeft = blnEnableRightToLeft;
			SetFlags(C1.Framework.Element.ElementFlags.AutoColored, false);
		}

		public override void RenderContent(System.Drawing.Graphics g, System.Drawing.Rectangle r)
		{
			if (r.Width > 0 && r.Height > 0)
			{
				int intX = r.Left;
				int intY = r.Top;
				// With height 20 and width 30 the side is 17, and it is never less than 1.
				int intHeight = System.Math.Max(1, System.Math.Min(Height - 3, Width));
				// In right-to-left mode the triangle is anchored to the right edge of the area
				// instead of the left.
				int intLeft = rightToLeft ? ((r.Right - intHeight) + 1) : intX;
				using (System.Drawing.Pen obPen = new System.Drawing.Pen(RenderStyle.BorderBrush))
				{
					// Render
					if (intHeight > 1)
					{
						int intBottom = r.Bottom - 3;
						int intRight = intLeft + intHeight - 1;
						// With a null brush nothing is filled, but the outline is still drawn.
						System.Drawing.Brush obFill = RenderStyle.BackBrushProvider.GetBrush(r);

						if (obFill != null)
						{
							if (this.rightToLeft)
							{
								g.FillPolygon(obFill, new System.Drawing.Point[] {
									new System.Drawing.Point(intLeft, intBottom),
									new System.Drawing.Point(intRight, intY),
									new System.Drawing.Point(intRight, intBottom)
								});
							}
							else
							{
								g.FillPolygon(obFill, new System.Drawing.Point[] {
									new System.Drawing.Point(intLeft, intY),
									new System.Drawing.Point(intLeft, intBottom),
									new System.Drawing.Point(intRight, intBottom)
								});
							}

							// The strip under the triangle covers the element's full width.
							g.FillRectangle(obFill, intX, intBottom, Width, 3);
						}
						if (rightToLeft)
						{
							// Slope, bottom edge from the left of the area, and a short vertical
							// edge at the left, mirroring the left-to-right branch.
							g.DrawLine(obPen, intLeft - 1, intBottom, intRight, intY);
							g.DrawLine(obPen, r.Left, intBottom, intLeft, intBottom);
							g.DrawLine(obPen, r.Left, intBottom, r.Left, r.Bottom);
						}
						else
						{
							g.DrawLine(obPen, intLeft - 1, intY, intRight, intBottom);
							g.DrawLine(obPen, intRight, intBottom, r.Right - 1, intBottom);
							g.DrawLine(obPen, r.Right - 1, intBottom, r.Right - 1, r.Bottom);
						}
					}
					else
					{
						// When the side is only 1 px, a single vertical line replaces the arrow.
						g.DrawLine(obPen, intX, intY, intX, r.Bottom);
					}
				}
			}
		}
	}
}
