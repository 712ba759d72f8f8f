/*
 * Checks the element layer under the scheduler: GridPanel track sizing and right-to-left
 * mirroring, DockPanel docking order, and ScrollablePanel offsets, hit testing and clamping. It
 * also covers how an XView host routes clicks and wheel, and how Style and theme settings feed
 * RenderStyle and hot styles. Layouts are computed by SetBounds with a Graphics from a 1x1 bitmap,
 * and the asserted rectangles are read back from the elements.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;
using C1.Win.C1Themes;
using C1.Win.C1Themes.Shared;
using Xunit;

namespace MisaVia.Tests
{
	public class FrameworkTests
	{
		/// <summary>
		/// Gives SetBounds and GetPreferredSize a Graphics to measure with; nothing is drawn on it.
		/// </summary>
		private static Graphics G()
		{
			return Graphics.FromImage(new Bitmap(1, 1));
		}

		private static Element Box(int width, int height)
		{
			Element e = new Element();
			e.Width = width;
			e.Height = height;
			return e;
		}

		/// <summary>
		/// Exposes XView's protected mouse handlers. Click sends a one-click press and release at
		/// the same point.
		/// </summary>
		private class ClickView : XView
		{
			public void Click(int x, int y)
			{
				MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
				OnMouseDown(e);
				OnMouseUp(e);
			}

			public void Wheel(int x, int y, int delta)
			{
				OnMouseWheel(new HandledMouseEventArgs(MouseButtons.None, 0, x, y, delta));
			}
		}

		private class Counter : Element
		{
			public int Clicks;

			public override void OnClick(EventArgs e)
			{
				Clicks++;
				base.OnClick(e);
			}
		}

		[Fact]
		public void GridSizesFixedAutoAndHiddenTracks()
		{
			// Two rows by three columns inside a 1-px border. Column 0 takes its widest box, 50,
			// and the fixed 15-wide column 1 squeezes the 70-wide box to 15. The hidden column
			// gets width 0, yet its 40-high box sets row 0's height. Preferred size is 1+50+15+1 =
			// 67 by 1+40+12+1 = 54. Cells are children of their row, so their y is 0 while x
			// counts from the grid's edge.
			GridPanel grid = new GridPanel(2, 3);
			grid.Style.Border = new Thickness(1);
			grid[0, 0].Element = Box(30, 10);
			grid[1, 0].Element = Box(50, 20);
			grid[0, 1].Element = Box(70, 5);
			grid[0, 2].Element = Box(40, 40);
			grid.Columns[1].Width = 15;
			grid.Columns[2].Visible = false;
			grid.Rows[1].Height = 12;
			grid.SetBounds(G(), new Rectangle(0, 0, 100, 100));

			Assert.Equal(new Rectangle(1, 1, 50, 52), grid.Columns[0].Bounds);
			Assert.Equal(51, grid.Columns[1].Left);
			Assert.Equal(0, grid.Columns[2].Width);
			Assert.Equal(41, grid.Rows[1].Top);
			Assert.Equal(12, grid.Rows[1].Height);
			Element cell = grid[1, 0].Element;
			Assert.Same(grid.Rows[1], cell.Parent);
			Assert.Equal(new Rectangle(1, 0, 50, 12), cell.Bounds);
			Assert.Equal(new Rectangle(51, 0, 15, 40), grid[0, 1].Element.Bounds);
			Assert.Equal(new Size(67, 54), grid.GetPreferredSize(G()));
		}

		[Fact]
		public void GridMirrorsColumnsRightToLeft()
		{
			GridPanel grid = new GridPanel(1, 2);
			grid.RightToLeft = true;
			grid.Columns[0].Width = 10;
			grid.Columns[1].Width = 20;
			grid.SetBounds(G(), new Rectangle(0, 0, 100, 10));
			// In a 100-wide grid, the 10-wide column 0 lands at 90 and the 20-wide column 1 at 70.
			Assert.Equal(90, grid.Columns[0].Left);
			Assert.Equal(70, grid.Columns[1].Left);
		}

		[Fact]
		public void DockPanelDocksInOrderAndFillsTheRest()
		{
			DockPanel dock = new DockPanel();
			Element top = Box(5, 10), left = Box(20, 5), bottom = Box(5, 15), fill = new Element();
			dock.AddChild(top, DockStyle.Top);
			dock.AddChild(left, DockStyle.Left);
			dock.AddChild(fill, DockStyle.Fill);
			dock.AddChild(bottom, DockStyle.Bottom);
			dock.SetBounds(G(), new Rectangle(0, 0, 100, 100));

			// Bottom is placed before Fill although added after it, so Fill gets the rest, 80 by
			// 75. Children keeps the order of adding.
			Assert.Equal(new Rectangle(0, 0, 100, 10), top.Bounds);
			Assert.Equal(new Rectangle(0, 10, 20, 90), left.Bounds);
			Assert.Equal(new Rectangle(20, 85, 80, 15), bottom.Bounds);
			Assert.Equal(new Rectangle(20, 10, 80, 75), fill.Bounds);
			Assert.Same(fill, dock.Children[2]);
		}

		[Fact]
		public void ScrolledPanelOffsetsHitTestAndClamps()
		{
			GridPanel content = new GridPanel(10, 1);
			content.Columns[0].Width = 50;
			for (int i = 0; i < 10; i++)
			{
				content.Rows[i].Height = 20;
				content[i, 0].Element = new Element();
				content[i, 0].Element.HitTestable = true;
			}
			ScrollablePanel panel = new ScrollablePanel();
			panel.ContentElement = content;
			BasePanel outer = new BasePanel();
			outer.Children.Add(panel);
			panel.Location = new Point(10, 10);
			panel.Width = 50;
			panel.Height = 50;
			outer.SetBounds(G(), new Rectangle(0, 0, 100, 100));

			Assert.Equal(new Size(50, 200), content.Size);
			// At offset -45, panel y 15 is content y 50, in row 2, and y 59 is content y 94, in
			// row 4. Row 3 then lies at 10 + 60 - 45 = 25. Scrolling clamps to between 0 and -150,
			// the 200-high content less the 50-high viewport. ScrollIntoView puts row 1 (top 20)
			// at the viewport top.
			panel.ScrollPosition = new Point(0, -45);
			Assert.Same(content[2, 0].Element, outer.HitTest(new Point(20, 10 + 0 + 5)));
			Assert.Same(content[4, 0].Element, outer.HitTest(new Point(20, 10 + 49)));
			Assert.Null(outer.HitTest(new Point(5, 5)));
			Assert.Equal(new Rectangle(10, 10 + 60 - 45, 50, 20), content[3, 0].Element.GetBounds(null));

			panel.ScrollPosition = new Point(-30, -500);
			Assert.Equal(new Point(0, -150), panel.ScrollPosition);
			panel.ScrollIntoView(content[1, 0].Element);
			Assert.Equal(new Point(0, -20), panel.ScrollPosition);
		}

		[Fact]
		public void HostRoutesClicksAndWheel()
		{
			ScrollablePanel panel = new ScrollablePanel();
			BasePanel content = new BasePanel();
			content.Height = 300;
			Counter target = new Counter();
			target.HitTestable = true;
			target.Location = new Point(0, 100);
			target.Width = 50;
			target.Height = 20;
			content.Children.Add(target);
			panel.ContentElement = content;
			Counter root = new Counter();
			root.Children.Add(panel);
			ClickView view = new ClickView();
			view.Size = new Size(100, 100);
			view.AutoSizeElement = AutoSizeElement.Both;
			view.Element = root;
			root.SetBounds(G(), new Rectangle(0, 0, 100, 100));

			view.Wheel(10, 10, -120);
			Assert.True(panel.ScrollPosition.Y < 0);
			// At offset -90, y 15 is content y 105, inside the target at 100 to 120, and the click
			// counts on both the target and its ancestor root. y 50 hits nothing and counts
			// nowhere.
			panel.ScrollPosition = new Point(0, -90);
			view.Click(10, 15);
			Assert.Equal(1, target.Clicks);
			Assert.Equal(1, root.Clicks);
			view.Click(10, 50);
			Assert.Equal(1, target.Clicks);
			Assert.Equal(1, root.Clicks);
		}

		[Fact]
		public void RenderStyleTakesHotAndDisabled()
		{
			Style style = new Style { Hot = new Style(), Disabled = new Style() };
			Element e = new Element(style);
			Assert.Same(style, e.RenderStyle);
			e.IsHot = true;
			Assert.Same(style.Hot, e.RenderStyle);
			// Disabled wins over hot while IsHot is still set.
			e.Enabled = false;
			Assert.Same(style.Disabled, e.RenderStyle);
		}

		[Fact]
		public void ThemeSettingsReachStyleAndHot()
		{
			C1Theme theme = new C1Theme();
			theme[@"A\Day"] = new TwoColorLinearThemeBrush { Angle = 90, StartColor = Color.White, EndColor = Color.Navy }.Serialize();
			theme[@"A\Day\ForeColor"] = "#FF102030";
			theme[@"A\Day\Hot"] = new SolidThemeBrush(Color.Gold).Serialize();
			Style style = new Style();
			ThemeReader reader = new ThemeReader(theme);
			ThemeHelper.ApplyCommonSettings(reader, style, @"A\Day\");
			ThemeHelper.ApplyHotSettings(reader, style, @"A\Day\Hot\");

			// The 90-degree two-colour brush becomes a vertical gradient ending in Navy. The solid
			// hot brush gives the hot style no gradient, and the hot style shows the common
			// ForeColor although its own key sets none.
			Assert.Equal(GradientMode.Vertical, style.GradientMode);
			Assert.Equal(Color.Navy.ToArgb(), style.BackColor2.ToArgb());
			Assert.Equal(0x102030, style.ForeColor.ToArgb() & 0xFFFFFF);
			Assert.IsType<TwoColorLinearThemeBrush>(style.BackBrushProvider.Theme);
			Assert.Equal(GradientMode.None, style.Hot.GradientMode);
			Assert.Equal(Color.Gold.ToArgb(), style.Hot.BackColor.ToArgb());
			Assert.Equal(0x102030, style.Hot.ForeColor.ToArgb() & 0xFFFFFF);
		}
	}
}
