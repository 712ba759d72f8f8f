/*
 * Converts theme colors, booleans, points and gradient blends to invariant-culture text and back,
 * with each ToString overload written to be read by the matching TryParse. Blends are written by
 * Join and read by TrySplit, which take a per-item formatter or parser. ArraysAreEqual compares
 * blends by content instead of by reference. Each TryParse assigns its out value even when it
 * returns false, so callers should check the returned bool.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace C1.Win.C1Themes.Shared.Utils
{
	/// <summary>
	/// Text forms of theme values, in the invariant culture. Colors are names or #AARRGGBB; blends
	/// are "value:position" entries joined by ';', and an empty text stands for a null blend.
	/// </summary>
	internal static partial class ThemeValueConverter
	{
		private static readonly CultureInfo _culture = CultureInfo.InvariantCulture;

		/// <summary>
		/// Matches both ParseSingle and the TryParse(string, out Color) overload, so TrySplit can
		/// take either one as its item parser.
		/// </summary>
		private delegate bool Parser<T>(string text, out T value);

		public static string ToString(Color value)
		{
			// A named color keeps its name. Any other color writes its ARGB as eight hex digits,
			// e.g. alpha 128 with pure red gives #80FF0000.
			return value.IsNamedColor ? value.Name : "#" + value.ToArgb().ToString("X8", _culture);
		}

		public static string ToString(bool value)
		{
			return value.ToString(_culture);
		}

		public static string ToString(Point value)
		{
			return value.X.ToString(_culture) + "," + value.Y.ToString(_culture);
		}

		public static string ToString(Blend value)
		{
			// The "R" format writes each float so that ParseSingle reads back the same value. A
			// null blend becomes the empty text, which TryParse turns back into null.
			return value == null ? "" : Join(value.Factors, value.Positions, f => f.ToString("R", _culture));
		}

		public static string ToString(ColorBlend value)
		{
			return value == null ? "" : Join(value.Colors, value.Positions, ToString);
		}

		public static bool TryParse(string text, out Color value)
		{
			int argb;
			value = Color.Empty;
			// text must not be null, since StartsWith is called on it.
			if (text.StartsWith("#"))
			{
				// After '#' there must be six (RRGGBB) or eight (AARRGGBB) hex digits. HexNumber
				// reads eight digits as a signed int, so alphas of 80 and above give negative
				// values, which FromArgb takes as they are.
				if ((text.Length != 7 && text.Length != 9) || !int.TryParse(text.Substring(1), NumberStyles.HexNumber, _culture, out argb))
				{
					return false;
				}
				// Six digits carry no alpha, so alpha is set to FF: #FF8000 becomes 0xFFFF8000, an
				// opaque color.
				value = Color.FromArgb(text.Length == 7 ? argb | unchecked((int)0xFF000000) : argb);
				return true;
			}
			// An unknown name still yields a Color from FromName, but IsKnownColor is false for
			// it, so the parse fails.
			value = Color.FromName(text);
			return value.IsKnownColor;
		}

		public static bool TryParse(string text, out bool value)
		{
			return bool.TryParse(text, out value);
		}

		public static bool TryParse(string text, out Point value)
		{
			int x = 0, y = 0;
			string[] parts = text.Split(',');
			bool ok = parts.Length == 2 && int.TryParse(parts[0], NumberStyles.Integer, _culture, out x) && int.TryParse(parts[1], NumberStyles.Integer, _culture, out y);
			// The point is built even on failure, from whatever parsed so far, with 0 for the
			// rest.
			value = new Point(x, y);
			return ok;
		}

		public static bool TryParse(string text, out Blend value)
		{
			float[] factors, positions;
			value = null;
			// The empty text is what ToString writes for a null blend, so it counts as a
			// successful parse with a null value.
			if (text.Length == 0)
			{
				return true;
			}
			if (!TrySplit(text, ParseSingle, out factors, out positions))
			{
				return false;
			}
			value = new Blend { Factors = factors, Positions = positions };
			return true;
		}

		public static bool TryParse(string text, out ColorBlend value)
		{
			Color[] colors;
			float[] positions;
			value = null;
			if (text.Length == 0)
			{
				return true;
			}
			if (!TrySplit(text, TryParse, out colors, out positions))
			{
				return false;
			}
			value = new ColorBlend { Colors = colors, Positions = positions };
			return true;
		}

		public static bool ArraysAreEqual(Blend a, Blend b)
		{
			// Two nulls are equal. A single null is never equal to a blend.
			if (a == null || b == null)
			{
				return a == b;
			}
			return a.Factors.SequenceEqual(b.Factors) && a.Positions.SequenceEqual(b.Positions);
		}

		public static bool ArraysAreEqual(ColorBlend a, ColorBlend b)
		{
			if (a == null || b == null)
			{
				return a == b;
			}
			// Colors are compared by ARGB alone, so a color's name and any state beyond its ARGB
			// do not count.
			return a.Colors.Select(c => c.ToArgb()).SequenceEqual(b.Colors.Select(c => c.ToArgb())) && a.Positions.SequenceEqual(b.Positions);
		}

		private static bool ParseSingle(string text, out float value)
		{
			return float.TryParse(text, NumberStyles.Float, _culture, out value);
		}

		/// <summary>
		/// positions must have at least as many entries as values. For example, factors {0, 1} with
		/// positions {0, 0.5} give "0:0;1:0.5".
		/// </summary>
		private static string Join<T>(T[] values, float[] positions, Func<T, string> format)
		{
			string[] parts = new string[values.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = format(values[i]) + ":" + positions[i].ToString("R", _culture);
			}
			return string.Join(";", parts);
		}

		private static bool TrySplit<T>(string text, Parser<T> parse, out T[] values, out float[] positions)
		{
			// Each ';'-separated entry must be one item and one position around a single ':'. For
			// example, "Red:0;#FF0000FF:1" gives colors Red and #FF0000FF at positions 0 and 1.
			string[] parts = text.Split(';');
			values = new T[parts.Length];
			positions = new float[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				string[] pair = parts[i].Split(':');
				// The first bad entry fails the whole parse and leaves the arrays only partly
				// filled.
				if (pair.Length != 2 || !parse(pair[0], out values[i]) || !ParseSingle(pair[1], out positions[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
