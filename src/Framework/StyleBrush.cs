using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace C1.Framework
{
	public partial class Style
	{
		Brush brush;
		Rectangle brushRect;

		void ResetBrush()
		{
			if (brush != null)
				brush.Dispose();
			brush = null;
		}

		void CloneBrush()
		{
			brush = null;
		}

		/// <summary>
		/// Brush of the background for r, or null when there is nothing to paint.
		/// </summary>
		internal Brush GetBackBrush(Rectangle r)
		{
			if (brush != null && (gradientMode == GradientMode.None || brushRect == r))
				return brush;
			ResetBrush();
			brushRect = r;
			if (gradientMode == GradientMode.None)
				return brush = backColor.A == 0 ? null : new SolidBrush(backColor);
			if (gradientMode == GradientMode.Radial)
			{
				GraphicsPath path = new GraphicsPath();
				path.AddEllipse(r);
				PathGradientBrush pb = new PathGradientBrush(path);
				pb.CenterPoint = new PointF(r.X + r.Width * gradientCenter.X / 100f, r.Y + r.Height * gradientCenter.Y / 100f);
				pb.CenterColor = backColor;
				pb.SurroundColors = new Color[] { backColor2 };
				if (gradientBlend != null)
					pb.Blend = gradientBlend;
				return brush = pb;
			}
			float angle = gradientMode == GradientMode.Vertical ? 90 : gradientMode == GradientMode.ForwardDiagonal ? 45 : gradientMode == GradientMode.BackwardDiagonal ? 135 : 0;
			LinearGradientBrush lb = new LinearGradientBrush(r, backColor, backColor2, angle);
			if (interpolationColors != null)
				lb.InterpolationColors = interpolationColors;
			else if (gradientBlend != null)
				lb.Blend = gradientBlend;
			return brush = lb;
		}
	}
}
