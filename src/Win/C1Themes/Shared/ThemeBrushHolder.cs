/*
 * Keeps one theme brush description together with the GDI+ brush made from it, so painting code
 * can ask for a brush per rectangle without rebuilding it each time. GetBrush reuses the cached
 * brush while it is valid and either the description ignores size or the rectangle is unchanged;
 * otherwise it disposes the old brush and creates a new one. A brush supplied from outside can
 * take the place of the description; it is then handed out but never disposed. The static readers
 * build a description from a ThemeReader, choosing by the theme's version between older
 * per-property variables and a single serialized value.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using C1.Win.C1Themes.Shared.Utils;
using DrawingColor = System.Drawing.Color;
using GradientMode = C1.Framework.GradientMode;

namespace C1.Win.C1Themes.Shared
{
    internal class ThemeBrushHolder : IDisposable
    {
        /// <summary>
        /// Names appended to the prefix in the older theme format; a prefix Panel becomes Panel\
        /// and the color is read from Panel\BackColor.
        /// </summary>
        private const string _colorVariableName = "BackColor";
        private const string _gradientModeVariableName = "GradientMode";
        private const string _color2VariableName = "BackColor2";
        private const string _blendVariableName = "Blend";
        private const string _interpolationColorsVariableName = "InterpolationColors";
        private const string _gradientCenterVariableName = "GradientCenter";
        private const string _gammaCorrectionVariableName = "GammaCorrection";
        private const string _imageVariableName = "BackImage";
        private const string _imageAlignmentVariableName = "BackImageAlignment";
        private const string _imageScalingVariableName = "BackImageScaling";

        /// <summary>
        /// The description set through Theme; null when nothing or a foreign brush is set.
        /// </summary>
        private ThemeBrush _backgroundBrush;
        /// <summary>
        /// The rectangle the cached brush was made for, consulted only for size-dependent
        /// descriptions.
        /// </summary>
        private Rectangle _previousDrawRect;
        private Brush _brush;
        /// <summary>
        /// True once _brush matches the current description; assigning a new non-null Theme clears
        /// it so the next GetBrush builds a brush.
        /// </summary>
        private bool _brushIsValid;
        /// <summary>
        /// True when _brush came from the ForeignBrush setter and belongs to the caller, so Detach
        /// must not dispose it.
        /// </summary>
        private bool _foreignBrush;

        ~ThemeBrushHolder()
        {
            Detach();
        }

        /// <summary>
        /// Disposes the cached brush only when this holder made it; a foreign brush is just
        /// dropped. Either way _brush ends up null.
        /// </summary>
        private void Detach()
        {
            if (_brush != null)
            {
                if (_foreignBrush == false)
                {
                    _brush.Dispose();
                }
                else
                {
                    _foreignBrush = false;
                }
                _brush = null;
            }
        }

        public void Dispose()
        {
            Detach();
        }

        public Brush GetBrush(Rectangle rect)
        {
            if (_brushIsValid)
            {
                // The cache is reused when there is no description (it then holds null or a
                // foreign brush), when size does not matter, or when the rectangle matches the
                // last one.
                if (_backgroundBrush == null || _backgroundBrush.IsSizeDependent() == false || _previousDrawRect == rect)
                {
                    return _brush;
                }
            }
            if (_backgroundBrush == null)
            {
                // Reached only before any Theme or foreign brush has been set, and caches null as
                // the answer.
                _brush = null;
            }
            else
            {
                // The brush being replaced was made for the old rectangle and is disposed first.
                Detach();
                // May return null, for example for an empty rectangle or a transparent solid
                // color, and that null is cached for the same rectangle too.
                _brush = _backgroundBrush.CreateBrush(rect);
            }
            _previousDrawRect = rect;
            _brushIsValid = true;
            return _brush;
        }

        public Brush GetBrush(int x, int y, int width, int height)
        {
            return GetBrush(new Rectangle(x, y, width, height));
        }

        public ThemeBrush Theme
        {
            get
            {
                return _backgroundBrush;
            }
            set
            {
                // A value-equal description keeps the current cache, so assigning an equal copy
                // does not rebuild the brush.
                if (ThemeBrush.AreEqual(this._backgroundBrush, value))
                {
                    return;
                }
                Detach();
                this._backgroundBrush = value;
                // A null description counts as valid at once, so GetBrush returns null without
                // building anything; a new description waits for the next GetBrush.
                _brushIsValid = this._backgroundBrush == null;
                _foreignBrush = false;
            }
        }

        public Brush ForeignBrush
        {
            get
            {
                if (_foreignBrush)
                {
                    return _brush;
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Foreign brush cannot be null");
                }
                // Clearing Theme first disposes any brush this holder built from a description
                // before the foreign brush replaces it.
                this.Theme = null;
                _brush = value;
                _foreignBrush = true;
                // Marked valid, and with no description set GetBrush returns this brush for every
                // rectangle.
                _brushIsValid = true;
            }
        }

        private static ThemeBrush GetBrushSolid(ThemeReader reader, string variablePrefix)
        {
            // BackColor wins over InterpolationColors. With neither defined, or with an empty
            // ColorBlend, the result is null.
            if (reader.IsVariableDefine(variablePrefix + _colorVariableName))
            {
                SolidThemeBrush res = new SolidThemeBrush();
                res.SolidColor = reader.ReadColorVariable(variablePrefix + _colorVariableName);
                return res;
            }
            if (reader.IsVariableDefine(variablePrefix + _interpolationColorsVariableName))
            {
                ColorBlend interpolationColors = reader.ReadColorBlendVariable(variablePrefix + _interpolationColorsVariableName);
                if (interpolationColors != null && interpolationColors.Colors.Length > 0)
                {
                    SolidThemeBrush res = new SolidThemeBrush();
                    // Only the ColorBlend's first color is kept; colors red, white, blue give a
                    // red solid brush.
                    res.SolidColor = interpolationColors.Colors[0];
                    return res;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Builds a brush from old-format variables under the prefix. The gradient mode chooses
        /// radial or linear. Explicit BackColor and BackColor2 take priority over the ColorBlend;
        /// without both of them, the ColorBlend gives a multi-color brush.
        /// </summary>
        private static ThemeBrush GetBrushGradient(ThemeReader reader, string variablePrefix)
        {
            // Variable names are built as prefix, backslash, name, so Panel becomes Panel\ before
            // any lookup.
            if (variablePrefix.EndsWith(@"\") == false)
            {
                variablePrefix = variablePrefix + @"\";
            }

            if (reader.IsVariableDefine(variablePrefix + _gradientModeVariableName) == false)
            {
                return GetBrushSolid(reader, variablePrefix);
            }

            // GradientMode.None, like a missing GradientMode, falls back to a solid brush.
            GradientMode gradientMode = reader.ReadEnumVariable<GradientMode>(variablePrefix + _gradientModeVariableName, GradientMode.None);
            if (gradientMode == GradientMode.None)
            {
                return GetBrushSolid(reader, variablePrefix);
            }
            System.Drawing.Drawing2D.Blend blend;

            DrawingColor color1, color2;

            // Read once and reused by both the radial and the linear branches; null when the
            // variable is absent.
            System.Drawing.Drawing2D.ColorBlend colorBlend = reader.ReadColorBlendVariable(variablePrefix + _interpolationColorsVariableName, null);
            Single gradientAngle;
            bool gammaCorrection;

            if (gradientMode == GradientMode.Radial)
            {
                System.Drawing.Point centerPoint;
                // A ColorBlend wins unless both BackColor and BackColor2 are defined; one of the
                // two alone does not override it.
                if (colorBlend != null && (reader.IsVariableDefine(variablePrefix + _colorVariableName) && reader.IsVariableDefine(variablePrefix + _color2VariableName)) == false)
                {
                    // When GradientCenter is absent, the center defaults to (50, 50), the middle
                    // of the ellipse.
                    centerPoint = reader.ReadCustomVariable<System.Drawing.Point>(variablePrefix + _gradientCenterVariableName, new System.Drawing.Point(50, 50));
                    MultiColorRadialThemeBrush res = new MultiColorRadialThemeBrush();
                    res.InterpolationColors = colorBlend;
                    res.CenterPoint = centerPoint;
                    return res;
                }

                if (reader.IsVariableDefine(variablePrefix + _colorVariableName) && reader.IsVariableDefine(variablePrefix + _color2VariableName))
                {
                    // BackColor becomes the center color and BackColor2 the surround color.
                    color1 = reader.ReadColorVariable(variablePrefix + _colorVariableName);
                    color2 = reader.ReadColorVariable(variablePrefix + _color2VariableName);
                }
                else if (colorBlend != null)
                {
                    color1 = colorBlend.Colors[0];
                    color2 = colorBlend.Colors[colorBlend.Colors.Length - 1];
                }
                else
                {
                    return null;
                }
                // Blend is optional, and null keeps the default falloff.
                blend = reader.ReadCustomVariable<System.Drawing.Drawing2D.Blend>(variablePrefix + _blendVariableName, null);
                
                centerPoint = reader.ReadCustomVariable<System.Drawing.Point>(variablePrefix + _gradientCenterVariableName, new System.Drawing.Point(50, 50));
                TwoColorRadialThemeBrush resRadialTwoColor = new TwoColorRadialThemeBrush();
                resRadialTwoColor.CenterColor = color1;
                resRadialTwoColor.SurroundColor = color2;
                resRadialTwoColor.CenterPoint = centerPoint;
                resRadialTwoColor.Blend = blend;

                return resRadialTwoColor;
            }
            // Same priority as in the radial branch: the ColorBlend gives a multi-color linear
            // brush unless both explicit colors exist.
            if (colorBlend != null && (reader.IsVariableDefine(variablePrefix + _colorVariableName) && reader.IsVariableDefine(variablePrefix + _color2VariableName)) == false)
            {
                // The angle comes from the gradient mode through ThemeValueConverter.ToSingle, not
                // from a separate variable; gamma correction defaults to true.
                gradientAngle = ThemeValueConverter.ToSingle(gradientMode);
                gammaCorrection = reader.ReadCustomVariable<Boolean>(variablePrefix + _gammaCorrectionVariableName, true);
                MultiColorLinearThemeBrush res = new MultiColorLinearThemeBrush();
                res.Angle = gradientAngle;
                res.GammaCorrection = gammaCorrection;
                res.InterpolationColors = colorBlend;
                return res;
            }

            if (reader.IsVariableDefine(variablePrefix + _colorVariableName) && reader.IsVariableDefine(variablePrefix + _color2VariableName))
            {
                color1 = reader.ReadColorVariable(variablePrefix + _colorVariableName);
                color2 = reader.ReadColorVariable(variablePrefix + _color2VariableName);
            }
            else if (colorBlend != null)
            {
                color1 = colorBlend.Colors[0];
                color2 = colorBlend.Colors[colorBlend.Colors.Length - 1];
            }
            else
            {
                return null;
            }
            blend = reader.ReadCustomVariable<System.Drawing.Drawing2D.Blend>(variablePrefix + _blendVariableName, null);

            gradientAngle = ThemeValueConverter.ToSingle(gradientMode);
            gammaCorrection = reader.ReadCustomVariable<Boolean>(variablePrefix + _gammaCorrectionVariableName, true);
            TwoColorLinearThemeBrush resTwoColor = new TwoColorLinearThemeBrush();
            resTwoColor.Angle = gradientAngle;
            resTwoColor.Blend = blend;
            // BackColor is the start color and BackColor2 the end color.
            resTwoColor.StartColor = color1;
            resTwoColor.EndColor = color2;
            resTwoColor.GammaCorrection = gammaCorrection;

            return resTwoColor;
        }

        private static ThemeBrush GetBrushSerialized(ThemeReader reader, string variablePrefix)
        {
            // A serialized brush sits in one variable named by the prefix itself, so a trailing
            // backslash is dropped and Panel\ reads Panel.
            if (variablePrefix.EndsWith(@"\"))
            {
                variablePrefix = variablePrefix.Substring(0, variablePrefix.Length - 1);
            }
            return reader.ReadCustomVariable<ThemeBrush>(variablePrefix, null);
        }

        public static ThemeBrush ReadTheme(ThemeReader reader, string variablePrefix)
        {
            // Themes older than 1.1 store brushes as separate variables; 1.1 and later store one
            // serialized brush value.
            if (reader.Version < ThemeVersions.Theme11Version)
            {
                return GetBrushGradient(reader, variablePrefix);
            }
            else
            {
                return GetBrushSerialized(reader, variablePrefix);
            }
        }

        public static ThemeBrush ReadThemeOrDefault(ThemeReader reader, string variablePrefix, ThemeBrush def)
        {
            ThemeBrush brush = ThemeBrushHolder.ReadTheme(reader, variablePrefix);
            if (brush != null)
            {
                return brush;
            }
            // A null from ReadTheme, in either format, gives the default.
            return def;
        }

        public static ThemeBrush ReadOpaqueThemeOrDefault(ThemeReader reader, string variablePrefix, ThemeBrush def)
        {
            ThemeBrush brush = ThemeBrushHolder.ReadTheme(reader, variablePrefix);
            if (brush == null)
            {
                return def;
            }
            // Gradient brushes are returned as read, even if their colors are transparent; only a
            // solid brush is tested.
            SolidThemeBrush solidBrushObj = brush as SolidThemeBrush;
            if (solidBrushObj == null)
            {
                return brush;
            }
            // A solid brush counts as opaque unless its color is empty or equal to
            // Color.Transparent; otherwise def is returned.
            if (solidBrushObj.SolidColor != DrawingColor.Transparent && solidBrushObj.SolidColor.IsEmpty == false)
            {
                return brush;
            }
            return def;
        }
    }
}
