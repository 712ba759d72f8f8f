using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using C1.Framework;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// Format and colour helpers of the views.
	/// </summary>
	internal static class Utils
	{
		/// <summary>
		/// Turns a standard time format ("t", "T") into the culture's pattern; custom patterns stay.
		/// </summary>
		internal static string ParseTimeFormatIntoTimePattern(string format, CultureInfo culture)
		{
			DateTimeFormatInfo f = culture.DateTimeFormat;
			if (string.IsNullOrEmpty(format) || format == "t")
				return f.ShortTimePattern;
			if (format == "T")
				return f.LongTimePattern;
			return format.Length == 1 ? "%" + format : format;
		}

		/// <summary>
		/// Turns a standard date format into the culture's pattern; custom patterns stay.
		/// </summary>
		internal static string ParseDateFormatIntoDatePattern(string format, CultureInfo culture)
		{
			DateTimeFormatInfo f = culture.DateTimeFormat;
			switch (format)
			{
				case null:
				case "":
				case "d": return f.ShortDatePattern;
				case "D": return f.LongDatePattern;
				case "m":
				case "M": return f.MonthDayPattern;
				case "y":
				case "Y": return f.YearMonthPattern;
			}
			return format.Length == 1 ? "%" + format : format;
		}

		/// <summary>
		/// Gets the character a theme string denotes, or null for an empty one.
		/// </summary>
		internal static char? GetCharFromString(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;
			return value[0];
		}

		internal static bool IsEmptyColor(Color color)
		{
			return color.IsEmpty;
		}
	}

	/// <summary>
	/// A grid of cells.
	/// </summary>
	internal class GridTable : GridPanel
	{
		internal GridTable(int rows, int columns)
			: base(rows, columns)
		{
		}

		/// <summary>
		/// Rows and columns share the table's content area evenly; the last takes the remainder.
		/// </summary>
		protected override void LayoutChildren(Graphics g)
		{
			Rectangle b = ContentBounds;
			List<Element> cols = new List<Element>(), rows = new List<Element>();
			foreach (GridColumn c in Columns)
				if (c.Visible)
					cols.Add(c);
			foreach (GridRow r in Rows)
				if (r.Visible)
					rows.Add(r);
			for (int i = 0; i < cols.Count; i++)
				cols[i].Width = i < cols.Count - 1 ? b.Width / cols.Count : b.Width - b.Width / cols.Count * (cols.Count - 1);
			for (int i = 0; i < rows.Count; i++)
				rows[i].Height = i < rows.Count - 1 ? b.Height / rows.Count : b.Height - b.Height / rows.Count * (rows.Count - 1);
			base.LayoutChildren(g);
		}
	}
}
