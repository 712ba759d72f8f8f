using System.Windows.Forms;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// Presents an single group in a MisaVia control.
	/// </summary>
	internal class GroupTab : C1.Framework.GridPanel
	{
		/**
		 * Fields
		 */
		/// <summary>
		/// gets the associated scheduler.
		/// </summary>
		private MisaVia scheduler;
		private ScheduleGroupItem group;

		private GroupTabArrow arrow;
		private C1.Framework.Html.HtmlElement htmlElement;
 
		/**
		 * C'tor.
		 */
		///<summary>
		/// Initializes a new instance of the <see cref="GroupTab"></see> class.
		///</summary>
		///<param name="strHtml">Group HTML</param>
		///<param name="obGroup">Associated group</param>
		///<param name="obStyle">Cell style</param>
		///<param name="obDefaultStyle">Default style</param>
		internal GroupTab(string strHtml, ScheduleGroupItem obGroup, C1.Framework.Style obStyle, C1.Framework.Style obDefaultStyle):this(strHtml, obGroup, obStyle, obDefaultStyle, GroupTabStyle.FullWidth)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupTab"></see> class.
		/// </summary>
		/// <param name="strHtml">Group HTML</param>
		/// <param name="obGroup">Associated group</param>
		/// <param name="obStyle">Cell style</param>
		/// <param name="obDefaultStyle">Default style</param>
		/// <param name="eGroupTabStyle">The style of the tab for the group</param>
		internal GroupTab(string strHtml, ScheduleGroupItem obGroup, C1.Framework.Style obStyle, C1.Framework.Style obDefaultStyle, GroupTabStyle eGroupTabStyle)
			: base(1, 2)
		{
			// Init
			HitTestable = true;
			group = obGroup;
			scheduler = this.group.Scheduler;

			RightToLeft = scheduler.RightToLeft == System.Windows.Forms.RightToLeft.Yes;

			Style = new C1.Framework.Style();
			Style.BackColor = obDefaultStyle.BackColor;

			// Define style
			C1.Framework.Style obCellStyle = obStyle.Clone();
			// Only the Office2007 and Office2016 tab styles get the arrow in the second column;
			// others collapse it to zero width.
			if (eGroupTabStyle == GroupTabStyle.Office2007 || eGroupTabStyle == GroupTabStyle.Office2016)
			{
				this.arrow = new GroupTabArrow(obStyle.Clone(), this.RightToLeft);
				this[0, 1].Element = arrow;
				htmlElement = new C1.Framework.Html.HtmlElement(obCellStyle, RightToLeft);
			}
			else
			{
				htmlElement = new C1.Framework.Html.HtmlElement(obCellStyle, false);
				Columns[1].Width = 0;
			}
			htmlElement.Connected = true;
			htmlElement.Html = strHtml;

			// Create border
			this[0, 0].Element = htmlElement;

			UpdateSelection();
		}

		public override void Layout(System.Drawing.Graphics g)
		{
			if (Width > 0)
			{
				// Layout the first column
				if (this.arrow == null)
				{
					Columns[0].Width = Width;
				}
				else
				{
					this.Columns[0].Width = -1;
					this.htmlElement.Layout(g);
					// Base size
					this.htmlElement.SetWidth(System.Math.Min(this.htmlElement.Width + 12, this.Width - 1));
					Columns[1].Width = Width - this.htmlElement.Width;
				}
			}
			if (Height > 0 && (scheduler.ViewType == ScheduleViewEnum.TimeLineView))
			{
				htmlElement.Height = Height;	
			}
			base.Layout(g);
		}

		/**
		 * Methods.
		 */
		/// <summary>
        /// Sets the element with the appropriate style.
        /// </summary>
		internal void UpdateSelection()
		{
			// Change style
			bool blnDirty = (htmlElement.IsHot != group.IsSelected);
			htmlElement.IsHot = group.IsSelected;
			if (this.arrow != null)
			{
				arrow.IsHot = group.IsSelected;
			}

			// Sets
			if (blnDirty)
			{
				SetDirty(true);
			}
		}
	}
}
