using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
#if !WPF
using C1.Framework;
#else
using System.Windows;
using NET=System.Windows.Media;
#endif
using GD=System.Drawing;

namespace C1.Win.MisaVia.UI
{
    /// <summary>
    /// <para><see cref="Palette"/> is a class that contains the appearance settings of all components in the <see cref="MisaVia"/> and <see cref="C1.Win.MisaVia.UI.ScheduleView"/> composite that use the same scheduler as a root for resource lookup.</para>
    /// <para>A custom palette can be created and passed to the predefined theme (e.g. <see cref="VsCalendarTheme16"/>) by calling its Apply method.</para>
    /// </summary>
    /// <seealso cref="PaletteType"/>
    /// <seealso cref="IScheduleUi.Palette"/>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Name must match the one in other toolset.")]
    public class Palette
    {
        #region field

        /// <summary>
        /// The theme used for painting by scheduler using this palette.
        /// </summary>
        [CLSCompliant(false)]
        protected ScheduleTheme _theme;

        private bool _disposed;
        private Dictionary<string, Style> _styles;

        internal bool IsDisposed { get { return _disposed;} private set { _disposed = value; }}

        private PaletteType _type = PaletteType.Office2007;

        /// <summary>
        /// <para>The color that will be used in drawing the panels of the contour type:</para>
        /// <para>  - <see cref="TodayHeader"/>;</para>
        /// <para>  - <see cref="Common"/> panel.;</para>
        /// <para>  - <see cref="MonthDayHeader"/>;</para>
        /// <para>  - <see cref="WeekDayHeader"/>;</para>
        /// <para>  - <see cref="DayViewHeader"/>.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color AlternateMonth = Color.Empty;
        /// <summary>
        /// <para>Sets the color of the calendar not-working hours.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color WorkHour = Color.Empty;
        /// <summary>
        /// <para>Sets the color of the calendar working hours.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        
        public Color FreeHour = Color.Empty;
        /// <summary>
        /// <para>Sets the color of borders around non-working time slots.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        
        public Color FreeHourBorder = Color.Empty;
        
        /// <summary>
        /// <para>Sets the color of the light borders around the non-working time slots.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color FreeHourLightBorder = Color.Empty;
        
        /// <summary>
        /// <para>Sets the color of borders around working time slots.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color WorkHourBorder = Color.Empty;
        /// <summary>
        /// <para>Sets the color of the light borders around the working time slots.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color WorkHourLightBorder = Color.Empty;
        
        /// <summary>
        /// <para>The color of the header border.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color DayHeaderBorder = Color.Empty;
        /// <summary>
        /// <para>The background color of the day name beginning region.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color DayHeaderBackground = Color.Empty;
        /// <summary>
        /// <para>The second background color of the day name beginning region.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        
        public Color DayHeaderBackground2 = Color.Empty;
        
        /// <summary>
        /// <para>Tha color of the common border.</para>
        /// <para>Used by <see cref="ScheduleView"/> with all themes.</para>
        /// <para>Used by <see cref="ScheduleControl"/> only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        
        public Color Border = Color.Empty;
        
        /// <summary>
        /// <para>Sets the color of the selected calendar slot.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color SelectedSlot = Color.Empty;
        
        /// <summary>
        /// <para>Sets the color of the Month calendar grid borders.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color MonthGridBorder = Color.Empty;
        /// <summary>
        /// <para>Sets the text color in the Month calendar grid cells.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color MonthGridText = Color.Empty;
        /// <summary>
        /// <para>Sets the color of the selection.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2007"/> and <see cref="PaletteType.Office2010"/>.</para>
        /// </summary>
        public Color SelectedDay = Color.Empty;
        
        #endregion

        #region ctor
#if !WPF
        /// <summary>
        /// <para>Initializes a new instance of the <see cref="Palette"/> class.</para>
        /// </summary>
        /// <param name="type">One of the <see cref="PaletteType"/> constants.</param>
        public Palette(PaletteType type)
        {
            _type = type;
            if (_type == PaletteType.Office2007 || _type == PaletteType.Office2010)
            {
                WorkHour = Color.White;
            }
        }

        /// <summary>
        /// <para>Returns a new instance of the <see cref="Palette"/> class with the Office2007 style applied. </para>
        /// </summary>
        /// <param name="freeHour">The color of the calendar working hours. Sets the <see cref="FreeHour"/> property.</param>
        /// <param name="freeHourBorder">The color of the borders around non-working time slots. Sets the <see cref="FreeHourBorder"/> property.</param>
        /// <param name="freeHourLightBorder">The color of the light borders around the non-working time slots. Sets the <see cref="FreeHourLightBorder"/> property.</param>
        /// <param name="dayHeaderBorder">The color of the day name beginning region border. Sets the <see cref="DayHeaderBorder"/> property.</param>
        /// <param name="dayHeaderBack">The background color of the day name beginning region. Sets the <see cref="DayHeaderBackground"/> property.</param>
        /// <param name="dayHeaderBack2">The second background color of the day name beginning regionr. Sets the <see cref="DayHeaderBackground2"/> property.</param>
        /// <param name="border">The color of the common border. Sets the <see cref="Border"/> property.</param>
        /// <param name="selectedSlot">The color of the selected calendar slot. Sets the <see cref="SelectedSlot"/> property.</param>
        /// <param name="monthGridBorder">The color of the Month calendar grid borders. Sets the <see cref="MonthGridBorder"/> property.</param>
        /// <param name="monthGridText">The text color in the Month calendar grid cells. Sets the <see cref="MonthGridText"/> property.</param>
        /// <returns></returns>
        public static Palette CreateOffice2007Palette(Color freeHour, Color freeHourBorder, Color freeHourLightBorder, Color dayHeaderBorder, Color dayHeaderBack, Color dayHeaderBack2, Color border, Color selectedSlot, Color monthGridBorder, Color monthGridText)
        {
            Palette palette = new Palette(PaletteType.Office2007);
            palette.SelectedDay = palette.FreeHour = palette.WorkHourLightBorder = freeHour;
            // ReSharper disable once RedundantAssignment
            palette.FreeHourBorder = palette.AlternateMonth = palette.WorkHourBorder = freeHourBorder;
            palette.FreeHourLightBorder = freeHourLightBorder;
            palette.DayHeaderBorder = dayHeaderBorder;
            palette.DayHeaderBackground = dayHeaderBack;
            palette.DayHeaderBackground2 = dayHeaderBack2;
            palette.Border = border;
            palette.SelectedSlot = selectedSlot;
            palette.MonthGridBorder = monthGridBorder;
            palette.MonthGridText = monthGridText;
            return palette;
        }

        /// <summary>
        /// <para>Returns a new instance of the <see cref="Palette"/> class with the Office2010 style applied. </para>
        /// </summary>
        /// <param name="freeHour">The color of the calendar working hours. Sets the <see cref="FreeHour"/> property.</param>
        /// <param name="freeHourBorder">The color of the borders around non-working time slots. Sets the <see cref="FreeHourBorder"/> property.</param>
        /// <param name="freeHourLightBorder">The color of the light borders around the non-working time slots. Sets the <see cref="FreeHourLightBorder"/> property.</param>
        /// <param name="dayHeaderBorder">The color of the day name beginning region border. Sets the <see cref="DayHeaderBorder"/> property.</param>
        /// <param name="dayHeaderBack">The background color of the day name beginning region. Sets the <see cref="DayHeaderBackground"/> property.</param>
        /// <param name="selectedSlot">The color of the selected calendar slot. Sets the <see cref="SelectedSlot"/> property.</param>
        /// <returns></returns>
        public static Palette CreateOffice2010Palette(Color freeHour, Color freeHourBorder, Color freeHourLightBorder, Color dayHeaderBorder, Color dayHeaderBack, Color selectedSlot)
        {
            Palette palette = new Palette(PaletteType.Office2010);
            palette.SelectedDay = palette.FreeHour = palette.WorkHourLightBorder = freeHour;
            // ReSharper disable once RedundantAssignment
            palette.FreeHourBorder = palette.AlternateMonth = palette.WorkHourBorder = freeHourBorder;
            palette.FreeHourLightBorder = freeHourLightBorder;
            palette.Border = palette.DayHeaderBackground2 = palette.DayHeaderBorder = dayHeaderBorder;
            palette.DayHeaderBackground = dayHeaderBack;
            palette.SelectedSlot = selectedSlot;
            palette.MonthGridBorder = Color.FromArgb(49, 97, 156);
            palette.MonthGridText = Color.FromArgb(82, 97, 165);
            return palette;
        }
#endif
        /// <summary>
        /// Type that the palette was created for.
        /// </summary>
        public PaletteType PaletteType { get { return _type; } internal set{ _type = value;}}
        #endregion

        #region public
        /// <summary>
        /// Returns the the color that is used in the capture image of the Schedule.
        /// </summary>
        public virtual Color KeyColor 
        {
            get 
            { 
                switch (PaletteType)
                {
                    case PaletteType.Office2007: 
                    case PaletteType.Office2010:
                        return AlternateMonth;
                    default:
                        return WorkHour;
                }
            } 
        }
        #endregion

        #region internal
        internal Palette CreateCopy()
        {
            Palette palette = (Palette) MemberwiseClone();
            palette._theme = null;
            palette._styles = null;
            palette.IsDisposed = false;
            return palette;
        }
        #endregion

        #region Cached styles
        internal virtual void UpdateStyles(ScheduleTheme theme)
        {
            UpdateSlotStyles(theme);
            TodayHeader = theme.Today.Clone();
            Common = ApplyStyleColors(theme.Common, FreeHour, Color.Empty, Border);
            // header row of the week view
            DayViewDayName = ApplyStyleColors(theme.DayViewDayName, DayHeaderBackground, DayHeaderBackground2, DayHeaderBorder);
            EnsureReadableForeColor(DayViewDayName);
            // header row of the month Jump-box
            MonthDayHeader = ApplyStyleColors(theme.MonthDayHeader, DayHeaderBackground, DayHeaderBackground2, DayHeaderBorder);
            // Week tab day tabs
            WeekDayHeader = ApplyStyleColors(theme.WeekDayHeader, DayHeaderBackground, DayHeaderBackground2, DayHeaderBorder);
            EnsureReadableForeColor(MonthDayHeader);
            EnsureReadableForeColor(WeekDayHeader);
            DayViewHeader = ApplyStyleColors(theme.DayViewHeader, AlternateMonth, Color.Empty, Border);
            DayViewHeaderSelected = ApplyStyleColors(theme.DayViewHeaderSelected, SelectedSlot, Color.Empty, Border);
            
            if (_type == PaletteType.Office2007)
            {
                WeekTab = ApplyStyleColors(theme.WeekTab, DayHeaderBackground, DayHeaderBackground2, DayHeaderBorder);
                NavigationPane = ApplyStyleColors(theme.NavigationPane, DayHeaderBackground, DayHeaderBackground2, DayHeaderBorder);
            }
            else
            {
                WeekTab = ApplyStyleColors(theme.WeekTab, FreeHour, Color.Empty, DayHeaderBorder);
                NavigationPane = ApplyStyleColors(theme.NavigationPane, FreeHourLightBorder, DayHeaderBackground2, DayHeaderBorder);
            }
            EnsureReadableForeColor(WeekTab);
            EnsureReadableForeColor(NavigationPane);

            // default styles with colors directly
            MonthDayHeaderSelected = MonthDayHeader.Clone();
            WeekDayHeaderSelected = WeekDayHeader.Clone();
        }

        /// <summary>
        /// <para>Updates the Work and Free slot styles.</para>
        /// </summary>
        protected void UpdateSlotStyles(ScheduleTheme theme)
        {
            if (theme == null)
            {
                throw new ArgumentException("Theme can't be null.");
            }
            _theme = theme;
            FreeSlot = ApplyStyleColors(theme.FreeHour, FreeHour, Color.Empty, Border);
            WorkSlot = ApplyStyleColors(theme.WorkHour, WorkHour, Color.Empty, Border);
            if (WorkHourBorder != Color.Empty)
            {
                WorkSlot.BorderEdges.Bottom = WorkHourBorder;
            }
            if (FreeHourBorder != Color.Empty)
            {
                FreeSlot.BorderEdges.Bottom = FreeHourBorder;
            }
            MonthViewGridHeader = theme.MonthViewGridHeader.Clone();
        }
        
        internal Style TodayHeader { get { return GetStyle("TodayHeader");} set { SetStyle("TodayHeader", value);} }
        internal Style Common { get { return GetStyle("Common"); } set { SetStyle("Common", value); } }
        internal Style MonthDayHeader { get { return GetStyle("MonthDayHeader"); } set { SetStyle("MonthDayHeader", value); } }
        internal Style MonthDayHeaderSelected { get { return GetStyle("MonthDayHeaderSelected"); } set { SetStyle("MonthDayHeaderSelected", value); } }
        internal Style WeekDayHeader { get { return GetStyle("WeekDayHeader"); } set { SetStyle("WeekDayHeader", value); } }
        internal Style WeekDayHeaderSelected { get { return GetStyle("WeekDayHeaderSelected"); } set { SetStyle("WeekDayHeaderSelected", value); } }
        internal Style WeekTab { get { return GetStyle("WeekTab"); } set { SetStyle("WeekTab", value); } }
        internal Style NavigationPane { get { return GetStyle("NavigationPane"); } set { SetStyle("NavigationPane", value); } }
        internal Style DayViewHeader { get { return GetStyle("DayViewHeader"); } set { SetStyle("DayViewHeader", value); } }
        internal Style DayViewDayName { get { return GetStyle("DayViewDayName"); } set { SetStyle("DayViewDayName", value); } }
        internal Style CalendarTitle { get { return GetStyle("CalendarTitle") ?? GetStyle("DayViewDayName"); } set { SetStyle("CalendarTitle", value); } }
        internal Style DayViewHeaderSelected { get { return GetStyle("DayViewHeaderSelected"); } set { SetStyle("DayViewHeaderSelected", value); } }
        internal Style MonthViewGridHeader { get { return GetStyle("MonthViewGridHeader"); } set { SetStyle("MonthViewGridHeader", value); } }
        internal Style WorkSlot { get { return GetStyle("WorkSlot"); } set { SetStyle("WorkSlot", value); } }
        internal Style FreeSlot { get { return GetStyle("FreeSlot"); } set { SetStyle("FreeSlot", value); } }

        internal virtual Style GetDayStyle()
        {
            Style style = ApplyStyleColors(Common, WorkHour, Color.Empty, Border);
            EnsureReadableForeColor(style);
            return style;
        }
        internal virtual Color GetTodayColor()
        {
            return _theme.Today.BorderColor;
        }
        internal virtual Color GetTitleBorder()
        {
            return Border;
        }
        internal virtual Color GetTitleBackground()
        {
            return DayHeaderBorder;
        }
        #endregion

        #region IDisposable
        internal void ReleaseStyles()
        {
            if (IsDisposed) return;
            if (_styles != null)
            {
                foreach (Style s in _styles.Values.ToList())
                {
                    s.Dispose();
                }
                _styles.Clear();
                _styles = null;
            }
            _theme = null;
            IsDisposed = true;
        }
        #endregion

        #region private
        private void SetStyle(string name, Style style)
        {
            if (_styles == null)
            {
                _styles = new Dictionary<string, Style>();
            }
            style.Name = name;
            if (_styles.ContainsKey(name))
            {
                if (!_styles[name].Equals(style)) _styles[name] = style;
            }
            else
            {
                _styles.Add(name, style);
            }
        }
        private Style GetStyle(string name)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("palette");
            }
            if (_styles != null && _styles.ContainsKey(name))
            {
                return _styles[name];
            }
            return null;
        }
        #endregion

        #region public

        /// <summary>
        /// <para>Initializes the theme and palette with the values serialized into the XML document.</para>
        /// </summary>
        /// <param name="node">XmlNode element.</param>
        internal virtual void FromXml(XmlNode node) 
        {
            XmlNode pNode = node.SelectSingleNode("PaletteType");
            if (pNode != null)
            {
                int val = int.Parse(pNode.InnerText, CultureInfo.InvariantCulture);
                if (_type != (PaletteType)val) _type = (PaletteType)val;
            }
#if !WPF
            TypeConverter cvt = TypeDescriptor.GetConverter(typeof(Color));
            pNode = node.SelectSingleNode("FreeHourLightBorder");
            FreeHourLightBorder = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("WorkHourLightBorder");
            WorkHourLightBorder = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("SelectedSlot");
            SelectedSlot = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("MonthGridBorder");
            MonthGridBorder = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("SelectedDay");
            SelectedDay = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("MonthGridText");
            MonthGridText = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("AlternateMonth");
            AlternateMonth = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("WorkHour");
            WorkHour = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("FreeHour");
            FreeHour = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("FreeHourBorder");
            FreeHourBorder = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("WorkHourBorder");
            WorkHourBorder = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("DayHeaderBorder");
            DayHeaderBorder = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("DayHeaderBackground");
            DayHeaderBackground = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("DayHeaderBackground2");
            DayHeaderBackground2 = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("Border");
            Border = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
#endif
        }

        /// <summary>
        /// <para>Collects property values of the current object and places them into the XML document.</para>
        /// </summary>
        /// <param name="writer">XmlWriter that is used for writing.</param>
        internal virtual void ToXml(XmlWriter writer)
        {
            writer.WriteElementString("PaletteType", ((int)_type).ToString(CultureInfo.InvariantCulture));
#if !WPF
            TypeConverter cvt = TypeDescriptor.GetConverter(typeof(Color));
            if (FreeHourLightBorder != Color.Empty)
            {
                writer.WriteElementString("FreeHourLightBorder", cvt.ConvertToInvariantString(FreeHourLightBorder));
            }
            if (WorkHourLightBorder != Color.Empty)
            {
                writer.WriteElementString("WorkHourLightBorder", cvt.ConvertToInvariantString(WorkHourLightBorder));
            }
            if (SelectedSlot != Color.Empty)
            {
                writer.WriteElementString("SelectedSlot", cvt.ConvertToInvariantString(SelectedSlot));
            }
            if (MonthGridBorder != Color.Empty)
            {
                writer.WriteElementString("MonthGridBorder", cvt.ConvertToInvariantString(MonthGridBorder));
            }
            if (SelectedDay != Color.Empty)
            {
                writer.WriteElementString("SelectedDay", cvt.ConvertToInvariantString(SelectedDay));
            }
            if (MonthGridText != Color.Empty)
            {
                writer.WriteElementString("MonthGridText", cvt.ConvertToInvariantString(MonthGridText));
            }
            if (AlternateMonth != Color.Empty)
            {
                writer.WriteElementString("AlternateMonth", cvt.ConvertToInvariantString(AlternateMonth));
            }
            if (WorkHour != Color.Empty)
            {
                writer.WriteElementString("WorkHour", cvt.ConvertToInvariantString(WorkHour));
            }
            if (FreeHour != Color.Empty)
            {
                writer.WriteElementString("FreeHour", cvt.ConvertToInvariantString(FreeHour));
            }
            if (FreeHourBorder != Color.Empty)
            {
                writer.WriteElementString("FreeHourBorder", cvt.ConvertToInvariantString(FreeHourBorder));
            }
            if (WorkHourBorder != Color.Empty)
            {
                writer.WriteElementString("WorkHourBorder", cvt.ConvertToInvariantString(WorkHourBorder));
            }
            if (DayHeaderBorder != Color.Empty)
            {
                writer.WriteElementString("DayHeaderBorder", cvt.ConvertToInvariantString(DayHeaderBorder));
            }
            if (DayHeaderBackground != Color.Empty)
            {
                writer.WriteElementString("DayHeaderBackground", cvt.ConvertToInvariantString(DayHeaderBackground));
            }
            if (DayHeaderBackground2 != Color.Empty)
            {
                writer.WriteElementString("DayHeaderBackground2", cvt.ConvertToInvariantString(DayHeaderBackground2));
            }
            if (Border != Color.Empty)
            {
                writer.WriteElementString("Border", cvt.ConvertToInvariantString(Border));
            }
#endif
        }
        #endregion

        #region utils

        internal static Style ApplyStyleColors(Style style, Color backColor, Color backColor2, Color border)
        {
            Style s = style == null ? new Style() : style.Clone();
            if (!Color.Empty.Equals(backColor)) s.BackColor = backColor;
            if (!Color.Empty.Equals(backColor2)) s.BackColor2 = backColor2;
            if (s.GradientMode != GradientMode.None && s.GradientInterpolationColors != null)
            {
                s.GradientInterpolationColors = null;
            }
            if (!Color.Empty.Equals(border)) s.BorderColor = border;
            if (s.Hot != null)
            {
                s.Hot.BorderColor = s.BorderColor;
                s.Hot.BackColor = s.BackColor;
                s.Hot.BackColor2 = s.BackColor2;
                if (s.Hot.GradientMode != GradientMode.None && s.Hot.GradientInterpolationColors != null)
                {
                    s.Hot.GradientInterpolationColors = null; 
                }
            }
            return s;
        }
        internal static void EnsureReadableForeColor(Style s)
        {
            double sum = 0;
            int cnt = 0;
            if (!s.BackColor.IsEmpty && s.BackColor != Color.Transparent) { sum += Luminance(s.BackColor); cnt++; }
            if (s.GradientMode != GradientMode.None)
            {
                if (!s.BackColor2.IsEmpty && s.BackColor2 != Color.Transparent) { sum += Luminance(s.BackColor2); cnt++; }
            }
            if (cnt == 0) { return; }
            sum /= cnt;
            Color c = s.ForeColor;
            if (c.IsEmpty || c == Color.Transparent)
            {
                c = sum >= 128 ? Color.Black : Color.White;
            }
            else
            {
                double lum = Luminance(c);
                if (sum >= 127)
                {
                    if (lum >= 128)
                    {

                        int dif = Math.Max(80, Math.Min(Math.Min(128, (int)c.G), Math.Min(c.R, c.B)));
                        c = Color.FromArgb(Math.Max(0, c.R - dif), Math.Max(0, c.G - dif), Math.Max(0, c.B - dif));
                        lum = Luminance(c);
                    }
                    if (Math.Abs(sum - lum) < 128)
                    {
                        int dif = Math.Max(60, 128 - (int)Math.Abs(sum - lum));
                        c = Color.FromArgb(Math.Max(0, c.R - dif), Math.Max(0, c.G - dif), Math.Max(0, c.B - dif));
                    }
                }
                else
                {
                    if (lum < 128)
                    {
                        int dif = Math.Max(80, Math.Min(Math.Min(128, 255 - c.G), Math.Min(255 - c.R, 255 - c.B)));
                        c = Color.FromArgb(Math.Min(255, c.R + dif), Math.Min(255, c.G + dif), Math.Min(255, c.B + dif));
                        lum = Luminance(c);
                    }
                    if (Math.Abs(sum - lum) < 128)
                    {
                        int dif = Math.Max(60, 128 - (int)Math.Abs(sum - lum));
                        c = Color.FromArgb(Math.Min(255, c.R + dif), Math.Min(255, c.G + dif), Math.Min(255, c.B + dif));
                    }
                }
            }
            if (!s.ForeColor.Equals(c)) s.ForeColor = c;
            if (s.Hot != null)
            {
                EnsureReadableForeColor(s.Hot);
            }
        }

        private static double Luminance(Color color)
        {
            return (color.R * 299 + color.G * 587 + color.B * 114) / 1000;
        }
        #endregion
    }

    /// <summary>
    /// The <see cref="PaletteOffice2016"/> is the class containing appearance settings of all components in the <see cref="MisaVia"/> 
    /// and <see cref="ScheduleView"/> composite control that use the same scheduler as a root for resource lookup. 
    /// This class is used by VS2016 themes.
    /// </summary>
    public class PaletteOffice2016 : Palette
    {
        /// <summary>
        /// <para>Sets the color of elements containing text - selected time slot, non-working time, selected categories.</para>
        /// <para> Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2016Colorful"/>, <see cref="PaletteType.Office2016Dark"/>.</para>
        /// </summary>
        public Color AccentColor = Color.Empty;
        /// <summary>
        /// <para>Sets the color of navigation buttons and things like time indicator and date box of WeekView.</para>
        /// <para>Used by the ScheduleControl with all themes.</para>
        /// <para>Used by the ScheduleView only with <see cref="PaletteType.Office2016Colorful"/>, <see cref="PaletteType.Office2016Dark"/>.</para>
        /// </summary>
        public Color TodayColor = Color.Empty;

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="PaletteOffice2016"/> class.</para>
        /// </summary>
        /// <param name="type">One of the <see cref="PaletteType"/> constants.</param>
        public PaletteOffice2016(PaletteType type)
            : base(type)
        {
        }
        /// <summary>
        /// <para>Initializes a new instance of the <see cref="PaletteOffice2016"/> class.</para>
        /// </summary>
        /// <param name="type">One of the <see cref="PaletteType"/> constants.</param>
        /// <param name="accentColor">The color of elements containing text - selected time slot, non-working time, selected categories. Sets the <see cref="AccentColor"/> property.</param>
        /// <param name="headerColor">The color of day names row header. Sets the <see cref="Palette.DayHeaderBackground"/> property.</param>
        /// <param name="todayColor">The color of navigation buttons and things like time indicator and date box of WeekView. Sets the <see cref="TodayColor"/> property.</param>
        /// <param name="selection">The color of the selection. Sets the <see cref="Palette.SelectedDay"/> and <see cref="Palette.SelectedSlot"/> properties.</param>
        public PaletteOffice2016(PaletteType type, Color accentColor, Color headerColor, Color todayColor, Color selection)
            : base(type)
        {
            AccentColor = accentColor;
            TodayColor = todayColor;
            DayHeaderBackground = headerColor;
            SelectedDay = SelectedSlot = selection;
        }

        /// <summary>
        /// <para>Returns the color that is used in the capture image of the Schedule.</para>
        /// </summary>
        public override Color KeyColor
        {
            get
            {
                return AccentColor;
            }
        }

        internal override void UpdateStyles(ScheduleTheme theme)
        {
            UpdateSlotStyles(theme);
            Common = ApplyStyleColors(theme.Common, AlternateMonth, Color.Empty, Border);
            MonthViewGridHeader.BackColor = DayHeaderBackground;
            NavigationPane = ApplyStyleColors(theme.NavigationPane, AccentColor, Color.Empty, AccentColor);
            NavigationPane.Hot.BackColor = PaletteType == PaletteType.Office2016Dark ? TodayColor : DayHeaderBackground;
            EnsureReadableForeColor(NavigationPane);
            DayViewDayName = ApplyStyleColors(theme.DayViewDayName, DayHeaderBackground, Color.Empty, DayHeaderBackground);
            EnsureReadableForeColor(DayViewDayName);
            MonthDayHeader = ApplyStyleColors(theme.MonthDayHeader, Color.Empty, Color.Empty, Color.Empty);
            MonthDayHeaderSelected = ApplyStyleColors(theme.MonthDayHeader, SelectedDay, Color.Empty, Color.Empty);
            EnsureReadableForeColor(MonthDayHeaderSelected);
            WeekDayHeader = ApplyStyleColors(theme.WeekDayHeader, Color.Empty, Color.Empty, Color.Empty);
            WeekDayHeaderSelected = ApplyStyleColors(theme.WeekDayHeader, SelectedDay, Color.Empty, Color.Empty);
            EnsureReadableForeColor(WeekDayHeaderSelected);
            WeekTab = ApplyStyleColors(theme.WeekTab, Color.Empty, Color.Empty, Color.Empty);
            EnsureReadableForeColor(WeekTab);
            DayViewHeader = ApplyStyleColors(theme.DayViewHeader, Color.Empty, Color.Empty, Color.Empty);
            DayViewHeaderSelected = ApplyStyleColors(theme.DayViewHeader, SelectedDay, Color.Empty, Color.Empty);
            TodayHeader = ApplyStyleColors(theme.Today, TodayColor, Color.Empty, TodayColor);
        }
        internal void CopyColorsFrom(Palette palette)
        {
            AlternateMonth = palette.AlternateMonth;
            Border = palette.Border;
            DayHeaderBackground2 = palette.DayHeaderBackground2;
            DayHeaderBorder = palette.DayHeaderBorder;
            MonthGridBorder = palette.MonthGridBorder;
            MonthGridText = palette.MonthGridText;
            FreeHour = palette.FreeHour;
            WorkHour = palette.WorkHour;
            WorkHourBorder = palette.WorkHourBorder;
            WorkHourLightBorder = palette.WorkHourLightBorder;
            FreeHourBorder = palette.FreeHourBorder;
            FreeHourLightBorder = palette.FreeHourLightBorder;
        }
        internal override Style GetDayStyle()
        {
            return _theme.Common;
        }
        internal override Color GetTodayColor()
        {
            return TodayColor;
        }
        internal override Color GetTitleBorder()
        {
            return TodayColor;
        }
        internal override Color GetTitleBackground()
        {
            return AccentColor;
        }

        /// <summary>
        /// <para>Initializes the theme and palette with the values serialized into the XML document.</para>
        /// </summary>
        /// <param name="node">XmlNode element.</param>
        internal override void FromXml(XmlNode node)
        {
            base.FromXml(node);
#if !WPF
            TypeConverter cvt = TypeDescriptor.GetConverter(typeof(Color));
            XmlNode pNode = node.SelectSingleNode("AccentColor");
            AccentColor = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
            pNode = node.SelectSingleNode("TodayColor");
            TodayColor = (pNode == null) ? Color.Empty : (Color)cvt.ConvertFromInvariantString(pNode.InnerText);
#endif
        }

        /// <summary>
        /// <para>Collects property values of the current object and places them into the XML document.</para>
        /// </summary>
        /// <param name="writer">XmlWriter that is used for writing.</param>
        internal override void ToXml(XmlWriter writer)
        {
            base.ToXml(writer);
#if !WPF
            TypeConverter cvt = TypeDescriptor.GetConverter(typeof(Color));
            if (AccentColor != Color.Empty)
            {
                writer.WriteElementString("AccentColor", cvt.ConvertToInvariantString(AccentColor));
            }
            if (TodayColor != Color.Empty)
            {
                writer.WriteElementString("TodayColor", cvt.ConvertToInvariantString(TodayColor));
            }
#endif
        }
    }
}
