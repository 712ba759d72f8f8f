namespace C1.Win.MisaVia
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using C1.Win.MisaVia.Localization;
	using C1.MisaVia;
	using C1.Framework;
	using C1.Win.MisaVia.UI;
	using System.Xml.Serialization;
	using Microsoft.Win32;
	/// <summary>
	/// Displays a fully-functional Outlook-style calendar.
	/// </summary>
	[ToolboxItem(true)]
	[LicenseProvider(typeof(LicenseProvider))]
	[Designer(typeof(C1.Win.MisaVia.Design.C1CalendarDesigner))]
	[ToolboxBitmap(typeof(C1Calendar), "C1Calendar.png")]
	[C1Description("C1Calendar", "Represents a fully-functional Outlook-style calendar.")]
	public class C1Calendar : XView, ISupportInitialize
		, C1.Win.C1Themes.Shared.IC1ThemeControl
	{
		private Font _ambientalFont;
		//
		internal static int MaxSelectionLimit = 70;
		//
		private static Size _defaultSize = new System.Drawing.Size(200, 180);
		private MisaVia _schedule;
		private CalendarElement _calendarControl;
		private AmbientValue<VisualStyle> _visualStyle;
		private static object k_licInfo;
		internal bool initialized;
		private bool _onMouseUpChanged;
		private bool onTimeChanging;
		private bool _allowVisualStylePropertyUpdate;
		private int _maxSelectionCount = MaxSelectionLimit;
		private int _dropDownMonthCount = 9;

		/// <summary>
		/// Occurs when selected days are changed.
		/// </summary>
		[C1Category("Selection")]
		[C1Description("SelectionChanged", "Fired when the range of selected days is changed.")]
		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
		/// <summary>
		/// Occurs before the day's tooltip is shown.
		/// </summary>
		[C1Description("BeforeDayTooltipShow", "Fired before the day tooltip is shown.")]
		[C1Category("UI")]
		public event EventHandler<BeforeDayTooltipShowEventArgs> BeforeDayTooltipShow;
		internal void RaiseBeforeDayTooltipShow(BeforeDayTooltipShowEventArgs e)
		{
			EventHandler<BeforeDayTooltipShowEventArgs> handler = BeforeDayTooltipShow;
			if (handler != null)
				handler(this, e);
		}
		/// <summary>
		/// Occurs before the day's content is formatted.
		/// </summary>
		[C1Description("BeforeDayFormat", "Fired before the day is formatted.")]
		[C1Category("UI")]
		public event EventHandler<BeforeDayFormatEventArgs> BeforeDayFormat;
		internal void RaiseBeforeDayFormat(BeforeDayFormatEventArgs e)
		{
			EventHandler<BeforeDayFormatEventArgs> handler = BeforeDayFormat;
			if (handler != null)
				handler(this, e);
		}
		/// <summary>
		/// Occurs when the display range returned by GetDisplayRange method is changed. 
		/// </summary>
		[C1Description("DisplayRangeChanged", "Occurs when display range changed.")]
		[C1Category("UI")]
		public event DateRangeEventHandler DisplayRangeChanged;
		internal void RaiseDisplayRangeChanged(DateRangeEventArgs e)
		{
			var handler = DisplayRangeChanged;
			if (handler != null)
				handler(this, e);
		}
		/// <summary>
		/// Initializes the new instance of the <see cref="C1Calendar"/> class.
		/// </summary>
		public C1Calendar()
		{
			// Licence validation runs once per process; the lock serializes the first call, though
			// two threads may both pass the null check.
			if (k_licInfo == null)
			{
				lock (typeof(C1Calendar))
				{
					k_licInfo = C1.Util.Licensing.ProviderInfo.Validate(typeof(C1Calendar), this);
				}
			}
			Init();
		}

		private void Init()
		{
			base.BorderStyle = BorderStyle.None;
			AutoSizeElement = AutoSizeElement.Both;
			ShowToolTips = true;
			_visualStyle = new AmbientValue<VisualStyle>(this, "VisualStyle", VisualStyle.System);
			_calendarControl = new CalendarElement(CalendarTheme.System, this);
			ResetVisualStyleCore(_visualStyle.Get());
			_calendarControl.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(calendarControl_SelectionChanged);
			Element = _calendarControl;
			Element.SetDirty(true);
			ScrollBars = ScrollBars.None;
			// A static SystemEvents handler keeps a reference to this control, so Dispose must
			// remove it.
			SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
			OnScheduleChanged();
			_ambientalFont = Font;
			// Set last so Refresh calls made during Init are skipped until setup is complete.
			initialized = true;
		}
		private void ownerTheme_ThemeChanged(object sender, PropertyChangedEventArgs e)
		{
			// Keeps VisualStyle in sync when the theme object changes its own style.
			if (VisualStyle != _calendarControl.Theme.VisualStyle)
			{
				_visualStyle.Set(_calendarControl.Theme.VisualStyle);
			}
			InitThemeProps();
			Refresh();
		}
		/// <summary>
		/// Initializes thems props.
		/// Need to be called when change Theme object.
		/// </summary>
		private void InitThemeProps()
		{
			// InnerTooltip
			InnerTooltip.BackgroundGradient = 
				_calendarControl.Theme.ToolTipBackgroundGradient;
			InnerTooltip.RoundedCorners = _calendarControl.Theme.ToolTipRoundedCorners;
		}
		/// <summary>
		/// Gets or sets a <see cref="MisaVia"/> object to be used to link C1Calendar control to MisaVia control.
		/// </summary>
		/// <value>The reference to the <see cref="MisaVia"/> control associated with the <see cref="C1Calendar"/> control.</value>
		/// <remarks>
		/// Use the <b>Schedule</b> property to link a C1Calendar control to a MisaVia control. When you assign 
		/// a MisaVia control to the <b>Schedule</b> property, the C1Calendar control, among other things, 
		/// updates the selection and displays bolded the dates as in the specified MisaVia control.
		/// Use the <see cref="CalendarInfo"/> property to control the general behavior and appearance of the C1Calendar itself.
		/// Use the <see cref="Theme"/> property to control the calendar appearance.
		/// </remarks>
		[C1Description("Calendar.Schedule", "The reference to the MisaVia control associated with the C1Calendar control.")]
		[C1Category("Behavior")]
		[DefaultValue((string)null)]
		public MisaVia Schedule
		{
			get
			{
				return _schedule;
			}
			set
			{
				// Assigning the same schedule again is a no-op, so handlers are never attached
				// twice.
				if (_schedule == value)
					return;
				// Handlers on the old schedule and on CalendarInfo are removed before the switch
				// and reattached by OnScheduleChanged, so each pair stays balanced.
				OnScheduleChanging();
				if (_schedule != null)
					_calendarControl.SetCalendarInfo(null);
				_calendarControl.BoldedDates.Clear();
				_schedule = value;
				if (_schedule != null)
				{
					_calendarControl.SetCalendarInfo(_schedule.CalendarInfo);
					_calendarControl.SetBoldedDates(_schedule.BoldedDates.Items);
					// The calendar takes its initial selection from the newly linked schedule.
					this.SelectedDates = _schedule.SelectedDates;
					Refresh();
				}
				OnScheduleChanged();
			}
		}
		/// <summary>
		/// Gets the <see cref="C1.MisaVia.CalendarInfo"/> object.
		/// </summary>
		/// <remarks>
		/// Use the <b>CalendarInfo</b> object to control the general behavior and appearance of the C1Calendar.
		/// </remarks>
		[C1Description("CalendarInfo", "The CalendarInfo object.")]
		[C1Category("Behavior")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public CalendarInfo CalendarInfo
		{
			get { return _calendarControl.CalendarInfo; }
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected internal bool ShouldSerializeCalendarInfo()
		{
			// CalendarInfo is persisted only while unlinked; when linked it comes from the
			// schedule.
			return _schedule == null;
		}
		/// <summary>
		/// Gets or sets a value indicating whether navigation buttons are displayed in the month header.
		/// </summary>
		/// <value>
		/// <b>true</b> if the navigation buttons are displayed; otherwise, <b>false</b>.</value>
		/// <remarks>
		/// This property determines whether the control displays navigation buttons in the month view header.
		/// </remarks>
		[C1Description("Calendar.ShowNavigationButtons", "Indicates whether control displays navigation buttons in the month header.")]
		[C1Category("Behavior")]
		[DefaultValue(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowNavigationButtons
		{
			get { return _calendarControl.ShowNavigationButtons; }
			set { _calendarControl.SetShowNavigationButtons(value); }
		}
		/// <summary>
		/// Gets or sets a value indicating whether to display the week numbers to the left of each row of days in the control.
		/// </summary>
		/// <value>
		/// <b>true</b> if the week numbers are displayed; otherwise, <b>false</b>.</value>
		/// <remarks>
		/// This property determines whether the control displays the week numbers to the left of each row of days in the calendar.
		/// </remarks>
		[C1Description("Calendar.ShowWeekNumbers", "Indicates whether control displays week numbers to the left of each row of days.")]
		[C1Category("Behavior")]
		[DefaultValue(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowWeekNumbers
		{
			get { return _calendarControl.ShowWeekNumbers; }
			set { _calendarControl.SetShowWeekNumbers(value); }
		}
		/// <summary>
		/// Gets or sets the maximum number of days that can be selected in the control.
		/// </summary>
		/// <value>The maximum number of days that can be selected in the control at one time.</value>
		/// <remarks>
		/// Use this property to specify the maximum number of days a user can select in the displayed calendar. For example, 
		/// a value of 42 specifies that the user can select up to 42 days from a single view. 
		/// While the control is linked to a MisaVia control, the value is limited.
		/// </remarks>
		[C1Description("Calendar.MaxSelectionCount", "Gets or sets the maximum number of days that can be selected in the control.")]
		[C1Category("Behavior")]
		[DefaultValue(70)]
		public int MaxSelectionCount
		{
			// When linked to a schedule the effective limit is capped at MaxSelectionLimit (70)
			// even if a larger value was stored; the stored value is kept and applies again once
			// unlinked.
			get { return (Schedule != null) ? Math.Min(_maxSelectionCount, MaxSelectionLimit) : _maxSelectionCount; }
			set
			{
				// Values below 1 are rejected rather than clamped, unlike DropDownMonthCount,
				// which clamps to 1..12.
				if (value < 1)
					throw new ArgumentException(Localization.Strings.MisaVia.Exceptions.ValueLessThan1);
				if (_maxSelectionCount != value)
				{
					_maxSelectionCount = value;
					Refresh();
				}
			}
		}
		/// <summary>
		/// Gets or sets the number of items in dropdown month/year selectors.
		/// </summary>
		/// <value>
		/// The number of items in dropdown month/year selectors.
		/// </value>
		[C1Category("Behavior")]
		[C1Description("Calendar.DropDownMonthCount", "Gets or sets the number of items in dropdown month/year selectors.")]
		[DefaultValue(9)]
		public int DropDownMonthCount
		{
			get { return _dropDownMonthCount; }
			set
			{
				// Out-of-range values are clamped silently, for example 0 becomes 1 and 20 becomes
				// 12.
				if (value < 1)
					value = 1;
				if (value > 12)
					value = 12;
				if (_dropDownMonthCount != value)
				{
					_dropDownMonthCount = value;
					Refresh();
				}
			}
		}
		/// <summary>
		/// Gets or sets the maximum number of months to display in control.
		/// </summary>
		/// <value>The maximum number of months to display in the control.</value>
		/// <remarks>
		/// Use this property to specify the maximum number of months to display for a given view. For example, 
		/// the default value, 1, specifies that the user can select up to 1 months from a single view.
		/// </remarks>
		[C1Description("Calendar.CalendarDimensions", "Gets or sets the maximum number of months to display in control.")]
		[C1Category("Appearance")]
		[DefaultValue(1)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int CalendarDimensions
		{
			get { return _calendarControl.CalendarDimensions; }
			set { _calendarControl.SetCalendarDimensions(value); }
		}
		/// <summary>
		/// Gets or sets the current month display offset.
		/// </summary>
		/// <value>The current month display offset.</value>
		/// <remarks>
		/// Allows you to define the cell of calendar in which current month is going to be displayed.
		/// </remarks>
		[C1Description("Calendar.CurrentMonthDisplayOffset", "Gets or sets the current month display offset.")]
		[C1Category("Appearance")]
		[DefaultValue(0)]
		public int CurrentMonthDisplayOffset
		{
			get { return _calendarControl.CurrentMonthDisplayOffset; }
			set { _calendarControl.SetCurrentMonthDisplayOffset(value); }
		}
		/// <summary>
		/// Gets or sets the theme object providing custom control appearance.
		/// </summary>
		/// <value>The <see cref="CalendarTheme"/> object determining the control appearance.</value>
		/// <remarks>
		/// Use the <b>Theme</b> property to control the calendar appearance. Use the <see cref="CalendarInfo"/> property to control the general behavior and appearance of the <see cref="C1Calendar"/>.
		/// </remarks>
		[C1Description("Theme", "The Theme object determining the control appearance.")]
		[C1Category("Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[RefreshProperties(RefreshProperties.All)]
		[ParenthesizePropertyName(true)]
		[Editor(typeof(C1.Win.MisaVia.Design.BaseThemeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public CalendarTheme Theme
		{
			get { return _calendarControl.Theme; }
			set
			{
				if (_calendarControl.Theme != value)
				{
					// The old theme is unhooked before swapping, so it stops calling back into
					// this control.
					_calendarControl.Theme.ThemeChanged -= new PropertyChangedEventHandler(ownerTheme_ThemeChanged);
					if (value != null)
					{
						_calendarControl.SetTheme( value);
						UpdateToolTip();
						_visualStyle.Set(Theme.VisualStyle);
						_calendarControl.Theme.ThemeChanged += new PropertyChangedEventHandler(ownerTheme_ThemeChanged);
					}
					else
						ResetVisualStyle();
				}
			}
		}
		/// <summary>
		/// Gets or sets the selected dates.
		/// </summary>
		/// <value>An array of selected dates.</value>
		/// <remarks>
		/// Use <b>SelectedDates</b> property to specify selected days. Alternatively, you can use the 
		/// <see cref="MisaVia.ShowDates"/> method of the <see cref="Schedule"/> property.
		/// </remarks>
		[C1Description("Calendar.SelectedDates", "An array of selected dates.")]
		[C1Category("Misc")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DateTime[] SelectedDates
		{
			get
			{
				return _calendarControl.GetSelectedDates().ToArray();
			}
			set
			{
				_calendarControl.SetSelectedDates(new List<DateTime>(value));
			}
		}
		/// <summary>
		/// Gets or sets an array of dates that are displayed with bold dates in the control. 
		/// These are typically important dates such as anniversaries or appointments.
		/// </summary>
		/// <value>An array of bolded dates.</value>
		/// <remarks>
		/// Using this property, you can add bolded dates to the control. 
		/// If the control is linked to a <see cref="MisaVia"/> control, this property returns the collection of bolded dates of the MisaVia control.
		/// In the design mode, you can use the <b>BoldedDates</b> property of MisaVia control to open the dialog box with the collection, in which you can add and remove dates.
		/// </remarks>
		[C1Description("Calendar.BoldedDates", "An array of bolded dates.")]
		[C1Category("Misc")]
		[Browsable(false)]
		public DateTime[] BoldedDates
		{
			get
			{
				return _calendarControl.GetBoldedDates().ToArray();
			}
			set
			{
				_calendarControl.SetBoldedDates(new List<DateTime>(value));
			}
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected internal bool ShouldSerializeTheme()
		{
			// A custom theme is serialized only when set by the user, not when built from an
			// applied app theme in ThemeChanged.
			return VisualStyle == VisualStyle.Custom && !_allowVisualStylePropertyUpdate;
		}
		/// <summary>
		/// Gets or sets a value that determines the visual appearance of control elements. 
		/// </summary>
		/// <value>The <see cref="C1.Win.MisaVia.UI.VisualStyle"/> enumeration value representing the visual style.</value>
		/// <remarks>
		/// Use the property to get and set the visual style of control elements. The VisualStyle provides a set of predefined calendar themes, that are applied
		/// on control elements. Setting new VisualStyle resets all user defined theme settings in the control's Theme object. To preserve the control different appearance, 
		/// it is recommended to set the Theme object properties to apply user defined appearance for the control.
		/// </remarks>
		[C1Description("VisualStyle", "Determines the visual style of control.")]
		[C1Category("Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[RefreshProperties(RefreshProperties.All)]
		public VisualStyle VisualStyle
		{
			get
			{
				return _visualStyle.Get();
			}
			set
			{
				if (_visualStyle.Get() != value)
				{
					ResetVisualStyleCore(value);
					// Stores the style the theme actually reports, which keeps the property and
					// theme consistent.
					_visualStyle.Set(_calendarControl.Theme.VisualStyle);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control should be displayed from right to left.
		/// </summary>
		/// <value>
		/// <b>true</b> if the control should be displayed from right to left; otherwise, <b>false</b>. The default is false.
		/// </value>
		/// <remarks>
		/// For languages that are read from right to left such as Arabic and Hebrew, 
		/// this property determines whether text flows from right to left in the control.
		/// </remarks>
		[DefaultValue(false)]
		[C1Category("Appearance")]
		[C1Description("Calendar.RightToLeftLayout", "Gets or sets a value indicating whether the control can be laid out from right to left.")]
		public virtual bool RightToLeftLayout
		{
			get
			{
				return _calendarControl.RightToLeftLayout;
			}
			set
			{
				_calendarControl.SetRightToLeftLayout(value);
			}
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected bool ShouldSerializeVisualStyle()
		{
			return _visualStyle.GetChanged();
		}
		/// <summary>
		/// Resets VisualStyle to default value.
		/// </summary>
		public void ResetVisualStyle()
		{
			_visualStyle.Reset();
			ResetVisualStyleCore(_visualStyle.Get());
		}
		/// <summary>
		/// Updates control's appearance when ambient visual style is changing.
		/// </summary>
		protected void OnAmbientChangedVisualStyle()
		{
			VisualStyle newValue = _visualStyle.Get();
			// Rebuilds only when the ambient style differs from the current theme, so a matching
			// theme keeps any user edits.
			if (_calendarControl.Theme == null || newValue != _calendarControl.Theme.VisualStyle)
				ResetVisualStyleCore(_visualStyle.Get());
		}
		private void ResetVisualStyleCore(VisualStyle value)
		{
			CalendarTheme oldTheme = _calendarControl.Theme;
			if (oldTheme != null)
				oldTheme.ThemeChanged -= new PropertyChangedEventHandler(ownerTheme_ThemeChanged);
			// Custom clones the current theme so it can be edited without changing a shared
			// predefined theme returned by GetTheme.
			if (value == VisualStyle.Custom)
				_calendarControl.SetTheme(_calendarControl.Theme.Clone());
			else
				_calendarControl.SetTheme(CalendarTheme.GetTheme(value));
			// Each reset moves the handler to the new theme, so only one theme raises ThemeChanged
			// into this control.
			_calendarControl.Theme.ThemeChanged += new PropertyChangedEventHandler(ownerTheme_ThemeChanged);
		}
		/// <summary>
		/// Returns a range of days that are currently visible in the C1Calendar control. 
		/// </summary>
		/// <param name="visible">If true, the method returns a range of visible days; otherwise, the method returns 
		/// days in the control's displayed range, which may not be visible.</param>
		/// <returns>A SelectionRange that represents the currently displayed days.</returns>
		public SelectionRange GetDisplayRange(bool visible)
		{
			return _calendarControl.GetDisplayRange(visible);
		}

		#region Overrides

		/// <summary>
		/// This property is not relevant for this class.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}
		/// <summary>
		/// This property is not relevant for this class.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Image BackgroundImage
		{
			get
			{
				return base.BackgroundImage;
			}
			set
			{
				base.BackgroundImage = value;
			}
		}
		/// <summary>
		/// This property is not relevant for this class.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override ImageLayout BackgroundImageLayout
		{
			get
			{
				return base.BackgroundImageLayout;
			}
			set
			{
				base.BackgroundImageLayout = value;
			}
		}
		/// <summary>
		/// This property is not relevant for this class.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Font Font
		{
			get { return base.Font; }
			set { base.Font = value; }
		}
		/// <summary>
		/// This property is not relevant for this class.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}
		/// <summary>
		/// Gets or sets which scroll bars should appear on the control.
		/// </summary>
		/// <value>
		///  One of the <see cref="ScrollBars"/> values which determines which scroll bars should appear on the C1Calendar control.
		/// </value>
		[DefaultValue(ScrollBars.None)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[C1Category("Layout")]
		[C1Description("ScrollBars", "Gets or sets which scroll bars should appear on the control.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override ScrollBars ScrollBars
		{
			get
			{
				return ScrollBars.None;
			}
			set
			{
			}
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			Rectangle r = this.Bounds;
			Size maxSize = SystemInformation.MaxWindowTrackSize;
			// Only a changed dimension is clamped, so a move with the same size keeps its bounds
			// as they are.
			if (width != r.Width)
			{
				if (width > maxSize.Width)
					width = maxSize.Width;
				width = AdjustWidth(width);
			}
			if (height != r.Height)
			{
				if (height > maxSize.Height)
					height = maxSize.Height;
				height = AdjustHeight(height);
			}
			base.SetBoundsCore(x, y, width, height, specified);
		}
		/// <summary>
		/// Sets the bounds again once the months are measured anew, so that SetBoundsCore keeps the control at least DefaultSize.
		/// </summary>
		internal void FitToMonths()
		{
			Size = new Size(AdjustWidth(Width), AdjustHeight(Height));
		}
		private int AdjustHeight(int height)
		{
			if (MinimumSize.Height > 0)
				height = Math.Max(height, MinimumSize.Height);
			// Outside BeginInit/EndInit the size never falls below DefaultSize, the measured
			// calendar size; during init only a zero size is raised, so designer-loaded sizes
			// apply first.
			if (initialized || height == 0)
				height = Math.Max(height, DefaultSize.Height);
			// MaximumSize wins over both MinimumSize and DefaultSize when they conflict.
			if (MaximumSize.Height > 0)
			{
				if (height > MaximumSize.Height)
					height = MaximumSize.Height;
			}
			return height;
		}
		private int AdjustWidth(int width)
		{
			if (MinimumSize.Width > 0)
				width = Math.Max(width, MinimumSize.Width);
			if (initialized || width == 0)
				width = Math.Max(width, DefaultSize.Width);
			if (MaximumSize.Width > 0)
			{
				if (width > MaximumSize.Width)
					width = MaximumSize.Width;
			}
			return width;
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override void OnRightToLeftChanged(EventArgs e)
		{
			base.OnRightToLeftChanged(e);
			_calendarControl.SetRightToLeft(RightToLeft);
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override void OnFontChanged(EventArgs e)
		{
			// The theme font is scaled by the ratio of new to previous font size, for example 8 to
			// 12 pt scales by 1.5; the first change only records the size.
			if (_ambientalFont != null)
				if(Font != null)
				Theme.ScaleBaseFont(_ambientalFont.Size, this.Font.Size);
			_ambientalFont = Font;
			base.OnFontChanged(e);
			Refresh();
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override Size DefaultSize
		{
			get
			{
				// Reading DefaultSize invalidates the element and returns the wrapped content plus
				// the theme border, falling back to 200x180 before the content is measured.
				if (_calendarControl != null)
				{
					_calendarControl.Invalidate();
					if (_calendarControl.WrapWidth > 0)
					{
						Thickness borderMargin = Theme.Common.Border;
						return new Size(_calendarControl.WrapWidth + borderMargin.Width, _calendarControl.WrapHeight + borderMargin.Height);
					}
				}
				return _defaultSize;
			}
		}
		/// <summary>
		/// This property is not relevant for this class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public override BorderStyle BorderStyle
		{
			get
			{
				return base.BorderStyle;
			}
			set
			{
			}
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_calendarControl != null)
			{
				if (_calendarControl.Theme != null)
				{
					_calendarControl.Theme.ThemeChanged -= new PropertyChangedEventHandler(ownerTheme_ThemeChanged);
					_calendarControl.SetTheme(null);
				}
				OnScheduleChanging();
			}
			SystemEvents.TimeChanged -= new EventHandler(SystemEvents_TimeChanged);
			base.Dispose(disposing);
		}
		/// <summary>
		/// Forces the control to invalidate its client area and immediately redraw itself and any child controls.
		/// </summary>
		public override void Refresh()
		{
			// Redraw is skipped between BeginInit and EndInit; EndInit refreshes once at the end.
			if (initialized)
			{
				_calendarControl.VerifyVisibleDisplayArea();
				base.Refresh();
			}
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// Wheel events already handled by a handler or outside the client area are not passed
			// to the element.
			if (!(e is HandledMouseEventArgs) || !((HandledMouseEventArgs)e).Handled)
			{
				if (ClientRectangle.Contains(e.Location))
				{
					_calendarControl.OnMouseWheel(e);
				}
			}
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			// In the designer an unmeasured calendar is refreshed when placed on a parent so its
			// size can be worked out.
			if (DesignMode && _calendarControl != null && _calendarControl.WrapHeight == 0)
			{
				Refresh();
			}
			base.OnParentChanged(e);
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			if (Schedule != null && Schedule.HasSupportedItems(drgevent.Data))
			{
				if (drgevent.Effect == DragDropEffects.Copy || drgevent.Effect == DragDropEffects.Move)
				{
					Appointment appointment = drgevent.Data.GetData(typeof(Appointment)) as Appointment;
					Element hitElement = _calendarControl.HitTest(_calendarControl.PointToClient(new Point(drgevent.X, drgevent.Y)));
					if (hitElement != null)
					{
						DayElement dayElement = hitElement as DayElement;
						dayElement = dayElement ?? hitElement.GetParentOfType(typeof(DayElement)) as DayElement;
						// Drops outside the CalendarInfo date range are ignored, matching what
						// CanDragOver accepts.
						if (dayElement != null &&
							dayElement.Date >= CalendarInfo.FirstDate && dayElement.Date <= CalendarInfo.LastDate)
						{
							AppointmentCollection appointments = Schedule.DataStorage.AppointmentStorage.Appointments;
							// An appointment dragged from another collection is taken out of it
							// and added to this schedule's storage only after the move is
							// accepted; a cancelled drop puts it back into its old collection.
							AppointmentCollection oldCollection = appointment.ParentCollection;
							bool removeAppt = !object.ReferenceEquals(oldCollection, appointments);
							if (removeAppt && oldCollection != null)
								oldCollection.Remove(appointment);
							// Keeps the time of day and moves only the date, for example 14:30 on
							// the 3rd dropped on the 10th becomes 14:30 on the 10th.
							appointment.Start = dayElement.Date.Add(appointment.Start.TimeOfDay);
							CancelAppointmentEventArgs args = new CancelAppointmentEventArgs(appointment);
							Schedule.OnAppointmentMoving(this, args, null, true, false);
							// A handler can veto the move; the edit is rolled back and the effect
							// set to None so the drag source does not treat the drop as done.
							if (args.Cancel)
							{
								appointment.CancelEdit();
								if (removeAppt && oldCollection != null)
									oldCollection.Add(appointment);
								Schedule.OnAppointmentChangingCancel(this, new AppointmentEventArgs(appointment));
								drgevent.Effect = DragDropEffects.None;
								return;
							}
							if (removeAppt)
							{
								appointment.Create();
								appointments.Add(appointment);
							}
							appointment.EndEdit();
							Schedule.GoToDate(dayElement.Date);
							drgevent.Effect = DragDropEffects.Move;
						}
					}
					base.OnDragDrop(drgevent);
				}
			}
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		/// <param name="drgevent"></param>
		protected override void OnDragOver(DragEventArgs drgevent)
		{
			if (CanDragOver(drgevent))
				base.OnDragOver(drgevent);
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		/// <param name="drgevent"></param>
		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			if(CanDragOver(drgevent))
				base.OnDragEnter(drgevent);
		}
		private bool CanDragOver(DragEventArgs drgevent)
		{
			// Effect starts as None, so it stays None over headers, week numbers or out-of-range
			// days even though true is still returned for supported data.
			drgevent.Effect = DragDropEffects.None;
			if (Schedule != null && Schedule.HasSupportedItems(drgevent.Data))
			{
				Element hitElement = _calendarControl.HitTest(_calendarControl.PointToClient(new Point(drgevent.X, drgevent.Y)));
				if (hitElement != null)
				{
					DayElement dayElement = hitElement as DayElement;
					dayElement = dayElement ?? hitElement.GetParentOfType(typeof(DayElement)) as DayElement;
					if (dayElement != null &&
						dayElement.Date >= CalendarInfo.FirstDate && dayElement.Date <= CalendarInfo.LastDate)
					{
						if ((drgevent.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
						{
							drgevent.Effect = DragDropEffects.Copy;
						}
						else if ((drgevent.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
						{
							drgevent.Effect = DragDropEffects.Move;
						}
					}
				}
				// Returns true for any supported data on a linked schedule, so the base drag
				// events still fire where dropping is refused.
				return true;
			}
			return false;
		}
		private void calendarControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// While the left button is held on a focused control, the selection is still being
			// dragged out, so schedule sync and the public event are deferred to OnMouseUp to
			// avoid firing on every intermediate day.
			if (!Focused || (Control.MouseButtons & MouseButtons.Left) == MouseButtons.None)
			{
				SetScheduleSelection();
				if (SelectionChanged != null)
					SelectionChanged(this, e);
			}
			else
				_onMouseUpChanged = true;
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Runs on every mouse up, not only after a deferred change, because
			// SetScheduleSelection compares against the schedule and does nothing when they
			// already match.
			SetScheduleSelection();
			// Raised only when a change was deferred during the drag, so a plain click that
			// changed nothing raises no event here.
			if (_onMouseUpChanged && SelectionChanged != null)
			{
				SelectionChangedEventArgs args = new SelectionChangedEventArgs(SelectedDates);
				SelectionChanged(this, args);
			};
			_onMouseUpChanged = false;

		}
		private void SetScheduleSelection()
		{
			DateTime[] selection = this.SelectedDates;
			if (Schedule != null &&
				selection.Length > 0)
			{
				bool updateSchedule = false;
				// Arrays of different length, or equal length with any position differing, mean
				// the schedule must be updated; an empty calendar selection never clears the
				// schedule's selection.
				if (selection.Length != Schedule.SelectedDates.Length)
					updateSchedule = true;
				else
				{
					for (int i = (selection.Length - 1); i >= 0; i--)
					{
						if (selection[i] != Schedule.SelectedDates[i])
						{
							updateSchedule = true;
							break;
						}
					}
				}
				if (updateSchedule && _schedule != null)
				{
					// A single day in work-week view or an Office2007-style week view navigates to
					// that day instead of showing just one date, so the schedule keeps its
					// multi-day view.
					if (selection.Length == 1 && (Schedule.ViewType == ScheduleViewEnum.WorkWeekView ||
						(Schedule.ViewType == ScheduleViewEnum.WeekView && Schedule.WeekViewStyle == WeekViewStyleEnum.Office2007)))
						Schedule.GoToDate(selection[0]);
					else
						Schedule.ShowDates(selection);
					// Reads the selection back from the schedule, because GoToDate or ShowDates
					// may expand or adjust it; this can raise SelectionChanged again, but the
					// comparison above then finds equal arrays and stops.
					SelectedDates = Schedule.SelectedDates;
				}
			}
		}

		private void OnScheduleChanged()
		{
			if (_schedule != null)
			{
				// In design mode only disposal of the schedule is tracked, so removing it from the
				// form unlinks the calendar; selection and bolded-date sync run only at run time.
				if (DesignMode)
					_schedule.Disposed += new EventHandler(Schedule_Disposed);
				else
				{
					_schedule.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(Schedule_SelectionChanged);
					_schedule.BoldedDatesChanged += new EventHandler(Schedule_BoldedDatesChanged);
				}
			}
			CalendarInfo.PropertyChanged += new PropertyChangedEventHandler(CalendarInfo_PropertyChanged);
		}

		private void Schedule_Disposed(object sender, EventArgs e)
		{
			Schedule = null;
		}

		private void CalendarInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only properties that change which days are shown or selectable cause a resync and
			// redraw.
			if (e.PropertyName == "WeekStart" || e.PropertyName == "WorkDays" || e.PropertyName == "CultureInfo" ||
				e.PropertyName == "FirstDate" || e.PropertyName == "LastDate")
			{
				if (_schedule != null)
					SelectedDates = _schedule.SelectedDates;
				Refresh();
			}
		}
		private void Schedule_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SelectedDates = e.Selection;
		}

		private void Schedule_BoldedDatesChanged(object sender, EventArgs e)
		{
			_calendarControl.SetBoldedDates(_schedule.BoldedDates.Items);
		}
		private void SystemEvents_TimeChanged(object sender, EventArgs e)
		{
			// Guards against reentry while culture caches are cleared and the control redraws
			// after a system clock change.
			if (onTimeChanging)
				return;
			onTimeChanging = true;
			C1.MisaVia.CalendarInfo.Culture.ClearCachedData();
			this.CalendarInfo.CultureInfo.ClearCachedData();
			this.Refresh();
			onTimeChanging = false;
		}
		private void OnScheduleChanging()
		{
			CalendarInfo.PropertyChanged -= new PropertyChangedEventHandler(CalendarInfo_PropertyChanged);
			if (_schedule != null)
			{
				if (DesignMode)
					_schedule.Disposed -= new EventHandler(Schedule_Disposed);
				_schedule.SelectionChanged -= new EventHandler<SelectionChangedEventArgs>(Schedule_SelectionChanged);
				_schedule.BoldedDatesChanged -= new EventHandler(Schedule_BoldedDatesChanged);
			}
		}
		#endregion Overrides

		#region Designer support

		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		public void BeginInit()
		{
			this.initialized = false;
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		public void EndInit()
		{
			this.initialized = true;
			Refresh();
		}
		/// <summary>
		/// This method supports control's infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ThemeChanged(object newTheme)
		{
			_allowVisualStylePropertyUpdate = false;
			if (newTheme == null)
			{
				// A null app theme falls back to Office2010Blue, not to the System default.
				VisualStyle = VisualStyle.Office2010Blue;
				return;
			}
			var xtheme = new C1.Win.C1Themes.Shared.ThemeReader(newTheme);
			if (xtheme.IsPropertyExists("MisaVia\\C1Calendar\\VisualStyle"))
			{
				VisualStyle visualStyle = xtheme.GetEnum("MisaVia\\C1Calendar\\VisualStyle", VisualStyle.Custom);
				if (visualStyle != VisualStyle.Custom)
				{
					VisualStyle = visualStyle;
					return;
				}
			}
			// Only reached when the theme gives no usable predefined style, so
			// ShouldSerializeTheme starts returning false; a predefined style found above returns
			// early with the flag still cleared.
			_allowVisualStylePropertyUpdate = true;
			BeginUpdate();
			// start from a predefined style and switch to an editable copy of it
			VisualStyle = VisualStyle.Office2010Blue;
			VisualStyle = VisualStyle.Custom;
			var theme = Theme;
			if (xtheme.IsPropertyExists("MisaVia\\C1Calendar\\Common\\BaseFont"))
			{
				theme.BaseFont = (xtheme.GetFont("MisaVia\\C1Calendar\\Common\\BaseFont"));
			}
			else
			{
				this.ResetFont();
				theme.BaseFont = Font;
			}
			theme.ToolTipBackgroundGradient = xtheme.GetEnum(
				"MisaVia\\C1Calendar\\Common\\ToolTipBackgroundGradient",
				C1.Win.C1SuperTooltip.BackgroundGradient.Blue);
			theme.ToolTipRoundedCorners = xtheme.GetBoolean(
				"MisaVia\\C1Calendar\\Common\\ToolTipRoundedCorners", false);
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.Common, "MisaVia\\C1Calendar\\Common\\Common\\");
			theme.ImagePrevious = xtheme.GetImage("MisaVia\\C1Calendar\\NavButtons\\ImagePrevious", null);
			theme.ImageNext = xtheme.GetImage("MisaVia\\C1Calendar\\NavButtons\\ImageNext", null);
			// Symbols apply only when the string converts to a character; otherwise the value from
			// the base theme stays.
			char? charValue = Utils.GetCharFromString(xtheme.GetString("MisaVia\\C1Calendar\\NavButtons\\SymbolPrevious", ""));
			if (charValue != null)
				theme.SymbolPrevious = charValue.Value;
			charValue = Utils.GetCharFromString(xtheme.GetString("MisaVia\\C1Calendar\\NavButtons\\SymbolNext", ""));
			if (charValue != null)
				theme.SymbolNext = charValue.Value;
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.Button, "MisaVia\\C1Calendar\\NavButtons\\Button\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyHotSettings(xtheme, theme.Button, "MisaVia\\C1Calendar\\NavButtons\\Button\\Hot\\");

			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.Header, "MisaVia\\C1Calendar\\MonthHeader\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.DayHeader, "MisaVia\\C1Calendar\\DayHeader\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.Day, "MisaVia\\C1Calendar\\DayStyles\\Day\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.DaySelected, "MisaVia\\C1Calendar\\DayStyles\\DaySelected\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.DaySelectedBold, "MisaVia\\C1Calendar\\DayStyles\\DaySelectedBold\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.DayWeekend, "MisaVia\\C1Calendar\\DayStyles\\DayWeekend\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.DayToday, "MisaVia\\C1Calendar\\DayStyles\\DayToday\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.DayBold, "MisaVia\\C1Calendar\\DayStyles\\DayBold\\");
			C1.Win.C1Themes.Shared.ThemeHelper.ApplyCommonSettings(xtheme, theme.DayTrail, "MisaVia\\C1Calendar\\DayStyles\\DayTrail\\");

			EndUpdate();
			Refresh();
		}
		#endregion Designer support
	}
}
