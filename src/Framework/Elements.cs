using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace C1.Framework
{
	/// <summary>
	/// Element whose tooltip the host shows.
	/// </summary>
	public interface IToolTipElement
	{
		string ToolTipText { get; }
	}

	/// <summary>
	/// Element showing a text with its style.
	/// </summary>
	public class TextElement : Element
	{
		string text;
		internal TextDirection direction;

		public TextElement(string text)
		{
			this.text = text;
		}

		public TextElement(Style style) : base(style)
		{
		}

		public TextElement(Style style, string text) : base(style)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text; }
			set
			{
				if (text != value)
				{
					text = value;
					SetDirty();
				}
			}
		}

		internal override Size GetContentSize(Graphics g)
		{
			Size s = base.GetContentSize(g);
			int max = Has(ElementFlags.FixedWidth) ? Style.Deflate(new Rectangle(0, 0, Width, 0)).Width : 0;
			Size t = MeasureText(g, text, max, direction);
			return new Size(Math.Max(s.Width, t.Width), Math.Max(s.Height, t.Height));
		}

		public override void RenderContent(Graphics g, Rectangle r)
		{
			DrawText(g, text, RenderStyle.Deflate(r), direction);
		}
	}

	/// <summary>
	/// Text element showing a value.
	/// </summary>
	public class ValueElement : TextElement
	{
		public ValueElement(Style style, string value) : base(style, value)
		{
		}

		public string Value
		{
			get { return Text; }
			set { Text = value; }
		}
	}

	/// <summary>
	/// Value element whose text may be turned by a TextDirection.
	/// </summary>
	public class LabelElement : ValueElement
	{
		public LabelElement(Style style, string value, TextDirection direction) : base(style, value)
		{
			this.direction = direction;
		}
	}

	/// <summary>
	/// Clickable element; Enter or Space click it while it has the focus.
	/// </summary>
	public class ButtonElement : Element
	{
		public ButtonElement()
		{
			HitTestable = true;
		}

		public override void OnKeyDown(KeyEventArgs e)
		{
			if (Enabled && (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space))
			{
				e.Handled = true;
				OnClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			}
			base.OnKeyDown(e);
		}
	}

	/// <summary>
	/// Scroll bar drawn as an element: arrows step by SmallChange, the track by a page, the thumb drags.
	/// </summary>
	public class ScrollBarElement : Element
	{
		bool horizontal;
		int value, maximum, smallChange = 1, dragOffset = -1;

		public ScrollBarElement(bool horizontal)
		{
			this.horizontal = horizontal;
			HitTestable = true;
			if (horizontal)
				Height = SystemInformation.HorizontalScrollBarHeight;
			else
				Width = SystemInformation.VerticalScrollBarWidth;
		}

		public event EventHandler ValueChanged;

		/// <summary>
		/// Position, 0 to Maximum.
		/// </summary>
		public int Value
		{
			get { return value; }
			set
			{
				value = Math.Max(0, Math.Min(maximum, value));
				if (this.value != value)
				{
					this.value = value;
					Invalidate();
					if (ValueChanged != null)
						ValueChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Largest value: how far the content overflows the view.
		/// </summary>
		public int Maximum
		{
			get { return maximum; }
			set
			{
				maximum = Math.Max(0, value);
				Invalidate();
				Value = this.value;
			}
		}

		public int SmallChange
		{
			get { return smallChange; }
			set { smallChange = value; }
		}

		int Length { get { return horizontal ? Width : Height; } }
		int Arrow { get { return Math.Min(horizontal ? Height : Width, Length / 2); } }

		/// <summary>
		/// Start and length of the thumb along the track, from the element's origin.
		/// </summary>
		void GetThumb(out int start, out int length)
		{
			int track = Length - 2 * Arrow;
			length = Math.Min(track, Math.Max(8, (int)((long)track * Length / Math.Max(1, Length + maximum))));
			start = Arrow + (maximum == 0 ? 0 : (int)((long)(track - length) * value / maximum));
		}

		public override void RenderContent(Graphics g, Rectangle r)
		{
			using (SolidBrush b = new SolidBrush(SystemColors.ScrollBar))
				g.FillRectangle(b, r);
			int a = Arrow;
			ButtonState st = Enabled && maximum > 0 ? ButtonState.Normal : ButtonState.Inactive;
			if (a <= 0)
				return;
			if (horizontal)
			{
				ControlPaint.DrawScrollButton(g, r.X, r.Y, a, r.Height, ScrollButton.Left, st);
				ControlPaint.DrawScrollButton(g, r.Right - a, r.Y, a, r.Height, ScrollButton.Right, st);
			}
			else
			{
				ControlPaint.DrawScrollButton(g, r.X, r.Y, r.Width, a, ScrollButton.Up, st);
				ControlPaint.DrawScrollButton(g, r.X, r.Bottom - a, r.Width, a, ScrollButton.Down, st);
			}
			if (st == ButtonState.Inactive)
				return;
			int start, length;
			GetThumb(out start, out length);
			if (horizontal)
				ControlPaint.DrawButton(g, r.X + start, r.Y, length, r.Height, ButtonState.Normal);
			else
				ControlPaint.DrawButton(g, r.X, r.Y + start, r.Width, length, ButtonState.Normal);
		}

		int PositionOf(MouseEventArgs e)
		{
			XView h = HostControl;
			Rectangle b = h == null ? Bounds : h.GetBounds(this);
			return horizontal ? e.X - b.X : e.Y - b.Y;
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			if (!Enabled || e.Button != MouseButtons.Left)
				return;
			int p = PositionOf(e), start, length;
			GetThumb(out start, out length);
			if (p < Arrow)
				Value -= smallChange;
			else if (p >= Length - Arrow)
				Value += smallChange;
			else if (p < start)
				Value -= Math.Max(smallChange, Length);
			else if (p >= start + length)
				Value += Math.Max(smallChange, Length);
			else
				dragOffset = p - start;
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (dragOffset < 0)
				return;
			int start, length;
			GetThumb(out start, out length);
			int track = Length - 2 * Arrow - length;
			if (track > 0)
				Value = (int)((long)(PositionOf(e) - dragOffset - Arrow) * maximum / track);
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			dragOffset = -1;
		}

		public override bool OnMouseWheel(MouseEventArgs e)
		{
			int old = value;
			Value -= Math.Sign(e.Delta) * smallChange * SystemInformation.MouseWheelScrollLines;
			return old != value || base.OnMouseWheel(e);
		}
	}
}

namespace C1.Framework.Html
{
	/// <summary>
	/// Shows markup as plain text with its style: tags are dropped, br and p break lines, entities are decoded.
	/// </summary>
	public class HtmlElement : TextElement
	{
		string html;

		public HtmlElement(Style style, bool rightToLeft) : base(style)
		{
			RightToLeft = rightToLeft;
		}

		public string Html
		{
			get { return html; }
			set
			{
				html = value;
				string s = Regex.Replace(value ?? "", @"\s+", " ");
				s = Regex.Replace(s, @"<\s*(br|/p)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
				Text = System.Net.WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", "")).Trim();
			}
		}

		/// <summary>
		/// Whether the element is joined to its neighbour in the tab (stored only).
		/// </summary>
		public bool Connected { get; set; }

		/// <summary>
		/// Laid out on its own (not placed by a parent), the element takes its natural size.
		/// </summary>
		public override void Layout(Graphics g)
		{
			if (!placing)
			{
				SetFlags(ElementFlags.FixedWidth, false);
				Size s = GetPreferredSize(g);
				Resize(s.Width, s.Height, false);
			}
			base.Layout(g);
		}

		/// <summary>
		/// Sets the width that parents use for it, without measuring again.
		/// </summary>
		public void SetWidth(int width)
		{
			SetFlags(ElementFlags.FixedWidth, true);
			Resize(width, Height, false);
		}
	}
}
