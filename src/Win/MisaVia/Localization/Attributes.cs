using System;
using System.ComponentModel;

namespace C1.Win.MisaVia.Localization
{
	/// <summary>
	/// Description shown by the property grid; the key names the member it describes.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class C1DescriptionAttribute : DescriptionAttribute
	{
		public C1DescriptionAttribute(string key, string defaultDescription)
			: base(defaultDescription)
		{
		}
	}

	/// <summary>
	/// Category under which the property grid lists a member.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class C1CategoryAttribute : CategoryAttribute
	{
		public C1CategoryAttribute(string category)
			: base(category)
		{
		}
	}
}
