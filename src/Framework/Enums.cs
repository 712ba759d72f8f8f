using System;

namespace C1.Framework
{
	/// <summary>
	/// Placement of content inside an element.
	/// </summary>
	public enum Alignment
	{
		Near,
		Center,
		Far,
		Fill,
		Stretch,
		BaseLine
	}

	/// <summary>
	/// How the background goes from BackColor to BackColor2; the names are also read from theme files.
	/// </summary>
	public enum GradientMode
	{
		None,
		Horizontal,
		Vertical,
		ForwardDiagonal,
		BackwardDiagonal,
		Radial
	}

	/// <summary>
	/// Text orientation: General is horizontal, Normal reads bottom to top, UpsideDown top to bottom.
	/// </summary>
	public enum TextDirection
	{
		General,
		Normal,
		UpsideDown
	}

	/// <summary>
	/// Directions in which the host sizes its root element to the client area.
	/// </summary>
	public enum AutoSizeElement
	{
		None,
		Width,
		Height,
		Both
	}

	/// <summary>
	/// Widths of the four sides of a border, padding or margin.
	/// </summary>
	public struct Thickness
	{
		int left, top, right, bottom;

		public Thickness(int all) : this(all, all, all, all)
		{
		}

		public Thickness(int leftRight, int topBottom) : this(leftRight, topBottom, leftRight, topBottom)
		{
		}

		public Thickness(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public int Left { get { return left; } }
		public int Top { get { return top; } }
		public int Right { get { return right; } }
		public int Bottom { get { return bottom; } }
		public int Width { get { return left + right; } }
		public int Height { get { return top + bottom; } }
	}

	/// <summary>
	/// Radii of the four rounded corners.
	/// </summary>
	public struct Corners
	{
		int topLeft, topRight, bottomLeft, bottomRight;

		public Corners(int topLeft, int topRight, int bottomLeft, int bottomRight)
		{
			this.topLeft = topLeft;
			this.topRight = topRight;
			this.bottomLeft = bottomLeft;
			this.bottomRight = bottomRight;
		}

		public int TopLeft { get { return topLeft; } }
		public int TopRight { get { return topRight; } }
		public int BottomLeft { get { return bottomLeft; } }
		public int BottomRight { get { return bottomRight; } }
		public bool IsEmpty { get { return topLeft == 0 && topRight == 0 && bottomLeft == 0 && bottomRight == 0; } }
	}
}
