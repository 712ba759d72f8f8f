using C1.Framework;

namespace C1.Win.C1Themes.Shared.Utils
{
	internal static partial class ThemeValueConverter
	{
		/// <summary>
		/// Angle of a linear gradient for the mode: 0 horizontal, 90 vertical, 45 and 135 for the
		/// diagonals; 0 for the others.
		/// </summary>
		public static float ToSingle(GradientMode mode)
		{
			switch (mode)
			{
				case GradientMode.Vertical:
					return 90;
				case GradientMode.ForwardDiagonal:
					return 45;
				case GradientMode.BackwardDiagonal:
					return 135;
				default:
					return 0;
			}
		}
	}
}
