using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Framework
{
	/// <summary>
	/// Container whose children keep their own location; unset sizes follow the content.
	/// </summary>
	public class BasePanel : Element
	{
		public BasePanel()
		{
		}

		public BasePanel(Style style) : base(style)
		{
		}

		protected override void LayoutChildren(Graphics g)
		{
			foreach (Element e in Children)
			{
				if (e.Visible)
					e.SetBounds(g, new Rectangle(e.Location, e.GetPreferredSize(g)));
			}
		}

		internal override Size GetContentSize(Graphics g)
		{
			Size s = Size.Empty;
			foreach (Element e in Children)
			{
				if (e.Visible)
				{
					Size c = e.GetPreferredSize(g);
					s = new Size(Math.Max(s.Width, e.Left + c.Width), Math.Max(s.Height, e.Top + c.Height));
				}
			}
			return s;
		}
	}

	/// <summary>
	/// Docks its children, in the order added, to the sides; Fill children take what is left.
	/// </summary>
	public class DockPanel : BasePanel
	{
		Dictionary<Element, DockStyle> docks = new Dictionary<Element, DockStyle>();

		public void AddChild(Element child, DockStyle dock)
		{
			docks[child] = dock;
			Children.Add(child);
		}

		DockStyle GetDock(Element e)
		{
			DockStyle d;
			docks.TryGetValue(e, out d);
			if (RightToLeft && (d == DockStyle.Left || d == DockStyle.Right))
				d = d == DockStyle.Left ? DockStyle.Right : DockStyle.Left;
			return d;
		}

		protected override void LayoutChildren(Graphics g)
		{
			Rectangle r = ContentBounds;
			foreach (Element e in Children)
			{
				DockStyle d = GetDock(e);
				if (!e.Visible || d == DockStyle.Fill)
					continue;
				Size s = e.GetPreferredSize(g);
				if (d == DockStyle.None)
					e.SetBounds(g, new Rectangle(e.Location, s));
				else if (d == DockStyle.Top || d == DockStyle.Bottom)
				{
					s.Height = Math.Min(s.Height, r.Height);
					e.SetBounds(g, new Rectangle(r.X, d == DockStyle.Top ? r.Y : r.Bottom - s.Height, r.Width, s.Height));
					if (d == DockStyle.Top)
						r.Y += s.Height;
					r.Height -= s.Height;
				}
				else
				{
					s.Width = Math.Min(s.Width, r.Width);
					e.SetBounds(g, new Rectangle(d == DockStyle.Left ? r.X : r.Right - s.Width, r.Y, s.Width, r.Height));
					if (d == DockStyle.Left)
						r.X += s.Width;
					r.Width -= s.Width;
				}
			}
			foreach (Element e in Children)
			{
				if (e.Visible && GetDock(e) == DockStyle.Fill)
					e.SetBounds(g, r);
			}
		}

		internal override Size GetContentSize(Graphics g)
		{
			int sideW = 0, sideH = 0, w = 0, h = 0;
			foreach (Element e in Children)
			{
				if (!e.Visible)
					continue;
				Size s = e.GetPreferredSize(g);
				DockStyle d = GetDock(e);
				if (d == DockStyle.Top || d == DockStyle.Bottom)
				{
					sideH += s.Height;
					w = Math.Max(w, s.Width);
				}
				else if (d == DockStyle.Left || d == DockStyle.Right)
				{
					sideW += s.Width;
					h = Math.Max(h, s.Height);
				}
				else
				{
					w = Math.Max(w, s.Width);
					h = Math.Max(h, s.Height);
				}
			}
			return new Size(sideW + w, sideH + h);
		}
	}

	/// <summary>
	/// Shows one content element through its content area, offset by ScrollPosition.
	/// </summary>
	public class ScrollablePanel : BasePanel
	{
		Element content;
		Point scrollPosition;

		public event EventHandler ScrollPositionChanged;

		public Element ContentElement
		{
			get { return content; }
			set
			{
				if (content != null)
					Children.Remove(content);
				content = value;
				if (value != null)
					Children.Add(value);
			}
		}

		internal override Point ChildOffset
		{
			get { return scrollPosition; }
		}

		internal override Rectangle ChildClip
		{
			get { return ContentBounds; }
		}

		/// <summary>
		/// Offset of the content (zero or negative), kept inside the content's overflow once it has a size.
		/// </summary>
		public Point ScrollPosition
		{
			get { return scrollPosition; }
			set
			{
				if (content != null && content.Width > 0 && content.Height > 0)
				{
					Rectangle v = ContentBounds;
					value.X = Math.Max(Math.Min(0, v.Width - content.Width), Math.Min(0, value.X));
					value.Y = Math.Max(Math.Min(0, v.Height - content.Height), Math.Min(0, value.Y));
				}
				if (value != scrollPosition)
				{
					scrollPosition = value;
					Invalidate();
					if (ScrollPositionChanged != null)
						ScrollPositionChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The content takes its fixed or natural size, at least the view.
		/// </summary>
		protected override void LayoutChildren(Graphics g)
		{
			if (content == null)
				return;
			Rectangle v = ContentBounds;
			Size s = content.GetPreferredSize(g);
			if (!content.Has(ElementFlags.FixedWidth))
				s.Width = Math.Max(s.Width, v.Width);
			if (!content.Has(ElementFlags.FixedHeight))
				s.Height = Math.Max(s.Height, v.Height);
			content.SetBounds(g, new Rectangle(v.Location, s));
			ScrollPosition = scrollPosition;
		}

		/// <summary>
		/// Scrolls as little as needed to show a descendant of the content.
		/// </summary>
		public void ScrollIntoView(Element element)
		{
			if (content == null)
				return;
			Rectangle r = element == content ? new Rectangle(Point.Empty, content.Size) : element.GetBounds(content);
			Rectangle v = ContentBounds;
			Point p = scrollPosition;
			p.X = Math.Max(-r.Left, Math.Min(p.X, v.Width - r.Right));
			p.Y = Math.Max(-r.Top, Math.Min(p.Y, v.Height - r.Bottom));
			ScrollPosition = p;
		}

		/// <summary>
		/// Scrolls by wheel lines, vertically when the content is taller than the view, else across.
		/// </summary>
		public override bool OnMouseWheel(MouseEventArgs e)
		{
			Point old = scrollPosition;
			if (content != null)
			{
				int step = e.Delta / 120 * SystemInformation.MouseWheelScrollLines * GetFont().Height;
				if (content.Height > ContentBounds.Height)
					ScrollPosition = new Point(old.X, old.Y + step);
				else
					ScrollPosition = new Point(old.X + step, old.Y);
			}
			return old != scrollPosition || base.OnMouseWheel(e);
		}
	}

	/// <summary>
	/// A row of a GridPanel; the elements of its cells are its children.
	/// </summary>
	public class GridRow : Element
	{
		internal GridRow(GridPanel grid)
		{
			parent = grid;
			Height = -1;
		}

		protected override void LayoutChildren(Graphics g)
		{
		}
	}

	/// <summary>
	/// A column of a GridPanel.
	/// </summary>
	public class GridColumn : Element
	{
		internal GridColumn(GridPanel grid)
		{
			parent = grid;
			Width = -1;
		}
	}

	/// <summary>
	/// One cell of a GridPanel.
	/// </summary>
	public class GridCell
	{
		GridRow row;
		Element element;

		internal GridCell(GridRow row)
		{
			this.row = row;
		}

		/// <summary>
		/// Element shown in the cell; its Parent is the cell's row.
		/// </summary>
		public Element Element
		{
			get { return element; }
			set
			{
				if (element != null)
					row.Children.Remove(element);
				element = value;
				if (value != null)
					row.Children.Add(value);
				row.SetDirty(true);
			}
		}
	}

	public class GridRowCollection : ReadOnlyCollection<GridRow>
	{
		internal GridRowCollection(IList<GridRow> list) : base(list)
		{
		}
	}

	public class GridColumnCollection : ReadOnlyCollection<GridColumn>
	{
		internal GridColumnCollection(IList<GridColumn> list) : base(list)
		{
		}
	}

	/// <summary>
	/// Grid of rows and columns with fixed sizes, or auto sizes (-1) taken from the cells; hidden ones take no space.
	/// </summary>
	public class GridPanel : BasePanel
	{
		GridRow[] rows;
		GridColumn[] columns;
		GridCell[,] cells;
		GridRowCollection rowCollection;
		GridColumnCollection columnCollection;

		public GridPanel(int rows, int columns) : this(null, rows, columns)
		{
		}

		public GridPanel(Style style, int rows, int columns) : base(style)
		{
			this.rows = new GridRow[rows];
			this.columns = new GridColumn[columns];
			cells = new GridCell[rows, columns];
			for (int c = 0; c < columns; c++)
				this.columns[c] = new GridColumn(this);
			for (int r = 0; r < rows; r++)
			{
				this.rows[r] = new GridRow(this);
				for (int c = 0; c < columns; c++)
					cells[r, c] = new GridCell(this.rows[r]);
			}
			rowCollection = new GridRowCollection(this.rows);
			columnCollection = new GridColumnCollection(this.columns);
		}

		public GridCell this[int row, int column]
		{
			get { return cells[row, column]; }
		}

		public GridRowCollection Rows
		{
			get { return rowCollection; }
		}

		public GridColumnCollection Columns
		{
			get { return columnCollection; }
		}

		internal override IList GetVisuals()
		{
			ArrayList v = new ArrayList(rows);
			v.AddRange(Children);
			return v;
		}

		/// <summary>
		/// Works out the size of every row and column; returns the total.
		/// </summary>
		Size MeasureTracks(Graphics g)
		{
			int[] w = new int[columns.Length], h = new int[rows.Length];
			for (int r = 0; r < rows.Length; r++)
			{
				for (int c = 0; c < columns.Length; c++)
				{
					Element e = cells[r, c].Element;
					if (e == null || !e.Visible)
						continue;
					Size s = e.GetPreferredSize(g);
					w[c] = Math.Max(w[c], s.Width);
					h[r] = Math.Max(h[r], s.Height);
				}
			}
			Size total = Size.Empty;
			for (int c = 0; c < columns.Length; c++)
			{
				GridColumn col = columns[c];
				int width = !col.Visible ? 0 : col.Has(ElementFlags.FixedWidth) ? col.Width : w[c];
				col.Resize(width, col.Height, false);
				total.Width += width;
			}
			for (int r = 0; r < rows.Length; r++)
			{
				GridRow row = rows[r];
				int height = !row.Visible ? 0 : row.Has(ElementFlags.FixedHeight) ? row.Height : h[r];
				row.Resize(row.Width, height, false);
				total.Height += height;
			}
			return total;
		}

		/// <summary>
		/// Places rows and columns (mirrored right to left when RightToLeft), then the cell elements in them.
		/// </summary>
		protected override void LayoutChildren(Graphics g)
		{
			Size total = MeasureTracks(g);
			Rectangle b = ContentBounds;
			int x = RightToLeft ? b.X + Math.Max(b.Width, total.Width) : b.X;
			foreach (GridColumn col in columns)
			{
				if (RightToLeft)
					x -= col.Width;
				col.Location = new Point(x, b.Y);
				col.Resize(col.Width, total.Height, false);
				if (!RightToLeft)
					x += col.Width;
			}
			int y = b.Y;
			for (int r = 0; r < rows.Length; r++)
			{
				GridRow row = rows[r];
				row.Location = new Point(0, y);
				row.Resize(Math.Max(Width, b.X + total.Width), row.Height, false);
				y += row.Height;
				for (int c = 0; c < columns.Length; c++)
				{
					Element e = cells[r, c].Element;
					if (e != null && e.Visible)
						e.SetBounds(g, new Rectangle(columns[c].Left, 0, columns[c].Width, row.Height));
				}
				row.Layout(g);
			}
			foreach (GridColumn col in columns)
				col.Layout(g);
			base.LayoutChildren(g);
		}

		internal override Size GetContentSize(Graphics g)
		{
			Size t = MeasureTracks(g), s = base.GetContentSize(g);
			return new Size(Math.Max(t.Width, s.Width), Math.Max(t.Height, s.Height));
		}
	}
}
