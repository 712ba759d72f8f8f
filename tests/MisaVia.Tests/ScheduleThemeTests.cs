/*
 * Checks the schedule theme layer with xUnit facts: palette colors survive an XML write and read,
 * styles get a readable fore color, predefined themes come from a per-style registry, the Custom
 * theme is an editable copy of System, and fonts follow ScaleBaseFont and BaseFont. Each fact
 * builds what it reads, apart from the predefined themes that ScheduleTheme.GetTheme hands back,
 * and Lum gives the brightness figure that the contrast asserts compare.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using C1.Framework;
using C1.Win.MisaVia;
using C1.Win.C1Themes.Shared;
using C1.Win.MisaVia.UI;
using Xunit;

namespace MisaVia.Tests
{
	public class ScheduleThemeTests
	{
		/// <summary>
		/// Weighted brightness on a 0 to 255 scale: for example, (20, 20, 60) gives 5.98 + 11.74 +
		/// 6.84 = 24.56, and white gives 255.
		/// </summary>
		private static double Lum(Color c)
		{
			return c.R * 0.299 + c.G * 0.587 + c.B * 0.114;
		}

		[Fact]
		public void PaletteXmlRoundTrips()
		{
			// The asserts below read back Blue as the accent, Red as the today color and Green as
			// the selected slot; FreeHourBorder is set afterwards so that a value assigned after
			// construction is also carried through the XML.
			var p = new PaletteOffice2016(PaletteType.Office2016Dark, Color.Blue, Color.FromArgb(1, 2, 3), Color.Red, Color.Green);
			p.FreeHourBorder = Color.FromArgb(50, 60, 70);
			var sw = new StringWriter();
			using (XmlWriter w = XmlWriter.Create(sw))
			{
				// ToXml writes inside an element the caller opens, so the Palette wrapper is added
				// here and later handed to FromXml as the document element.
				w.WriteStartElement("Palette");
				p.ToXml(w);
				w.WriteEndElement();
			}
			var doc = new XmlDocument();
			doc.LoadXml(sw.ToString());
			var q = new PaletteOffice2016(PaletteType.Office2007);
			q.Border = Color.Pink;
			q.FromXml(doc.DocumentElement);
			Assert.Equal(PaletteType.Office2016Dark, q.PaletteType);
			// Colors are compared by ToArgb because a named color such as Color.Blue is not Equal
			// to an ARGB-built color of the same value.
			Assert.Equal(Color.Blue.ToArgb(), q.AccentColor.ToArgb());
			Assert.Equal(Color.Red.ToArgb(), q.TodayColor.ToArgb());
			Assert.Equal(p.DayHeaderBackground, q.DayHeaderBackground);
			Assert.Equal(p.FreeHourBorder, q.FreeHourBorder);
			Assert.Equal(Color.Green.ToArgb(), q.SelectedSlot.ToArgb());
			Assert.Equal(Color.Empty, q.Border);
		}

		[Fact]
		public void EmptyForeColorTakesBlackOrWhite()
		{
			var s = new Style { BackColor = Color.FromArgb(20, 20, 60) };
			Palette.EnsureReadableForeColor(s);
			Assert.Equal(Color.White, s.ForeColor);
			// BackColor alone is white here, yet a vertical gradient to black still leads to white
			// text, so the gradient's second color counts in the choice.
			s = new Style { BackColor = Color.White, GradientMode = GradientMode.Vertical, BackColor2 = Color.Black };
			Palette.EnsureReadableForeColor(s);
			Assert.Equal(Color.White, s.ForeColor);
		}

		[Fact]
		public void CloseForeColorIsPushedAway()
		{
			// Fore and back differ by only about 20 in brightness; afterwards the fore color must
			// sit at least 128 above the back's 40, and the nested Hot style's fore must end at or
			// below 102 against its 230 back.
			var s = new Style { BackColor = Color.FromArgb(40, 40, 40), ForeColor = Color.FromArgb(60, 60, 60) };
			s.Hot = new Style { BackColor = Color.FromArgb(230, 230, 230), ForeColor = Color.FromArgb(200, 200, 200) };
			Palette.EnsureReadableForeColor(s);
			Assert.True(Lum(s.ForeColor) - 40 >= 128);
			Assert.True(230 - Lum(s.Hot.ForeColor) >= 128);
		}

		[Fact]
		public void DarkThemeHeadersGetLightText()
		{
			ScheduleTheme t = ScheduleTheme.GetTheme(VisualStyle.Office2007Black);
			Style s = t.Palette.DayViewDayName;
			Assert.True(Lum(s.ForeColor) > Lum(s.BackColor) + 100);
			Assert.Equal(t.Palette.DayHeaderBorder, s.BorderColor);
			Assert.Throws<ArgumentException>(() => t.Palette.UpdateStyles(null));
		}

		[Fact]
		public void RegistryHoldsOnePredefinedThemePerStyle()
		{
			foreach (VisualStyle v in Enum.GetValues(typeof(VisualStyle)))
			{
				// Custom is left out because GetTheme returns a separate copy for it, as
				// CustomIsAnEditableCopy checks.
				if (v == VisualStyle.Custom)
					continue;
				ScheduleTheme t = ScheduleTheme.GetTheme(v);
				Assert.Same(t, ScheduleTheme.GetTheme(v));
				Assert.Equal(v, t.VisualStyle);
				Assert.Equal(BaseTheme.DefaultThemeNames[v], t.Name);
				Assert.Equal(t.Today.BorderColor, t.Palette.GetTodayColor());
			}
			var r = new ThemeRegistry();
			var a = new ScheduleTheme();
			r.Add(a);
			Assert.Same(a, r.GetTheme("System"));
			Assert.Throws<ArgumentException>(() => r.Add(new ScheduleTheme()));
			r.Remove(a);
			Assert.Null(r.GetTheme("System"));
			Style shared = new Style("Shared");
			ThemeBrushHolder holder = shared.BackBrushProvider;
			// The lambda keeps the BaseTheme out of any local of this method, so the collection
			// below can reclaim it, while the holder read beforehand must still be the style's
			// provider.
			new Action(() => new BaseTheme().Add(shared))();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Same(holder, shared.BackBrushProvider);
		}

		[Fact]
		public void CustomIsAnEditableCopy()
		{
			ScheduleTheme sys = ScheduleTheme.GetTheme(VisualStyle.System);
			Color back = sys.TimeRuler.BackColor;
			ScheduleTheme c = ScheduleTheme.GetTheme(VisualStyle.Custom);
			Assert.NotSame(sys, c);
			Assert.Equal(VisualStyle.Custom, c.VisualStyle);
			Assert.Equal(back, c.TimeRuler.BackColor);
			c.TimeRuler.BackColor = Color.Red;
			c.Palette.FreeHour = Color.Red;
			c.ShowTodayBorder = !sys.ShowTodayBorder;
			Assert.Equal(back, sys.TimeRuler.BackColor);
			Assert.NotEqual(c.ShowTodayBorder, sys.ShowTodayBorder);
			Assert.NotEqual(Color.Red, sys.Palette.FreeHour);
			Assert.Equal(Color.Red, c.Palette.FreeSlot.BackColor);
		}

		[Fact]
		public void FontScalingAndBaseFont()
		{
			ScheduleTheme t = ScheduleTheme.GetTheme(VisualStyle.Custom);
			FontFamily ff = SystemFonts.DefaultFont.FontFamily;
			t.Button.Font = new Font(ff, 10);
			t.TimeRuler.Font = new Font(ff, 8, FontStyle.Bold);
			// Scaling from 8 to 12 multiplies by 1.5: Button 10 becomes 15 and TimeRuler 8 becomes
			// 12.
			t.ScaleBaseFont(8, 12);
			Assert.Equal(15f, t.Button.Font.Size);
			Assert.Equal(12f, t.TimeRuler.Font.Size);
			// BaseFont moves TimeRuler and DayViewDayName to 9 points and keeps TimeRuler's Bold,
			// while Button stays at its scaled 15.
			t.BaseFont = new Font(ff, 9);
			Assert.Equal(15f, t.Button.Font.Size);
			Assert.Equal(9f, t.TimeRuler.Font.Size);
			Assert.Equal(FontStyle.Bold, t.TimeRuler.Font.Style);
			Assert.Equal(9f, t.Palette.DayViewDayName.Font.Size);
			t.BaseFont = null;
			Assert.Null(t.TimeRuler.Font);
			Assert.Equal(SystemFonts.DefaultFont, t.BaseFont);
		}
	}
}
