// Stand-in for the maker's licence check (C1.Util.Licensing.ProviderInfo). No licence key exists
// in this build, so the check always refuses: its result carries no licence.
using System;

namespace C1.Util.Licensing
{
	public sealed class ProviderInfo
	{
		private ProviderInfo()
		{
		}

		/// <summary>
		/// Returns the unlicensed result for the type.
		/// </summary>
		public static object Validate(Type type, object instance)
		{
			return new ProviderInfo();
		}
	}
}
