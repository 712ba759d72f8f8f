using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace C1.Framework
{
	/// <summary>
	/// Per-side border colours; Empty uses the style's BorderColor, Transparent leaves the side out.
	/// </summary>
	public class BorderEdges
	{
		public Color Left { get; set; }
		public Color Top { get; set; }
		public Color Right { get; set; }
		public Color Bottom { get; set; }

		internal BorderEdges Clone()
		{
			return (BorderEdges)MemberwiseClone();
		}
	}

	/// <summary>
	/// Appearance of an element: background, border, padding, text; Hot and Disabled are the styles of those states.
	/// </summary>
	public partial class Style : IDisposable
	{
		Color backColor = Color.Transparent, backColor2 = Color.Transparent, foreColor = Color.Transparent, borderColor = Color.Transparent;
		GradientMode gradientMode;
		Point gradientCenter = new Point(50, 50);
		Blend gradientBlend;
		ColorBlend interpolationColors;
		BorderEdges borderEdges;
		SolidBrush borderBrush;

		public Style()
		{
		}

		public Style(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
		public Style Hot { get; set; }
		public Style Disabled { get; set; }
		public Color ForeColor { get { return foreColor; } set { foreColor = value; } }
		public Brush ForeBrush { get; set; }
		public Font Font { get; set; }
		public string Format { get; set; }
		public Thickness Border { get; set; }
		public Thickness Padding { get; set; }
		public Thickness Margins { get; set; }
		public Corners Corners { get; set; }
		public Alignment HorizontalAlignment { get; set; }
		public Alignment VerticalAlignment { get; set; }
		public bool WordWrap { get; set; }
		public bool RightToLeft { get; set; }
		public Cursor Cursor { get; set; }
		public Image BackImage { get; set; }

		public Color BackColor { get { return backColor; } set { backColor = value; ResetBrush(); } }
		public Color BackColor2 { get { return backColor2; } set { backColor2 = value; ResetBrush(); } }
		public GradientMode GradientMode { get { return gradientMode; } set { gradientMode = value; ResetBrush(); } }
		public Point GradientCenter { get { return gradientCenter; } set { gradientCenter = value; ResetBrush(); } }
		public Blend GradientBlend { get { return gradientBlend; } set { gradientBlend = value; ResetBrush(); } }
		public ColorBlend GradientInterpolationColors { get { return interpolationColors; } set { interpolationColors = value; ResetBrush(); } }

		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				if (borderBrush != null)
				{
					borderBrush.Dispose();
					borderBrush = null;
				}
			}
		}

		public BorderEdges BorderEdges
		{
			get { return borderEdges ?? (borderEdges = new BorderEdges()); }
			set { borderEdges = value; }
		}

		/// <summary>
		/// Brush of BorderColor.
		/// </summary>
		public Brush BorderBrush
		{
			get { return borderBrush ?? (borderBrush = new SolidBrush(borderColor)); }
		}

		/// <summary>
		/// Copy with its own Hot, Disabled and BorderEdges.
		/// </summary>
		public Style Clone()
		{
			Style s = (Style)MemberwiseClone();
			s.borderBrush = null;
			s.DropBrush();
			if (Hot != null)
				s.Hot = Hot.Clone();
			if (Disabled != null)
				s.Disabled = Disabled.Clone();
			if (borderEdges != null)
				s.borderEdges = borderEdges.Clone();
			return s;
		}

		/// <summary>
		/// Shrinks r by the border and the padding.
		/// </summary>
		public Rectangle Deflate(Rectangle r)
		{
			Thickness b = Border, p = Padding;
			return new Rectangle(r.X + b.Left + p.Left, r.Y + b.Top + p.Top,
				Math.Max(0, r.Width - b.Width - p.Width), Math.Max(0, r.Height - b.Height - p.Height));
		}

		public void Dispose()
		{
			if (holder != null)
				holder.Dispose();
			DropBrush();
			BorderColor = borderColor;
		}

		internal static GraphicsPath RoundRect(Rectangle r, Corners c)
		{
			GraphicsPath path = new GraphicsPath();
			Arc(path, r.X, r.Y, c.TopLeft, 180);
			Arc(path, r.Right - 1 - c.TopRight * 2, r.Y, c.TopRight, 270);
			Arc(path, r.Right - 1 - c.BottomRight * 2, r.Bottom - 1 - c.BottomRight * 2, c.BottomRight, 0);
			Arc(path, r.X, r.Bottom - 1 - c.BottomLeft * 2, c.BottomLeft, 90);
			path.CloseFigure();
			return path;
		}

		static void Arc(GraphicsPath path, int x, int y, int radius, int angle)
		{
			if (radius > 0)
				path.AddArc(x, y, radius * 2, radius * 2, angle, 90);
			else
				path.AddLine(x, y, x, y);
		}

		/// <summary>
		/// Paints the background (brush and image) and the border of r.
		/// </summary>
		internal void Render(Graphics g, Rectangle r)
		{
			if (r.Width <= 0 || r.Height <= 0)
				return;
			GraphicsPath path = Corners.IsEmpty ? null : RoundRect(r, Corners);
			Brush brush = GetBackBrush(r);
			if (brush != null)
			{
				if (path != null)
					g.FillPath(brush, path);
				else
					g.FillRectangle(brush, r);
			}
			if (BackImage != null)
				g.DrawImage(BackImage, r);
			Thickness b = Border;
			if (path != null)
			{
				if (b.Left > 0 && borderColor.A > 0)
				{
					using (Pen pen = new Pen(borderColor, b.Left))
						g.DrawPath(pen, path);
				}
				path.Dispose();
				return;
			}
			Edge(g, borderEdges == null ? Color.Empty : borderEdges.Left, r.X, r.Y, b.Left, r.Height);
			Edge(g, borderEdges == null ? Color.Empty : borderEdges.Top, r.X, r.Y, r.Width, b.Top);
			Edge(g, borderEdges == null ? Color.Empty : borderEdges.Right, r.Right - b.Right, r.Y, b.Right, r.Height);
			Edge(g, borderEdges == null ? Color.Empty : borderEdges.Bottom, r.X, r.Bottom - b.Bottom, r.Width, b.Bottom);
		}

		void Edge(Graphics g, Color c, int x, int y, int w, int h)
		{
			if (c.IsEmpty)
				c = borderColor;
			if (w <= 0 || h <= 0 || c.A == 0)
				return;
			using (SolidBrush brush = new SolidBrush(c))
				g.FillRectangle(brush, x, y, w, h);
		}
	}
}
