/*
 * Converts TimeScaleEnum values to and from the localized slot-length labels shown in the
 * designer. Both directions build the same lowercased strings from the TimeSpanStrings resources,
 * formatting the hours pattern with 2 and the minutes pattern with 5, 6, 10, 15, 20 or 30, so a
 * displayed label parses back to the member it came from.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using C1.Win.MisaVia.Localization;
using C1.Win.MisaVia.Localization.Strings;
using C1.Localization;
using SmartAssembly.Attributes;
using System.Drawing.Design;

namespace C1.MisaVia
{
	/// <summary>
	/// Time scale enum converter for usage in Designer.
	/// </summary>
	[DoNotObfuscateType]
	internal class TimeScaleEnumConverter : EnumConverter
	{
		#region Constructors

		public TimeScaleEnumConverter() : base(typeof(TimeScaleEnum))
		{
		}

		#endregion

		#region Overrides

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string strValue = value as string;
			if (strValue != null)
			{
				// Trims and lowercases the input and compares it with the lowercased resource
				// texts, so case and surrounding spaces do not matter.
				strValue = strValue.Trim().ToLower();
				string strOneHour = TimeSpanStrings.OneHour.ToLower();
				string strNHours = TimeSpanStrings.NHours.ToLower();
				string strMinutes = TimeSpanStrings.NMinutes.ToLower();
				if (strOneHour == strValue)
				{
					return TimeScaleEnum.OneHour;
				}
				if (string.Format(strNHours, 2) == strValue)
				{
					return TimeScaleEnum.TwoHours;
				}
				if (string.Format(strMinutes, 5) == strValue)
				{
					return TimeScaleEnum.FiveMinutes;
				}
				if (string.Format(strMinutes, 6) == strValue)
				{
					return TimeScaleEnum.SixMinutes;
				}
				if (string.Format(strMinutes, 10) == strValue)
				{
					return TimeScaleEnum.TenMinutes;
				}
				if (string.Format(strMinutes, 15) == strValue)
				{
					return TimeScaleEnum.FifteenMinutes;
				}
				if (string.Format(strMinutes, 20) == strValue)
				{
					return TimeScaleEnum.TwentyMinutes;
				}
				if (string.Format(strMinutes, 30) == strValue)
				{
					return TimeScaleEnum.ThirtyMinutes;
				}
			}

			// Non-string input, or text matching none of the labels, goes to EnumConverter, which
			// accepts member names and rejects other text with FormatException.
			return base.ConvertFrom(context, culture, value);			
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only the eight members handled below get localized labels. Other values and
			// destination types fall through to the base converter.
			if (destinationType == typeof(string) && value is TimeScaleEnum)
			{
				string strOneHour = TimeSpanStrings.OneHour.ToLower();
				string strNHours = TimeSpanStrings.NHours.ToLower();
				string strMinutes = TimeSpanStrings.NMinutes.ToLower();
				switch ((TimeScaleEnum)value)
				{
					case TimeScaleEnum.OneHour:
						return strOneHour;
					case TimeScaleEnum.TwoHours:
						return string.Format(strNHours, 2);
					case TimeScaleEnum.FiveMinutes:
						return string.Format(strMinutes, 5);
					case TimeScaleEnum.SixMinutes:
						return string.Format(strMinutes, 6);
					case TimeScaleEnum.TenMinutes:
						return string.Format(strMinutes, 10);
					case TimeScaleEnum.FifteenMinutes:
						return string.Format(strMinutes, 15);
					case TimeScaleEnum.TwentyMinutes:
						return string.Format(strMinutes, 20);
					case TimeScaleEnum.ThirtyMinutes:
						return string.Format(strMinutes, 30);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		#endregion
	}
}
