// Stand-in for the rich tooltip component and its background enum (C1.Win.C1SuperTooltip). The
// text is shown with a plain WinForms ToolTip; the gradient and corner settings are kept but the
// plain tooltip cannot draw them.
using System.ComponentModel;
using System.Windows.Forms;

namespace C1.Win.C1SuperTooltip
{
	/// <summary>
	/// Tooltip background; theme files name the members.
	/// </summary>
	public enum BackgroundGradient
	{
		FromDocumentType,
		Blue
	}

	public class C1SuperTooltip : Component
	{
		private readonly ToolTip _toolTip = new ToolTip { ShowAlways = true };

		public BackgroundGradient BackgroundGradient { get; set; }

		public bool RoundedCorners { get; set; }

		public void SetToolTip(Control control, string text)
		{
			_toolTip.SetToolTip(control, text);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_toolTip.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
