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

	/// <summary>
	/// Importance of an appointment.
	/// </summary>
	public enum ImportanceEnum
	{
		Low,
		Normal,
		High
	}

	/// <summary>
	/// The part an appointment plays in a recurring series.
	/// </summary>
	public enum RecurrenceStateEnum
	{
		NotRecurring,
		Master,
		Occurrence,
		Exception,
		Removed
	}

	/// <summary>
	/// Kind of a busy status.
	/// </summary>
	public enum StatusTypeEnum
	{
		Free,
		Tentative,
		Busy,
		OutOfOffice,
		Custom
	}

	/// <summary>
	/// How a recurrence pattern repeats.
	/// </summary>
	public enum RecurrenceTypeEnum
	{
		Daily,
		Weekly,
		Monthly,
		MonthlyNth,
		Yearly,
		YearlyNth
	}

	/// <summary>
	/// Days of the week as flags; each value is 1 shifted by the DayOfWeek number.
	/// </summary>
	[System.Flags]
	public enum WeekDaysEnum
	{
		None = 0,
		Sunday = 1,
		Monday = 2,
		Tuesday = 4,
		Wednesday = 8,
		Thursday = 16,
		Friday = 32,
		Saturday = 64
	}
}
