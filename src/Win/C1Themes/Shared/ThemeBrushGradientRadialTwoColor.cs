/*
 * Defines the radial gradient brushes, which paint an ellipse around the drawing rectangle through
 * a GDI+ PathGradientBrush. The base keeps the gradient center as percentages of the ellipse
 * bounds and builds the path brush. The two-color brush adds a center color, a surround color and
 * an optional Blend, while the multi-color brush adds a ColorBlend. Each subclass serializes the
 * center first and its own fields after, and reads them back in that order.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using C1.Win.C1Themes.Shared.Utils;
using DrawingColor = System.Drawing.Color;
using DrawingRectangle = System.Drawing.Rectangle;
using DrawingPoint = System.Drawing.Point;

namespace C1.Win.C1Themes.Shared
{
	internal abstract class RadialThemeBrushBase : ThemeBrush
	{
		/// <summary>
		/// Measured in percent of the ellipse's width and height from its top-left corner; (50, 50)
		/// is the middle.
		/// </summary>
		private DrawingPoint _centerPoint = _defaultCenterPoint;

		protected PathGradientBrush CreateEllipseBrush(DrawingRectangle rect)
		{
			PathGradientBrush res;
			DrawingRectangle ellipseRect = rect;
			using (GraphicsPath grPath = new GraphicsPath())
			{
				// Growing the rectangle by a quarter of its size on each side makes the ellipse
				// 1.5 times as wide and tall, so the rectangle's corners fall inside it and get
				// painted. For a 100 by 40 rectangle at (0, 0), the ellipse bounds become (-25,
				// -10, 150, 60). Because of integer division, a width below 4 adds nothing.
				ellipseRect.Inflate(rect.Width / 4, rect.Height / 4);
				grPath.AddEllipse(ellipseRect);
				res = new PathGradientBrush(grPath);
			}
			// With the default (50, 50) and those bounds, the center is (-25 + 75, -10 + 30) =
			// (50, 20), the middle of the original rectangle.
			res.CenterPoint = new DrawingPoint(ellipseRect.Left + (int)(_centerPoint.X * ellipseRect.Width / 100f), ellipseRect.Top + (int)(_centerPoint.Y * ellipseRect.Height / 100f));
			return res;
		}

		protected override void SerializeTo(ThemeValueStore writer)
		{
			writer.Write(ThemeValueConverter.ToString(_centerPoint));
		}

		protected override bool DeserializeFrom(Utils.ThemeValueStore reader)
		{
			if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _centerPoint) == false)
			{
				return false;
			}
			return true;
		}

		public override void CopyFrom(ThemeBrush source)
		{
			RadialThemeBrushBase src = source as RadialThemeBrushBase;
			if (src == null)
			{
				return;
			}
			_centerPoint = src._centerPoint;
		}

		/// <summary>
		/// Returns true because both the ellipse and its center are computed from the rectangle.
		/// </summary>
		public override bool IsSizeDependent()
		{
			return true;
		}

		public DrawingPoint CenterPoint
		{
			get
			{
				return _centerPoint;
			}
			set
			{
				_centerPoint = value;
			}
		}

		private static readonly DrawingPoint _defaultCenterPoint = new DrawingPoint(50, 50);
	}

#pragma warning disable 1591
	internal class TwoColorRadialThemeBrush : RadialThemeBrushBase
	{
        private static readonly DrawingColor _defaultCenterColor = DrawingColor.Transparent;
        private static readonly DrawingColor _defaultSurroundColor = DrawingColor.Transparent;
        private DrawingColor _centerColor = _defaultCenterColor;
        private DrawingColor _surroundColor = _defaultSurroundColor;
        /// <summary>
        /// Null leaves the PathGradientBrush's default falloff in place.
        /// </summary>
        private Blend _blend;

		protected override void SerializeTo(ThemeValueStore writer)
		{
			base.SerializeTo(writer);
			writer.Write(ThemeValueConverter.ToString(CenterColor));
			writer.Write(ThemeValueConverter.ToString(SurroundColor));
			writer.Write(ThemeValueConverter.ToString(Blend));
		}

		protected override bool DeserializeFrom(Utils.ThemeValueStore reader)
		{
			if (base.DeserializeFrom(reader) == false)
			{
				return false;
			}

			if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _centerColor) == false)
			{
				return false;
			}

			if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _surroundColor) == false)
			{
				return false;
			}

			if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _blend) == false)
			{
				return false;
			}

			return true;
		}

		public override void CopyFrom(ThemeBrush source)
		{
			// Any radial source passes on its center point. Colors and Blend are copied only from
			// a two-color radial source, and the Blend object is then shared.
			base.CopyFrom(source);

			TwoColorRadialThemeBrush brush = source as TwoColorRadialThemeBrush;
			if (brush == null)
			{
				return;
			}
			_centerColor = brush._centerColor;
			_surroundColor = brush._surroundColor;
			_blend = brush._blend;
		}

		public override Brush CreateBrush(DrawingRectangle rect)
		{
			// A zero width or height yields null before any path is built.
			if (rect.Width == 0 || rect.Height == 0)
			{
				return null;
			}

			PathGradientBrush brush = CreateEllipseBrush(rect);

			brush.CenterColor = _centerColor;
			// A single surround color is used all around the ellipse edge.
			brush.SurroundColors = new DrawingColor[] { _surroundColor };
			if (_blend != null)
			{
				brush.Blend = _blend;
			}
			return brush;
		}

		public override bool Equals(object obj)
		{
			TwoColorRadialThemeBrush brush = obj as TwoColorRadialThemeBrush;
			// Colors compare by ARGB and the Blend through ThemeValueConverter.ArraysAreEqual.
			return brush != null && CenterPoint == brush.CenterPoint &&
				CenterColor.ToArgb() == brush.CenterColor.ToArgb() &&
				SurroundColor.ToArgb() == brush.SurroundColor.ToArgb() &&
				ThemeValueConverter.ArraysAreEqual(Blend, brush.Blend);
		}

		public override int GetHashCode()
		{
			// Built from the same values Equals compares, with the Blend reduced to its factor
			// count.
			return CenterPoint.X ^ CenterPoint.Y ^ CenterColor.ToArgb()
				^ SurroundColor.ToArgb() ^ (Blend == null ? 0 : Blend.Factors.Length);
		}

		public DrawingColor CenterColor
		{
			get
			{
				return _centerColor;
			}
			set
			{
				_centerColor = value;
			}
		}

		public DrawingColor SurroundColor
		{
			get
			{
				return _surroundColor;
			}
			set
			{
				_surroundColor = value;
			}
		}

		public Blend Blend
		{
			get
			{
				return _blend;
			}
			set
			{
				_blend = value;
			}
		}
	}
#pragma warning restore 1591

	/// <summary>
	/// Radial gradient through the several colors of a ColorBlend, running from the ellipse edge
	/// toward the center point.
	/// </summary>
	internal class MultiColorRadialThemeBrush : RadialThemeBrushBase
	{
		private ColorBlend _interpolationColors;

		protected override void SerializeTo(ThemeValueStore writer)
		{
			base.SerializeTo(writer);
			writer.Write(ThemeValueConverter.ToString(InterpolationColors));
		}

		protected override bool DeserializeFrom(Utils.ThemeValueStore reader)
		{
			if (base.DeserializeFrom(reader) == false)
			{
				return false;
			}

			if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _interpolationColors) == false)
			{
				return false;
			}

			return true;
		}
		public override void CopyFrom(ThemeBrush source)
		{
			base.CopyFrom(source);

			MultiColorRadialThemeBrush brush = source as MultiColorRadialThemeBrush;
			if (brush == null)
			{
				return;
			}
			_interpolationColors = brush._interpolationColors;
		}

		public override Brush CreateBrush(DrawingRectangle rect)
		{
			// A missing ColorBlend yields null, since there are no colors to paint.
			if (rect.Width == 0 || rect.Height == 0 || _interpolationColors == null)
			{
				return null;
			}

			PathGradientBrush brush = CreateEllipseBrush(rect);

			brush.InterpolationColors = _interpolationColors;

			return brush;
		}

		public override bool Equals(object obj)
		{
			MultiColorRadialThemeBrush brush = obj as MultiColorRadialThemeBrush;
			// Only the center point and the ColorBlend take part.
			return brush != null && CenterPoint == brush.CenterPoint &&
				ThemeValueConverter.ArraysAreEqual(_interpolationColors, brush._interpolationColors);
		}

		public override int GetHashCode()
		{
			return CenterPoint.X ^ CenterPoint.Y ^ (_interpolationColors == null ? 0 : _interpolationColors.Colors.Length);
		}

		public ColorBlend InterpolationColors
		{
			get
			{
				return _interpolationColors;
			}
			set
			{
				_interpolationColors = value;
			}
		}
	}
}
