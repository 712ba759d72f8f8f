/*
 * Holds one color as a theme brush. It writes and reads that color as a single token, copies it
 * from another solid brush, and turns it into a GDI+ SolidBrush when asked. Equality and hashing
 * go by the ARGB value, and the result does not depend on the drawing rectangle.
 */
using System.Drawing;
using C1.Win.C1Themes.Shared.Utils;

using DrawingColor = System.Drawing.Color;

namespace C1.Win.C1Themes.Shared
{
    internal class SolidThemeBrush : ThemeBrush
    {
        /// <summary>
        /// Transparent by default, so a new instance yields no GDI+ brush until a color is set.
        /// </summary>
        private static readonly DrawingColor _defaultColor = DrawingColor.Transparent;
        private DrawingColor _color = _defaultColor;

        public SolidThemeBrush()
        {
        }

        public SolidThemeBrush(DrawingColor color)
        {
            _color = color;
        }

        protected override void SerializeTo(Utils.ThemeValueStore writer)
        {
            writer.Write(ThemeValueConverter.ToString(_color));
        }

        protected override bool DeserializeFrom(Utils.ThemeValueStore reader)
        {
            // Returns false on a missing or bad token. Because TryParse assigns its out argument,
            // _color may already be overwritten, so the instance should be discarded on failure.
            if (reader.TryReadNext() == false || ThemeValueConverter.TryParse(reader.Value, out _color) == false)
            {
                return false;
            }
            return true;
        }

        public override void CopyFrom(ThemeBrush source)
        {
            // A source of any other brush type leaves this color unchanged.
            SolidThemeBrush src = source as SolidThemeBrush;
            if (src == null)
            {
                return;
            }
            _color = src._color;
        }

        public override Brush CreateBrush(Rectangle rect)
        {
            // Empty and transparent colors both give null rather than a brush that would paint
            // nothing.
            if (_color.IsEmpty || _color == DrawingColor.Transparent)
            {
                return null;
            }
            return new SolidBrush(_color);
        }

        public override bool IsSizeDependent()
        {
            // The color does not depend on the rectangle, so ThemeBrushHolder can reuse one
            // SolidBrush for every size.
            return false;
        }

        public override int GetHashCode()
        {
            return _color.ToArgb();
        }

        /// <summary>
        /// Compares by ARGB only, so a named color and an unnamed one with the same ARGB are equal.
        /// GetHashCode uses the ARGB value too, so such a pair also hashes alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            SolidThemeBrush brush = obj as SolidThemeBrush;
            return brush != null &&
                   SolidColor.ToArgb() == brush.SolidColor.ToArgb();
        }

        public DrawingColor SolidColor
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }
    }
}
