namespace C1.MisaVia
{
	/// <summary>
	/// Length of a time slot; each value is its number of minutes.
	/// </summary>
	public enum TimeScaleEnum
	{
		FiveMinutes = 5,
		SixMinutes = 6,
		TenMinutes = 10,
		FifteenMinutes = 15,
		TwentyMinutes = 20,
		ThirtyMinutes = 30,
		OneHour = 60,
		TwoHours = 120
	}

	/// <summary>
	/// The week of a month.
	/// </summary>
	public enum WeekOfMonthEnum
	{
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4,
		Last = 5
	}

	/// <summary>
	/// File format for import and export.
	/// </summary>
	public enum FileFormatEnum
	{
		XML,
		iCal
	}
}
