using System;
using System.Drawing;
using C1.Win.C1Themes.Shared;
using C1.Win.C1Themes.Shared.Utils;

namespace C1.Framework
{
	public partial class Style
	{
		ThemeBrushHolder holder;
		bool holderValid;

		void ResetBrush()
		{
			holderValid = false;
		}

		void DropBrush()
		{
			holder = null;
			holderValid = false;
		}

		/// <summary>
		/// Background brush source built from BackColor, BackColor2, the gradient settings; never null.
		/// </summary>
		internal ThemeBrushHolder BackBrushProvider
		{
			get
			{
				if (holder == null)
					holder = new ThemeBrushHolder();
				if (!holderValid)
				{
					holder.Theme = CreateThemeBrush();
					holderValid = true;
				}
				return holder;
			}
		}

		ThemeBrush CreateThemeBrush()
		{
			if (gradientMode == GradientMode.None)
			{
				if (backColor.A == 0)
					return null;
				SolidThemeBrush solid = new SolidThemeBrush();
				solid.SolidColor = backColor;
				return solid;
			}
			if (gradientMode == GradientMode.Radial)
			{
				if (interpolationColors != null)
				{
					MultiColorRadialThemeBrush multi = new MultiColorRadialThemeBrush();
					multi.InterpolationColors = interpolationColors;
					multi.CenterPoint = gradientCenter;
					return multi;
				}
				TwoColorRadialThemeBrush radial = new TwoColorRadialThemeBrush();
				radial.CenterColor = backColor;
				radial.SurroundColor = backColor2;
				radial.CenterPoint = gradientCenter;
				radial.Blend = gradientBlend;
				return radial;
			}
			if (interpolationColors != null)
			{
				MultiColorLinearThemeBrush multi = new MultiColorLinearThemeBrush();
				multi.Angle = ThemeValueConverter.ToSingle(gradientMode);
				multi.InterpolationColors = interpolationColors;
				return multi;
			}
			TwoColorLinearThemeBrush linear = new TwoColorLinearThemeBrush();
			linear.Angle = ThemeValueConverter.ToSingle(gradientMode);
			linear.StartColor = backColor;
			linear.EndColor = backColor2;
			linear.Blend = gradientBlend;
			return linear;
		}

		internal Brush GetBackBrush(Rectangle r)
		{
			return BackBrushProvider.GetBrush(r);
		}
	}
}
