using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace C1.Framework
{
	/// <summary>
	/// Children of an element; adding sets the child's Parent.
	/// </summary>
	public class ElementCollection : ArrayList
	{
		Element owner;

		internal ElementCollection(Element owner)
		{
			this.owner = owner;
		}

		public new Element this[int index]
		{
			get { return (Element)base[index]; }
			set
			{
				Release(base[index]);
				base[index] = Adopt(value);
			}
		}

		public override int Add(object value)
		{
			return base.Add(Adopt((Element)value));
		}

		public override void Insert(int index, object value)
		{
			base.Insert(index, Adopt((Element)value));
		}

		public override void RemoveAt(int index)
		{
			Release(base[index]);
			base.RemoveAt(index);
		}

		public override void Remove(object obj)
		{
			int i = IndexOf(obj);
			if (i >= 0)
				RemoveAt(i);
		}

		public override void Clear()
		{
			foreach (Element e in this)
				Release(e);
			base.Clear();
		}

		Element Adopt(Element e)
		{
			e.parent = owner;
			owner.SetDirty();
			return e;
		}

		void Release(object o)
		{
			Element e = (Element)o;
			if (e.parent == owner)
			{
				e.Unhost();
				e.parent = null;
			}
			owner.SetDirty();
		}
	}

	/// <summary>
	/// A rectangle in its parent's coordinates that lays out, paints and hit-tests itself and its children.
	/// </summary>
	public class Element
	{
		[Flags]
		public enum ElementFlags
		{
			None = 0,
			Visible = 1,
			Enabled = 2,
			HitTestable = 4,
			Focusable = 8,
			ShowFocusRectangle = 0x10,
			Hot = 0x20,
			Focused = 0x40,
			Dirty = 0x80,
			AutoColored = 0x100,
			SizeToContent = 0x200,
			AutoSized = 0x400,
			DisableAlignment = 0x800,
			RightToLeft = 0x1000,
			FixedWidth = 0x2000,
			FixedHeight = 0x4000
		}

		const ElementFlags StateFlags = ElementFlags.Hot | ElementFlags.Enabled | ElementFlags.Focused;
		static Bitmap measureBitmap = new Bitmap(1, 1);

		internal Element parent;
		internal XView host;
		internal bool placing;
		ElementCollection children;
		Style style;
		ElementFlags flags = ElementFlags.Visible | ElementFlags.Enabled | ElementFlags.Dirty | ElementFlags.AutoColored | ElementFlags.ShowFocusRectangle;
		int x, y, width, height;

		public Element()
		{
		}

		public Element(Style style)
		{
			this.style = style;
		}

		#region tree

		public ElementCollection Children
		{
			get { return children ?? (children = new ElementCollection(this)); }
		}

		public Element Parent
		{
			get { return parent; }
		}

		/// <summary>
		/// The control hosting the root of this element's tree.
		/// </summary>
		public XView HostControl
		{
			get
			{
				Element e = this;
				while (e.parent != null)
					e = e.parent;
				return e.host;
			}
		}

		/// <summary>
		/// Elements painted and hit-tested inside this one, in painting order.
		/// </summary>
		internal virtual IList GetVisuals()
		{
			return children;
		}

		/// <summary>
		/// Offset applied to the children when painting and hit testing (scrolling).
		/// </summary>
		internal virtual Point ChildOffset
		{
			get { return Point.Empty; }
		}

		/// <summary>
		/// Area (own coordinates) the children are clipped to.
		/// </summary>
		internal virtual Rectangle ChildClip
		{
			get { return new Rectangle(0, 0, width, height); }
		}

		/// <summary>
		/// Drops host references (focus, hot, capture) to this element and its subtree.
		/// </summary>
		internal void Unhost()
		{
			XView h = HostControl;
			if (h != null)
				h.Forget(this);
		}

		public Element GetParentOfType(Type type)
		{
			for (Element e = parent; e != null; e = e.parent)
			{
				if (type.IsInstanceOfType(e))
					return e;
			}
			return null;
		}

		#endregion

		#region style and state

		public Style Style
		{
			get { return style ?? (style = new Style()); }
			set
			{
				if (style != value)
				{
					style = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Style of the current state: Disabled when not enabled, Hot when hot, else Style.
		/// </summary>
		public Style RenderStyle
		{
			get
			{
				Style s = Style;
				Style r = !Enabled ? s.Disabled : IsHot ? s.Hot : null;
				return r ?? s;
			}
		}

		internal bool Has(ElementFlags f)
		{
			return (flags & f) != 0;
		}

		public void SetFlags(ElementFlags flags, bool value)
		{
			ElementFlags old = this.flags;
			this.flags = value ? old | flags : old & ~flags;
			ElementFlags changed = old ^ this.flags;
			if ((changed & StateFlags) != 0)
			{
				OnStateChanged(old);
				Invalidate();
			}
			if ((changed & (ElementFlags.Visible | ElementFlags.RightToLeft)) != 0)
				SetDirty(true);
		}

		protected virtual void OnStateChanged(ElementFlags oldFlags)
		{
		}

		public bool Visible { get { return Has(ElementFlags.Visible); } set { SetFlags(ElementFlags.Visible, value); } }
		public bool Enabled { get { return Has(ElementFlags.Enabled); } set { SetFlags(ElementFlags.Enabled, value); } }
		public bool RightToLeft { get { return Has(ElementFlags.RightToLeft) || parent != null && parent.RightToLeft; } set { SetFlags(ElementFlags.RightToLeft, value); } }
		public bool Focusable { get { return Has(ElementFlags.Focusable); } set { SetFlags(ElementFlags.Focusable, value); } }
		public bool HitTestable { get { return Has(ElementFlags.HitTestable); } set { SetFlags(ElementFlags.HitTestable, value); } }
		public bool ShowFocusRectangle { get { return Has(ElementFlags.ShowFocusRectangle); } set { SetFlags(ElementFlags.ShowFocusRectangle, value); } }
		public bool IsHot { get { return Has(ElementFlags.Hot); } set { SetFlags(ElementFlags.Hot, value); } }
		public bool AutoSize { get { return Has(ElementFlags.SizeToContent); } }
		public bool IsDirty { get { return Has(ElementFlags.Dirty); } }

		public bool ContainsFocus
		{
			get
			{
				XView h = HostControl;
				for (Element e = h == null ? null : h.FocusedElement; e != null; e = e.parent)
				{
					if (e == this)
						return true;
				}
				return false;
			}
		}

		public void Focus()
		{
			XView h = HostControl;
			if (h != null)
				h.SetFocusedElement(this);
		}

		/// <summary>
		/// Marks the element for a new layout and repaints the host.
		/// </summary>
		public void SetDirty()
		{
			SetDirty(false);
		}

		/// <summary>
		/// Marks the element, and its ancestors when parents is true, for a new layout.
		/// </summary>
		public void SetDirty(bool parents)
		{
			flags |= ElementFlags.Dirty;
			for (Element e = parents ? parent : null; e != null; e = e.parent)
				e.flags |= ElementFlags.Dirty;
			XView h = HostControl;
			if (h != null)
				h.RequestPaint();
		}

		/// <summary>
		/// Repaints the element's area on the host.
		/// </summary>
		public void Invalidate()
		{
			XView h = HostControl;
			if (h != null && h.IsHandleCreated)
			{
				Rectangle r = h.GetBounds(this);
				r.Inflate(1, 1);
				h.RequestPaint(r);
			}
		}

		#endregion

		#region geometry

		public int Left { get { return x; } set { x = value; } }
		public int Top { get { return y; } set { y = value; } }
		public Point Location { get { return new Point(x, y); } set { x = value.X; y = value.Y; } }
		public Size Size { get { return new Size(width, height); } }
		public Rectangle Bounds { get { return new Rectangle(x, y, width, height); } }

		/// <summary>
		/// Width; a negative value makes it follow the content (auto size).
		/// </summary>
		public int Width
		{
			get { return width; }
			set
			{
				SetFlags(ElementFlags.FixedWidth, value >= 0);
				Resize(value >= 0 ? value : width, height, value < 0);
			}
		}

		/// <summary>
		/// Height; a negative value makes it follow the content (auto size).
		/// </summary>
		public int Height
		{
			get { return height; }
			set
			{
				SetFlags(ElementFlags.FixedHeight, value >= 0);
				Resize(width, value >= 0 ? value : height, value < 0);
			}
		}

		internal void Resize(int w, int h, bool force)
		{
			if (force || w != width || h != height)
			{
				width = w;
				height = h;
				SetDirty(true);
			}
		}

		/// <summary>
		/// Area inside the border and padding, in the element's own coordinates.
		/// </summary>
		public Rectangle ContentBounds
		{
			get
			{
				Rectangle r = new Rectangle(0, 0, width, height);
				return style == null ? r : style.Deflate(r);
			}
		}

		/// <summary>
		/// Bounds in the coordinates of relativeTo's content (null: the root's parent), scrolling included.
		/// </summary>
		public Rectangle GetBounds(Element relativeTo)
		{
			Rectangle r = Bounds;
			Element e = parent;
			for (; e != null && e != relativeTo; e = e.parent)
			{
				Point o = e.ChildOffset;
				r.Offset(e.x + o.X, e.y + o.Y);
			}
			if (e != null)
				r.Offset(e.ChildOffset);
			return r;
		}

		/// <summary>
		/// Converts a screen point to the coordinates of this element's Bounds.
		/// </summary>
		public Point PointToClient(Point screenPoint)
		{
			XView h = HostControl;
			Point p = h == null ? screenPoint : h.ClientToRoot(h.PointToClient(screenPoint));
			Point o = GetBounds(null).Location;
			return new Point(p.X - o.X + x, p.Y - o.Y + y);
		}

		/// <summary>
		/// Deepest visible hit-testable element at pt (in the coordinates of Bounds), or null.
		/// </summary>
		public Element HitTest(Point pt)
		{
			return Find(pt, false);
		}

		internal Element Find(Point pt, bool any)
		{
			if (!Visible || !Bounds.Contains(pt))
				return null;
			IList v = GetVisuals();
			if (v != null && ChildClip.Contains(pt.X - x, pt.Y - y))
			{
				Point o = ChildOffset;
				Point p = new Point(pt.X - x - o.X, pt.Y - y - o.Y);
				for (int i = v.Count - 1; i >= 0; i--)
				{
					Element e = ((Element)v[i]).Find(p, any);
					if (e != null)
						return e;
				}
			}
			return any || HitTestable ? this : null;
		}

		#endregion

		#region layout

		internal static Graphics CreateMeasureGraphics(XView h)
		{
			return h != null && h.IsHandleCreated ? h.CreateGraphics() : Graphics.FromImage(measureBitmap);
		}

		/// <summary>
		/// Lays the element out with a graphics of its host.
		/// </summary>
		public void Layout()
		{
			using (Graphics g = CreateMeasureGraphics(HostControl))
				Layout(g);
		}

		/// <summary>
		/// Sizes the element to its content when SizeToContent is set, then lays out and aligns the children.
		/// </summary>
		public virtual void Layout(Graphics g)
		{
			if (Has(ElementFlags.SizeToContent))
			{
				Size s = GetPreferredSize(g);
				Resize(Has(ElementFlags.AutoSized) ? width : s.Width, s.Height, false);
			}
			flags &= ~ElementFlags.Dirty;
			LayoutChildren(g);
			if (!Has(ElementFlags.DisableAlignment))
				AlignChildren(g);
			flags &= ~ElementFlags.Dirty;
		}

		/// <summary>
		/// Gives each visible child the content area (its fixed sizes kept, its margins left out), aligned by the style.
		/// </summary>
		protected virtual void LayoutChildren(Graphics g)
		{
			if (children == null)
				return;
			Rectangle r = ContentBounds;
			foreach (Element e in children)
			{
				if (e.Visible)
					e.SetBounds(g, Place(r, e, Style.HorizontalAlignment, Style.VerticalAlignment));
			}
		}

		/// <summary>
		/// Rectangle of child e inside r: fixed sizes kept and positioned by the alignments, others stretched.
		/// </summary>
		internal static Rectangle Place(Rectangle r, Element e, Alignment h, Alignment v)
		{
			Thickness m = e.style == null ? new Thickness() : e.style.Margins;
			r = new Rectangle(r.X + m.Left, r.Y + m.Top, Math.Max(0, r.Width - m.Width), Math.Max(0, r.Height - m.Height));
			if (e.Has(ElementFlags.FixedWidth))
			{
				r.X += Offset(h, r.Width - e.width);
				r.Width = e.width;
			}
			if (e.Has(ElementFlags.FixedHeight))
			{
				r.Y += Offset(v, r.Height - e.height);
				r.Height = e.height;
			}
			return r;
		}

		static int Offset(Alignment a, int free)
		{
			return a == Alignment.Center ? free / 2 : a == Alignment.Far ? free : 0;
		}

		/// <summary>
		/// Pass after LayoutChildren; skipped when DisableAlignment is set.
		/// </summary>
		protected virtual void AlignChildren(Graphics g)
		{
		}

		/// <summary>
		/// Places and sizes the element (parent coordinates) and lays it out.
		/// </summary>
		public void SetBounds(Graphics g, Rectangle bounds)
		{
			x = bounds.X;
			y = bounds.Y;
			Resize(bounds.Width, bounds.Height, false);
			placing = true;
			Layout(g);
			placing = false;
		}

		/// <summary>
		/// Sets the size; with inflate the border and padding are added to the given content size.
		/// </summary>
		public void SizeToContent(Graphics g, bool inflate, Size size)
		{
			if (inflate && style != null)
				size += new Size(style.Border.Width + style.Padding.Width, style.Border.Height + style.Padding.Height);
			Resize(size.Width, size.Height, false);
		}

		/// <summary>
		/// Fixed sizes, else the content size with border and padding.
		/// </summary>
		internal Size GetPreferredSize(Graphics g)
		{
			Size s = Size.Empty;
			if (!Has(ElementFlags.FixedWidth) || !Has(ElementFlags.FixedHeight))
			{
				s = GetContentSize(g);
				if (style != null)
					s += new Size(style.Border.Width + style.Padding.Width, style.Border.Height + style.Padding.Height);
			}
			return new Size(Has(ElementFlags.FixedWidth) ? width : s.Width, Has(ElementFlags.FixedHeight) ? height : s.Height);
		}

		/// <summary>
		/// Size of the content without border and padding: here the largest child.
		/// </summary>
		internal virtual Size GetContentSize(Graphics g)
		{
			Size s = Size.Empty;
			if (children != null)
			{
				foreach (Element e in children)
				{
					if (!e.Visible)
						continue;
					Size c = e.GetPreferredSize(g);
					Thickness m = e.style == null ? new Thickness() : e.style.Margins;
					s.Width = Math.Max(s.Width, c.Width + m.Width);
					s.Height = Math.Max(s.Height, c.Height + m.Height);
				}
			}
			return s;
		}

		#endregion

		#region text

		/// <summary>
		/// Size of text in this element's font and format, without padding or border.
		/// </summary>
		public Size Measure(Graphics g, string text)
		{
			return MeasureText(g, text, 0, TextDirection.General);
		}

		internal Size MeasureText(Graphics g, string text, int maxWidth, TextDirection direction)
		{
			Style s = RenderStyle;
			using (StringFormat f = GetStringFormat(s, RightToLeft))
			{
				SizeF z = g.MeasureString(string.IsNullOrEmpty(text) ? " " : text, GetFont(), maxWidth > 0 && s.WordWrap ? maxWidth : int.MaxValue, f);
				Size r = new Size((int)Math.Ceiling(z.Width), (int)Math.Ceiling(z.Height));
				if (string.IsNullOrEmpty(text))
					r.Width = 0;
				return direction == TextDirection.General ? r : new Size(r.Height, r.Width);
			}
		}

		/// <summary>
		/// Draws text in r (already inside the padding) with the render style.
		/// </summary>
		internal void DrawText(Graphics g, string text, Rectangle r, TextDirection direction)
		{
			if (string.IsNullOrEmpty(text) || r.Width <= 0 || r.Height <= 0)
				return;
			Style s = RenderStyle;
			Brush own = s.ForeBrush == null ? new SolidBrush(GetForeColor()) : null;
			using (StringFormat f = GetStringFormat(s, RightToLeft))
			{
				GraphicsState st = g.Save();
				g.IntersectClip(r);
				if (direction == TextDirection.General)
					g.DrawString(text, GetFont(), own ?? s.ForeBrush, r, f);
				else
				{
					g.TranslateTransform(r.X + r.Width / 2f, r.Y + r.Height / 2f);
					g.RotateTransform(direction == TextDirection.Normal ? -90 : 90);
					g.DrawString(text, GetFont(), own ?? s.ForeBrush, new RectangleF(-r.Height / 2f, -r.Width / 2f, r.Height, r.Width), f);
				}
				g.Restore(st);
			}
			if (own != null)
				own.Dispose();
		}

		static StringFormat GetStringFormat(Style s, bool rightToLeft)
		{
			StringFormat f = new StringFormat();
			f.Alignment = ToStringAlignment(s.HorizontalAlignment);
			f.LineAlignment = ToStringAlignment(s.VerticalAlignment);
			if (!s.WordWrap)
				f.FormatFlags |= StringFormatFlags.NoWrap;
			if (s.RightToLeft || rightToLeft)
				f.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
			f.Trimming = StringTrimming.EllipsisCharacter;
			return f;
		}

		static StringAlignment ToStringAlignment(Alignment a)
		{
			return a == Alignment.Center ? StringAlignment.Center : a == Alignment.Far ? StringAlignment.Far : StringAlignment.Near;
		}

		/// <summary>
		/// Font of the render style, else of the nearest ancestor's style, else of the host.
		/// </summary>
		internal Font GetFont()
		{
			Font f = RenderStyle.Font;
			for (Element e = parent; f == null && e != null; e = e.parent)
				f = e.style == null ? null : e.style.Font;
			XView h = f == null ? HostControl : null;
			return f ?? (h != null ? h.Font : Control.DefaultFont);
		}

		internal Color GetForeColor()
		{
			Color c = RenderStyle.ForeColor;
			for (Element e = parent; (c.IsEmpty || c.A == 0) && e != null; e = e.parent)
				c = e.style == null ? Color.Empty : e.style.ForeColor;
			return c.IsEmpty || c.A == 0 ? SystemColors.ControlText : c;
		}

		#endregion

		#region painting

		/// <summary>
		/// Paints the element; g's origin is the parent's content origin.
		/// </summary>
		internal void Paint(Graphics g, bool hostFocused)
		{
			if (!Visible || width <= 0 || height <= 0)
				return;
			Rectangle b = Bounds;
			if (!g.ClipBounds.IntersectsWith(b))
				return;
			if (IsDirty)
				Layout(g);
			if (style != null && Has(ElementFlags.AutoColored))
				RenderStyle.Render(g, b);
			RenderContent(g, b);
			IList v = GetVisuals();
			if (v != null && v.Count > 0)
			{
				GraphicsState st = g.Save();
				g.TranslateTransform(x, y);
				Point o = ChildOffset;
				g.IntersectClip(ChildClip);
				g.TranslateTransform(o.X, o.Y);
				foreach (Element e in v)
					e.Paint(g, hostFocused);
				g.Restore(st);
			}
			if (hostFocused && Has(ElementFlags.Focused) && ShowFocusRectangle)
				ControlPaint.DrawFocusRectangle(g, b);
		}

		/// <summary>
		/// Paints the content in r, the element's bounds in the graphics' coordinates.
		/// </summary>
		public virtual void RenderContent(Graphics g, Rectangle r)
		{
		}

		#endregion

		#region input

		public virtual void OnClick(EventArgs e)
		{
			if (parent != null)
				parent.OnClick(e);
		}

		public virtual void OnDoubleClick(EventArgs e)
		{
			if (parent != null)
				parent.OnDoubleClick(e);
		}

		public virtual void OnMouseDown(MouseEventArgs e)
		{
			if (parent != null)
				parent.OnMouseDown(e);
		}

		public virtual void OnMouseUp(MouseEventArgs e)
		{
			if (parent != null)
				parent.OnMouseUp(e);
		}

		public virtual void OnMouseMove(MouseEventArgs e)
		{
			if (parent != null)
				parent.OnMouseMove(e);
		}

		/// <summary>
		/// Returns true when the wheel was used; the base passes it to the parent.
		/// </summary>
		public virtual bool OnMouseWheel(MouseEventArgs e)
		{
			return parent != null && parent.OnMouseWheel(e);
		}

		public virtual void OnKeyDown(KeyEventArgs e)
		{
			if (!e.Handled && parent != null)
				parent.OnKeyDown(e);
		}

		/// <summary>
		/// Size of the fixed (not scrolled) header area at the top left of a root element.
		/// </summary>
		public virtual Point GetScrollOrigin()
		{
			return Point.Empty;
		}

		#endregion
	}
}
