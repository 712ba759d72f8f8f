// Stand-ins for the design-time types named in attributes and the design-mode check
// (C1.Win.MisaVia.Design, C1.Win.Design.DesignUtil). The designer host is not part of this build,
// so the designer and editor are the plain System.Design bases.
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace C1.Win.MisaVia.Design
{
	public class C1CalendarDesigner : ControlDesigner
	{
	}

	public class BaseThemeEditor : UITypeEditor
	{
	}
}

namespace C1.Win.Design
{
	public static class DesignUtil
	{
		public static bool IsInDesignMode()
		{
			return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
		}
	}
}
