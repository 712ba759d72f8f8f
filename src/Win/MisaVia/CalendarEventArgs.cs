using System;
using System.ComponentModel;
using C1.Framework;

namespace C1.Win.MisaVia
{
	/// <summary>
	/// Data of the C1Calendar.BeforeDayFormat event.
	/// </summary>
	public class BeforeDayFormatEventArgs : EventArgs
	{
		private readonly DateTime _date;
		private Style _style;
		private bool _own;

		internal BeforeDayFormatEventArgs(DateTime date, Style style)
		{
			_date = date;
			_style = style;
		}

		/// <summary>
		/// Gets the day being formatted.
		/// </summary>
		public DateTime Date
		{
			get { return _date; }
		}

		/// <summary>
		/// Gets or sets the style of the day; changes apply to this day only.
		/// </summary>
		public Style Style
		{
			get
			{
				// The theme style is shared by all days, so the first read hands out a copy.
				if (!_own && _style != null)
				{
					_style = _style.Clone();
					_own = true;
				}
				return _style;
			}
			set
			{
				_style = value;
				_own = true;
			}
		}

		internal Style GetStyle()
		{
			return _style;
		}
	}

	/// <summary>
	/// Data of the C1Calendar.BeforeDayTooltipShow event; set Cancel to show no tooltip.
	/// </summary>
	public class BeforeDayTooltipShowEventArgs : CancelEventArgs
	{
		private readonly DateTime _date;

		internal BeforeDayTooltipShowEventArgs(DateTime date, string text)
		{
			_date = date;
			Text = text;
		}

		/// <summary>
		/// Gets the day under the mouse.
		/// </summary>
		public DateTime Date
		{
			get { return _date; }
		}

		/// <summary>
		/// Gets or sets the tooltip text.
		/// </summary>
		public string Text { get; set; }
	}
}
