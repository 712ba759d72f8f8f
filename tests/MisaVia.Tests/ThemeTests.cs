/*
 * Checks that theme brushes turn into text and back unchanged, that malformed brush text is
 * refused with a null result, and that ThemeReader turns C1Theme entries into colors, fonts, enums
 * and brushes, with the given default when an entry is missing or unreadable.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using C1.Win.C1Themes;
using C1.Win.C1Themes.Shared;
using C1.Win.C1SuperTooltip;
using Xunit;

namespace MisaVia.Tests
{
	public class ThemeTests
	{
		private static ColorBlend Colors()
		{
			// Two stops, one of them with alpha 128, so the multi-color brushes also carry
			// transparency through text.
			return new ColorBlend { Colors = new[] { Color.Red, Color.FromArgb(128, 1, 2, 3) }, Positions = new[] { 0f, 1f } };
		}

		[Fact]
		public void BrushTextRoundTrips()
		{
			// One brush of each of the five kinds, each with settings away from plain defaults.
			var brushes = new ThemeBrush[]
			{
				new SolidThemeBrush(Color.FromArgb(10, 20, 30, 40)),
				new TwoColorLinearThemeBrush { Angle = 45.5f, GammaCorrection = false, StartColor = Color.White, EndColor = Color.Navy, Blend = new Blend { Factors = new[] { 0f, 0.25f, 1f }, Positions = new[] { 0f, 0.5f, 1f } } },
				new MultiColorLinearThemeBrush { Angle = 90, InterpolationColors = Colors() },
				new TwoColorRadialThemeBrush { CenterPoint = new Point(30, 70), CenterColor = Color.Yellow, SurroundColor = Color.Transparent },
				new MultiColorRadialThemeBrush { InterpolationColors = Colors() },
			};
			foreach (ThemeBrush brush in brushes)
			{
				ThemeBrush parsed;
				Assert.True(ThemeBrush.TryParse(brush.Serialize(), out parsed));
				Assert.Equal(brush.GetType(), parsed.GetType());
				Assert.True(ThemeBrush.AreEqual(brush, parsed));
			}
			// A multi-color brush with no interpolation colors yields no brush.
			Assert.Null(new MultiColorLinearThemeBrush().CreateBrush(new Rectangle(0, 0, 10, 10)));
			Assert.Null(new MultiColorRadialThemeBrush().CreateBrush(new Rectangle(0, 0, 10, 10)));
			var holder = new ThemeBrushHolder { Theme = brushes[1] };
			Brush first = holder.GetBrush(0, 0, 10, 10);
			// Clone on a disposed GDI+ brush throws ArgumentException, so the assert shows that
			// the holder disposed the 10 by 10 brush once a new size was asked for.
			holder.GetBrush(0, 0, 20, 20);
			Assert.Throws<ArgumentException>(() => first.Clone());
		}

		[Theory]
		[InlineData("")]
		[InlineData("ThemeNoSuchBrush|Red")]
		[InlineData("ThemeSolidBrush|NotAColor")]
		[InlineData("ThemeTwoColorLinearBrush|True|0|Red")]
		public void BadBrushTextIsRefused(string text)
		{
			ThemeBrush parsed;
			Assert.False(ThemeBrush.TryParse(text, out parsed));
			Assert.Null(parsed);
		}

		[Fact]
		public void ReaderReadsTypedValues()
		{
			var theme = new C1Theme();
			theme[@"A\Color"] = "#FF102030";
			theme[@"A\Font"] = "Arial, 12pt, style=Bold";
			theme[@"A\Style"] = "Blue";
			theme[@"A\Brush"] = new SolidThemeBrush(Color.Lime).Serialize();
			theme[@"A\Bad"] = "nonsense";
			var reader = new ThemeReader(theme);

			// #FF102030 reads as alpha FF and red, green and blue 0x10, 0x20 and 0x30.
			Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30).ToArgb(), reader.ReadColorVariable(@"A\Color").ToArgb());
			Font font = reader.GetFont(@"A\Font");
			Assert.Equal(12f, font.SizeInPoints);
			Assert.True(font.Bold);
			Assert.Equal(BackgroundGradient.Blue, reader.GetEnum(@"A\Style", BackgroundGradient.FromDocumentType));
			// Unparsable and missing entries both give the default passed in.
			Assert.Equal(BackgroundGradient.FromDocumentType, reader.GetEnum(@"A\Bad", BackgroundGradient.FromDocumentType));
			Assert.Equal(BackgroundGradient.FromDocumentType, reader.GetEnum(@"A\Missing", BackgroundGradient.FromDocumentType));
			var brush = (SolidThemeBrush)reader.ReadCustomVariable<ThemeBrush>(@"A\Brush", null);
			Assert.Equal(Color.Lime.ToArgb(), brush.SolidColor.ToArgb());
			Assert.Null(reader.ReadCustomVariable<ThemeBrush>(@"A\Bad", null));
			theme.Version = new Version(1, 0);
			theme[@"L\GradientMode"] = "Vertical";
			theme[@"R\GradientMode"] = "Radial";
			// With the theme marked version 1.0, ReadTheme builds a brush from the prefix's
			// GradientMode and its name:position color list: Vertical gives a multi-color linear
			// brush and Radial gives a multi-color radial one.
			theme[@"L\InterpolationColors"] = theme[@"R\InterpolationColors"] = "Red:0;Lime:0.5;Blue:1";
			Assert.IsType<MultiColorLinearThemeBrush>(ThemeBrushHolder.ReadTheme(reader, "L"));
			Assert.IsType<MultiColorRadialThemeBrush>(ThemeBrushHolder.ReadTheme(reader, "R"));
		}
	}
}
