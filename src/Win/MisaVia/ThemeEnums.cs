namespace C1.Win.MisaVia
{
	/// <summary>
	/// Predefined looks of the controls; Custom is an editable copy.
	/// </summary>
	public enum VisualStyle
	{
		System,
		Office2007Blue,
		Office2007Silver,
		Office2007Black,
		Office2010Blue,
		Office2010Silver,
		Office2010Black,
		Custom
	}

	/// <summary>
	/// How group headers are drawn.
	/// </summary>
	public enum GroupTabStyle
	{
		FullWidth,
		Edge,
		Office2007,
		Office2016
	}

	/// <summary>
	/// How week tabs of the month view are drawn.
	/// </summary>
	public enum WeekTabStyle
	{
		Office2007,
		Office2016
	}

	/// <summary>
	/// The palette family a <see cref="UI.Palette"/> was made for.
	/// </summary>
	public enum PaletteType
	{
		Office2007,
		Office2010,
		Office2016Colorful,
		Office2016Dark
	}
}
