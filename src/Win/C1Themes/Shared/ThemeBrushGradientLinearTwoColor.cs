/*
 * Defines the linear gradient brushes: a shared base holding gamma correction and angle, a
 * two-color brush with an optional Blend, and a multi-color brush driven by a ColorBlend. Each
 * subclass serializes the base fields first and then its own. DeserializeFrom reads them back in
 * that same order and stops at the first missing or unparsable token. CreateBrush builds a new
 * GDI+ LinearGradientBrush for the given rectangle on each call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using C1.Win.C1Themes.Shared.Utils;
using DrawingColor = System.Drawing.Color;


namespace C1.Win.C1Themes.Shared
{
    internal abstract class SizeIndependentThemeBrush : ThemeBrush
    {
        /// <summary>
        /// Returns true, so ThemeBrushHolder.GetBrush builds a new GDI+ brush whenever the drawing
        /// rectangle differs from the previous one. Every linear brush inherits this answer.
        /// </summary>
        public override bool IsSizeDependent()
        {
            return true;
        }
    }

    internal abstract class LinearThemeBrushBase : SizeIndependentThemeBrush
    {
        /// <summary>
        /// Defaults are gamma correction on and an angle of 0 degrees; the angle is passed to
        /// LinearGradientBrush unchanged.
        /// </summary>
        private const bool _defaultGammaCorrection = true;
        private const float _defaultAngle = 0;

        protected override void SerializeTo(ThemeValueStore writer)
        {
            writer.Write(ThemeValueConverter.ToString(_gammaCorrection));
            // Written with the invariant culture and read back the same way, so 45.5 is stored as
            // 45.5 even where the current culture uses a decimal comma.
            writer.Write(_angle.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        protected override bool DeserializeFrom(Utils.ThemeValueStore reader)            
        {
            if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _gammaCorrection) == false)
            {
                return false;
            }

            if (reader.TryReadNext() == false ||
                Single.TryParse(reader.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _angle) == false)
            {
                return false;
            }

            return true;
        }

        public override void CopyFrom(ThemeBrush source)
        {
            // Any linear source, two-color or multi-color, supplies gamma and angle; subclasses
            // then copy their own fields only when the type matches.
            LinearThemeBrushBase src = source as LinearThemeBrushBase;
            if (src == null)
            {
                return;
            }

            _gammaCorrection = src._gammaCorrection;
            _angle = src._angle;
        }

        public bool GammaCorrection
        {
            get
            {
                return _gammaCorrection;
            }
            set
            {
                _gammaCorrection = value;
            }
        }

        public float Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }

        private bool _gammaCorrection = _defaultGammaCorrection;
        private float _angle = _defaultAngle;
    }

#pragma warning disable 1591
    internal class TwoColorLinearThemeBrush : LinearThemeBrushBase
    {
        private static readonly DrawingColor _defaultColor1 = DrawingColor.Transparent;
        private static readonly DrawingColor _defaultColor2 = DrawingColor.Transparent;
        private DrawingColor _color1 = _defaultColor1;
        private DrawingColor _color2 = _defaultColor2;
        /// <summary>
        /// Null means no Blend, and the gradient keeps the default falloff of LinearGradientBrush.
        /// </summary>
        private System.Drawing.Drawing2D.Blend _blend;

        protected override void SerializeTo(ThemeValueStore writer)
        {
            // The order is gamma, angle, start color, end color, Blend, and DeserializeFrom must
            // read tokens in exactly this order.
            base.SerializeTo(writer);
            writer.Write(ThemeValueConverter.ToString(StartColor));
            writer.Write(ThemeValueConverter.ToString(EndColor));
            writer.Write(ThemeValueConverter.ToString(Blend));
        }
        
        protected override bool DeserializeFrom(Utils.ThemeValueStore reader)            
        {
            if (base.DeserializeFrom(reader) == false)
            {
                return false;
            }

            if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _color1) == false)
            {
                return false;
            }

            if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _color2) == false)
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
            // Runs before the type check, so a MultiColorLinearThemeBrush source still passes on
            // gamma and angle while the colors and Blend stay as they were.
            base.CopyFrom(source);

            TwoColorLinearThemeBrush src = source as TwoColorLinearThemeBrush;
            if (src == null)
            {
                return;
            }
            _color1 = src._color1;
            _color2 = src._color2;
            // Shares the source's Blend object rather than copying it.
            _blend = src._blend;
        }

        public override Brush CreateBrush(Rectangle rect)
        {
            // LinearGradientBrush throws for a zero-width or zero-height rectangle, so such a
            // rectangle yields null instead.
            if (rect.Width == 0 || rect.Height == 0)
            {
                return null;
            }

            LinearGradientBrush brush = new LinearGradientBrush(rect, _color1, _color2, Angle);
            brush.GammaCorrection = GammaCorrection;
            // Without a Blend the brush keeps its default falloff.
            if (_blend != null)
            {
                brush.Blend = _blend;
            }
            return brush;
        }

        public override int GetHashCode()
        {
            // Uses only values that Equals also compares. The angle is truncated, so 45.2 and 45.7
            // hash alike, and the Blend is reduced to its factor count instead of its reference.
            return (int)Angle ^ (GammaCorrection ? 1 : 0) ^ _color1.ToArgb() ^ _color2.ToArgb() ^
                   (_blend == null ? 0 : _blend.Factors.Length);
        }

        public override bool Equals(object obj)
        {
            TwoColorLinearThemeBrush brush = obj as TwoColorLinearThemeBrush;
            // Colors compare by ARGB, so a named color equals an unnamed one with the same value;
            // Blends compare through ThemeValueConverter.ArraysAreEqual rather than by reference.
            return brush != null &&
				this.GammaCorrection == brush.GammaCorrection &&
                this.Angle == brush.Angle &&
                this.StartColor.ToArgb() == brush.StartColor.ToArgb() &&
                this.EndColor.ToArgb() == brush.EndColor.ToArgb() &&
                ThemeValueConverter.ArraysAreEqual(this.Blend, brush.Blend);
        }

        public DrawingColor StartColor
        {
            get
            {
                return _color1;
            }
            set
            {
                _color1 = value;
            }
        }

        public DrawingColor EndColor
        {
            get
            {
                return _color2;
            }
            set
            {
                _color2 = value;
            }
        }

        public System.Drawing.Drawing2D.Blend Blend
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
	/// Paints a linear gradient through any number of colors, taken from a ColorBlend of colors and
	/// their positions.
	/// </summary>
	internal class MultiColorLinearThemeBrush : LinearThemeBrushBase
	{
		private System.Drawing.Drawing2D.ColorBlend _interpolationColors;

		protected override void SerializeTo(ThemeValueStore writer)
		{
			base.SerializeTo(writer);
			// Base fields come first, then the ColorBlend as one token.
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
			MultiColorLinearThemeBrush src = source as MultiColorLinearThemeBrush;
			if (src == null)
			{
				return;
			}
			// The ColorBlend is shared with the source, not copied.
			_interpolationColors = src._interpolationColors;
		}

		public override Brush CreateBrush(Rectangle rect)
		{
			// With no interpolation colors there is nothing to paint, so null is returned.
			if (rect.Width == 0 || rect.Height == 0 || _interpolationColors == null)
			{
				return null;
			}

			// Once InterpolationColors is set, GDI+ paints the ColorBlend's colors instead of
			// White and Black.
			LinearGradientBrush brush = new LinearGradientBrush(rect, DrawingColor.White, DrawingColor.Black, Angle);
			brush.GammaCorrection = this.GammaCorrection;
			brush.InterpolationColors = this._interpolationColors;
			return brush;
		}

		public override int GetHashCode()
		{
			// Uses the ColorBlend's length, not its reference, as Equals compares its contents.
			return (GammaCorrection ? 1 : 0) ^ (int)Angle ^ (_interpolationColors == null ? 0 : _interpolationColors.Colors.Length);
		}

		public override bool Equals(object obj)
		{
			MultiColorLinearThemeBrush brush = obj as MultiColorLinearThemeBrush;
			// Only gamma, angle and the ColorBlend take part, as this brush has no separate start
			// or end colors.
			return brush != null &&
				this.GammaCorrection == brush.GammaCorrection &&
				this.Angle == brush.Angle &&
				ThemeValueConverter.ArraysAreEqual(this._interpolationColors, brush._interpolationColors);
		}

		public System.Drawing.Drawing2D.ColorBlend InterpolationColors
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
