/*
 * Converts between DayOfWeek values and the full day names of a culture, using the current culture
 * when none is given, and leaves anything else to the enum converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace C1.Localization
{
	/// <summary>
	/// Shows a DayOfWeek as the culture's day name and reads the name back.
	/// </summary>
	public class DayOfWeekConverter : EnumConverter
	{
		public DayOfWeekConverter() : base(typeof(DayOfWeek))
		{
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string name = value as string;
			if (name != null)
			{
				DateTimeFormatInfo dtf = (culture ?? CultureInfo.CurrentCulture).DateTimeFormat;
				name = name.Trim();
				// Tries all seven days against the trimmed text, ignoring case, so " monday "
				// matches Monday under an English culture.
				for (DayOfWeek day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
				{
					if (string.Compare(dtf.GetDayName(day), name, true, culture ?? CultureInfo.CurrentCulture) == 0)
						return day;
				}
			}
			// Non-string values and names that match no day go to EnumConverter.
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is DayOfWeek)
				return (culture ?? CultureInfo.CurrentCulture).DateTimeFormat.GetDayName((DayOfWeek)value);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
