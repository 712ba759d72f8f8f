/*
 * Holds the theme format versions as Version objects for ordered comparison, as when
 * ThemeBrushHolder.ReadTheme tests reader.Version against Theme11Version. Alongside them are text
 * forms of each theme version and of the framework build paired with it. Each combined text joins
 * a theme version and a framework build with one space, so CombinedVersion20141Text is 1.1
 * 4.5.20141.20.
 */
using System;

namespace C1.Win.C1Themes.Shared
{
    internal static class ThemeVersions
    {
        /// <summary>
        /// Version compares component by component, so 1.1.1 sorts after 1.1 and before 1.1.2.
        /// </summary>
        internal static readonly Version Theme10Version = new Version("1.0");

        internal const string FrameworkVersionText = "4.5";
        internal const string ThemeVersion10Text = "1.0";
        internal const string FrameworkBuild20133Text = "4.5.20133.12";
        internal const string CombinedVersion20133Text = ThemeVersion10Text + " " + FrameworkBuild20133Text;

        internal static readonly Version Theme11Version = new Version("1.1");

        internal const string FrameworkBuild20141Text = "4.5.20141.20";
        internal const string ThemeVersion11Text = "1.1";
        internal const string CombinedVersion20141Text = ThemeVersion11Text + " " + FrameworkBuild20141Text;

        internal static readonly Version Theme111Version = new Version("1.1.1");

        internal const string FrameworkBuild20141bText = "4.5.20141.30";
        internal const string ThemeVersion111Text = "1.1.1";
        internal const string CombinedVersion20141bText = ThemeVersion111Text + " " + FrameworkBuild20141bText;

        internal static readonly Version Theme112Version = new Version("1.1.2");

        internal const string FrameworkBuild20202Text = "4.5.20202.429";
        internal const string ThemeVersion112Text = "1.1.2";
        internal const string CombinedVersion20202Text = ThemeVersion112Text + " " + FrameworkBuild20202Text;

        internal static readonly Version Theme113Version = new Version("1.1.3");

        internal const string FrameworkBuild20202AltText = "4.5.20202.429";
        internal const string ThemeVersion113Text = "1.1.3";
        internal const string CombinedVersion20202AltText = ThemeVersion113Text + " " + FrameworkBuild20202AltText;
    }
}
