using System;
using System.Drawing;
using C1.Framework;
using GradientMode = C1.Framework.GradientMode;

namespace C1.Win.C1Themes.Shared
{
	/// <summary>
	/// Copies the style values of an application theme (under a path prefix) into framework styles.
	/// </summary>
	internal static class ThemeHelper
	{
		/// <summary>
		/// Reads background, image, fore and border colours, font and alignments under prefix into style.
		/// </summary>
		public static void ApplyCommonSettings(ThemeReader reader, Style style, string prefix)
		{
			if (!prefix.EndsWith(@"\"))
				prefix += @"\";
			ApplyBrush(style, ThemeBrushHolder.ReadTheme(reader, prefix));
			style.BackImage = reader.GetImage(prefix + "BackImage", style.BackImage);
			if (reader.IsVariableDefine(prefix + "ForeColor"))
				style.ForeColor = reader.ReadColorVariable(prefix + "ForeColor");
			if (reader.IsVariableDefine(prefix + "BorderColor"))
				style.BorderColor = reader.ReadColorVariable(prefix + "BorderColor");
			style.Font = reader.GetFont(prefix + "Font") ?? style.Font;
			style.HorizontalAlignment = reader.GetEnum(prefix + "HorizontalAlignment", style.HorizontalAlignment);
			style.VerticalAlignment = reader.GetEnum(prefix + "VerticalAlignment", style.VerticalAlignment);
		}

		/// <summary>
		/// Same as ApplyCommonSettings, into style.Hot (a copy of style when it has none).
		/// </summary>
		public static void ApplyHotSettings(ThemeReader reader, Style style, string prefix)
		{
			if (style.Hot == null)
				style.Hot = style.Clone();
			ApplyCommonSettings(reader, style.Hot, prefix);
		}

		/// <summary>
		/// Sets the style's background values so that it paints the theme brush.
		/// </summary>
		static void ApplyBrush(Style style, ThemeBrush brush)
		{
			if (brush == null)
				return;
			style.GradientInterpolationColors = null;
			style.GradientBlend = null;
			SolidThemeBrush solid = brush as SolidThemeBrush;
			TwoColorLinearThemeBrush linear = brush as TwoColorLinearThemeBrush;
			MultiColorLinearThemeBrush multiLinear = brush as MultiColorLinearThemeBrush;
			RadialThemeBrushBase radial = brush as RadialThemeBrushBase;
			if (solid != null)
			{
				style.GradientMode = GradientMode.None;
				style.BackColor = solid.SolidColor;
			}
			else if (linear != null || multiLinear != null)
			{
				float angle = linear != null ? linear.Angle : multiLinear.Angle;
				style.GradientMode = angle == 90 ? GradientMode.Vertical : angle == 45 ? GradientMode.ForwardDiagonal : angle == 135 ? GradientMode.BackwardDiagonal : GradientMode.Horizontal;
				if (linear != null)
				{
					style.BackColor = linear.StartColor;
					style.BackColor2 = linear.EndColor;
					style.GradientBlend = linear.Blend;
				}
				else
					style.GradientInterpolationColors = multiLinear.InterpolationColors;
			}
			else if (radial != null)
			{
				style.GradientMode = GradientMode.Radial;
				style.GradientCenter = radial.CenterPoint;
				TwoColorRadialThemeBrush two = brush as TwoColorRadialThemeBrush;
				if (two != null)
				{
					style.BackColor = two.CenterColor;
					style.BackColor2 = two.SurroundColor;
					style.GradientBlend = two.Blend;
				}
				else
					style.GradientInterpolationColors = ((MultiColorRadialThemeBrush)brush).InterpolationColors;
			}
		}
	}
}
