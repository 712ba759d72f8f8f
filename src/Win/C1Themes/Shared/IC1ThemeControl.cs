namespace C1.Win.C1Themes.Shared
{
	/// <summary>
	/// A control that takes its look from the application theme.
	/// </summary>
	public interface IC1ThemeControl
	{
		/// <summary>
		/// Called with the new application theme, or null when there is none.
		/// </summary>
		void ThemeChanged(object newTheme);
	}
}
