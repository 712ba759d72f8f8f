/*
 * Extends the framework Theme, a collection of named styles, into a component that also carries
 * navigation images and symbols, tooltip looks and a visual style. Setters for the extra looks
 * raise ThemeChanged only when the value actually differs. Font handling spreads one base font
 * over the styles or scales all of them by a ratio. Disposal disposes and clears the styles, and
 * copies share looks through CopyLooksTo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using C1.Framework;
using C1.Win.MisaVia.Localization;

namespace C1.Win.MisaVia.UI
{
	/// <summary>
	/// Provides base functionality for different control themes.
	/// </summary>
	[ToolboxItem(false)]
	[SmartAssembly.Attributes.DoNotObfuscate]
	public class BaseTheme : C1.Framework.Theme, System.ComponentModel.IComponent, IDisposable
	{
		#region fields

		[CLSCompliant(false)]
		protected Image _nextImage = null;
		[CLSCompliant(false)]
		protected Image _prevImage = null;

		[CLSCompliant(false)]
		protected char _nextChar = '4';
		[CLSCompliant(false)]
		protected char _prevChar = '3';

		[CLSCompliant(false)]
		protected bool _toolTipRoundedCorners = false;
		internal C1.Win.C1SuperTooltip.BackgroundGradient _toolTipBackgroundGradient = C1.Win.C1SuperTooltip.BackgroundGradient.FromDocumentType;

		[CLSCompliant(false)]
		protected VisualStyle _themeStyle;

		/// <summary>
		/// Filled once in the static constructor, and read by SetVisualStyle, which throws
		/// KeyNotFoundException for a style missing here.
		/// </summary>
		internal static readonly Dictionary<VisualStyle, string> DefaultThemeNames;

		[CLSCompliant(false)]
		protected bool _locked = false;

		#endregion

		#region events and event handlers

		static BaseTheme()
		{
			DefaultThemeNames = new Dictionary<VisualStyle, string>();
			DefaultThemeNames.Add(VisualStyle.System, "System");
			DefaultThemeNames.Add(VisualStyle.Office2007Blue, "Office 2007 Blue");
			DefaultThemeNames.Add(VisualStyle.Office2007Silver, "Office 2007 Silver");
			DefaultThemeNames.Add(VisualStyle.Office2007Black, "Office 2007 Black");
			DefaultThemeNames.Add(VisualStyle.Office2010Blue, "Office 2010 Blue");
			DefaultThemeNames.Add(VisualStyle.Office2010Silver, "Office 2010 Silver");
			DefaultThemeNames.Add(VisualStyle.Office2010Black, "Office 2010 Black");
			DefaultThemeNames.Add(VisualStyle.Custom, string.Empty);
		}

		/// <summary>
		/// Raised with null event args, so handlers must not read the second argument.
		/// </summary>
		internal event System.ComponentModel.PropertyChangedEventHandler ThemeChanged;

		#endregion

		/// <summary>
		/// A new theme starts as System with the Common and Button styles already present.
		/// </summary>
		public BaseTheme()
		{
			_themeStyle = VisualStyle.System;
			this.Name = "System";
			this.Add(new C1.Framework.Style("Common"));
			this.Add(new C1.Framework.Style("Button"));
		}
		internal void SetVisualStyle(VisualStyle style)
		{
			_themeStyle = style;
			// Changing the visual style also renames the theme from the table.
			Name = DefaultThemeNames[style];
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}


		#region properties

		[C1Description("Theme.VisualStyle", "The visual style of the theme")]
		[C1Category("Appearance")]
		public VisualStyle VisualStyle
		{
			get { return _themeStyle; }
			internal set { _themeStyle = value; }
		}
		internal string ComponentName
		{
			get { return ComponentType; }
		}
		internal bool Locked
		{
			get { return _locked; }
			set { if (_locked != value)_locked = value; }
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Font BaseFont
		{
			get
			{
				// Uses the Common style's font if one is set, otherwise the system default font.
				Style cs = this["Common"];
				if (cs != null && cs.Font != null)
					return cs.Font;
				return SystemFonts.DefaultFont;
			}
			set
			{
				if (value != null)
				{
					// Every style except Button takes the new family and size but keeps its own
					// FontStyle, so a bold 9pt style given a regular 10pt font becomes bold 10pt.
					// A style with no font takes the value as is.
					foreach (Style s in Items)
					{
						if (s.Name != "Button")
						{
							// The Font constructor throws ArgumentException when the family does
							// not support the existing style, and then the plain value is used
							// instead.
							try
							{
								s.Font = s.Font == null ? value : new Font(value.Name, value.Size, s.Font.Style);
							}
							catch
							{
								s.Font = value;
							}
							if (s.Hot != null)
							{
								try
								{
									s.Hot.Font = s.Hot.Font == null ? value : new Font(value.Name, value.Size, s.Hot.Font.Style);
								}
								catch
								{
									s.Hot.Font = value;
								}
							}
						}
					}
				}
				else
				{
					// A null value clears the fonts of every style except Button, so their fonts
					// come from elsewhere again.
					foreach (Style s in Items)
					{
						if (s.Name != "Button")
						{
							s.Font = null;
							if (s.Hot != null)
								s.Hot.Font = null;
						}
					}
				}
			}
		}
		internal void ScaleBaseFont(float oldSize, float newSize)
		{
			// Unlike BaseFont, this also touches Button. Going from 8 to 10 gives a factor of
			// 1.25, so a 9pt style becomes 11.25pt.
			float factor = newSize / oldSize;
			foreach (Style s in Items)
			{
				s.Font = ChangeFontSize(s.Font, factor);
				if (s.Hot != null)
					s.Hot.Font = ChangeFontSize(s.Hot.Font, factor);
			}

		}
		private static Font ChangeFontSize(Font font, float factor)
		{
			// A style without a font keeps none.
			if (font == null)
				return font;
			float emSize = font.Size * factor;
			// ensure rounded decimals
			emSize = (float)Math.Round(emSize, 3);
			return new Font(font.FontFamily, emSize, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Image ImagePrevious
		{
			get { return _prevImage; }
			set
			{
				// Images are compared by reference, so assigning the same Image object again
				// raises no event.
				if (_prevImage != value)
				{
					_prevImage = value;
					OnThemeChanged();
				}
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Image ImageNext
		{
			get { return _nextImage; }
			set
			{
				if (_nextImage != value)
				{
					_nextImage = value;
					OnThemeChanged();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public char SymbolPrevious
		{
			get { return _prevChar; }
			set
			{
				if (_prevChar != value)
				{
					_prevChar = value;
					OnThemeChanged();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public char SymbolNext
		{
			get { return _nextChar; }
			set
			{
				if (_nextChar != value)
				{
					_nextChar = value;
					OnThemeChanged();
				}
			}
		}

		internal Style Button
		{
			get
			{
				// The style is created on first access if missing, so this getter does not return
				// null.
				if (!Contains("Button"))
					Add(new Style("Button"));
				return this["Button"];
			}
			set
			{
				SetStyle(value, "Button");
			}
		}
		internal Style Common
		{
			get
			{
				return this["Common"];
			}
			set
			{
				SetStyle(value, "Common");
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal C1.Win.C1SuperTooltip.BackgroundGradient ToolTipBackgroundGradient
		{
			get
			{
				return _toolTipBackgroundGradient;
			}
			set
			{
				if (_toolTipBackgroundGradient != value)
				{
					_toolTipBackgroundGradient = value;
					OnThemeChanged();
				}
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ToolTipRoundedCorners
		{
			get
			{
				return _toolTipRoundedCorners;
			}
			set
			{
				if (_toolTipRoundedCorners != value)
				{
					_toolTipRoundedCorners = value;
					OnThemeChanged();
				}
			}
		}

		#endregion

		#region properties redeclaration

		/// <summary>
		/// Redeclared only to hide these base members from the property grid.
		/// </summary>
		[Browsable(false)]
		public int Count
		{
			get { return base.Count; }
		}

		[Browsable(false)]
		public new IEqualityComparer<string> Comparer
		{
			get { return base.Comparer; }
		}

		#endregion

		#region IComponent and IDisposable implementation

		/// <summary>
		/// Occurs when the component is disposed by a call to the <see cref="Dispose()">Dispose</see> method.
		/// </summary>
		public event EventHandler Disposed;

		/// <summary>
		/// Represents the site of the component.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual ISite Site
		{
			get { return _iSite; }
			set { _iSite = value; }
		}
		private ISite _iSite = null;
		/// <summary>
		/// Releases all resources used by this <see cref="Theme"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the BaseTheme and optionally releases the managed resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// The styles are managed objects that may already be finalized or shared, so only an
			// explicit Dispose disposes them and raises the Disposed event.
			_prevImage = _nextImage = null;
			if (disposing)
			{
				DisposeStyles();
				if (Disposed != null) Disposed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Destroys the instance of the <see cref="Theme"/> class.
		/// </summary>
		~BaseTheme()
		{
			Dispose(false);
		}

		#endregion

		#region internals

		protected internal void DisposeStyles()
		{
			// Each style is disposed before the collection is cleared, so the theme keeps no
			// disposed styles.
			foreach (Style s in this)
				s.Dispose();
			Clear();
		}
		public override string ToString()
		{
			return Name;
		}

		internal virtual void SetName(string newName)
		{
			Name = newName;
		}

		protected virtual void OnThemeChanged()
		{
			if (ThemeChanged != null)
				ThemeChanged(this, null);
		}

		/// <summary>
		/// Gives a copy of this theme its navigation images and symbols and its tooltip looks, and makes it Custom.
		/// </summary>
		internal void CopyLooksTo(BaseTheme copy)
		{
			// Fields are set directly, so the copy raises no ThemeChanged, and images are assigned
			// by reference, so both themes share the same Image objects.
			copy._prevImage = _prevImage;
			copy._nextImage = _nextImage;
			copy._prevChar = _prevChar;
			copy._nextChar = _nextChar;
			copy._toolTipBackgroundGradient = _toolTipBackgroundGradient;
			copy._toolTipRoundedCorners = _toolTipRoundedCorners;
			copy.SetVisualStyle(VisualStyle.Custom);
		}

		protected void SetStyle(Style value, string name)
		{
			// The passed style is renamed in place. An existing style of that name is replaced at
			// its own index so the order is kept, and otherwise the style is appended.
			value.Name = name;
			if (Contains(name))
			{
				SetItem(IndexOf(this[name]), value);
			}
			else
			{
				Add(value);
			}
		}

		protected void SubscribeOnStyleEvents()
		{
		}

		private void Style_StyleChanged(object sender, EventArgs e)
		{
			OnThemeChanged();
		}
		#endregion
	}
}
