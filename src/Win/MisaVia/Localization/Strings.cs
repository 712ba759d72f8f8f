using System.Globalization;
using System.Resources;

namespace C1.Win.MisaVia.Localization.Strings
{
	/// <summary>
	/// A group of localized strings in Strings.resx, found by key and culture.
	/// </summary>
	public class StringTable
	{
		private static readonly ResourceManager _resources =
			new ResourceManager("C1.Win.MisaVia.Localization.Strings", typeof(StringTable).Assembly);
		private readonly string _group;

		internal StringTable(string group)
		{
			_group = group;
		}

		/// <summary>
		/// Gets the string for the key in the culture; the key itself when there is none.
		/// </summary>
		public string this[string key, CultureInfo culture]
		{
			get { return _resources.GetString(_group + "." + key, culture) ?? key; }
		}

		protected string Get(string key)
		{
			return this[key, CultureInfo.CurrentUICulture];
		}
	}

	/// <summary>
	/// Exception messages.
	/// </summary>
	public class ExceptionStrings : StringTable
	{
		internal ExceptionStrings() : base("Exceptions")
		{
		}

		public string ValueLessThan1 { get { return Get("ValueLessThan1"); } }
	}

	/// <summary>
	/// Strings of the MisaVia components.
	/// </summary>
	public static class MisaVia
	{
		private static readonly StringTable _strings = new StringTable("Strings");

		public static readonly ExceptionStrings Exceptions = new ExceptionStrings();
		public static readonly StringTable MiscStrings = new StringTable("MiscStrings");

		public static class Strings
		{
			public static string Item(string key, CultureInfo culture)
			{
				return _strings[key, culture];
			}
		}
	}

	/// <summary>
	/// Durations as text; NHours and NMinutes take the count as argument 0.
	/// </summary>
	public static class TimeSpanStrings
	{
		private static readonly StringTable _strings = new StringTable("TimeSpan");

		public static string OneHour { get { return _strings["OneHour", CultureInfo.CurrentUICulture]; } }
		public static string NHours { get { return _strings["NHours", CultureInfo.CurrentUICulture]; } }
		public static string NMinutes { get { return _strings["NMinutes", CultureInfo.CurrentUICulture]; } }
	}
}
