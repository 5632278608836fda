using System;
using System.Windows;

namespace JalroTra
{
    /// <summary>
    /// Theme settings a filter window's style sets on its GridLayouts (090_Zcgtspdv ZcgtspdvLoc:
    /// the theme kind, colour and mode of the session, and the resource file of the master theme).
    /// No code in the tree reads or applies them and the theme file they name is in no part, so the
    /// layout only holds the values; it draws the same whatever they are.
    /// </summary>
    public partial class GridLayout
    {
        public static readonly DependencyProperty SmThemeStyleTypeProperty = DependencyProperty.Register("SmThemeStyleType",
            typeof(string), typeof(GridLayout), new UIPropertyMetadata(string.Empty));

        /// <summary>The theme kind of the session.</summary>
        public string SmThemeStyleType
        {
            get { return (string)GetValue(SmThemeStyleTypeProperty); }
            set { SetValue(SmThemeStyleTypeProperty, value); }
        }

        public static readonly DependencyProperty SmThemeColorProperty = DependencyProperty.Register("SmThemeColor",
            typeof(string), typeof(GridLayout), new UIPropertyMetadata(string.Empty));

        /// <summary>The theme colour of the session.</summary>
        public string SmThemeColor
        {
            get { return (string)GetValue(SmThemeColorProperty); }
            set { SetValue(SmThemeColorProperty, value); }
        }

        public static readonly DependencyProperty SmThemeModeProperty = DependencyProperty.Register("SmThemeMode",
            typeof(string), typeof(GridLayout), new UIPropertyMetadata(string.Empty));

        /// <summary>The theme mode of the session.</summary>
        public string SmThemeMode
        {
            get { return (string)GetValue(SmThemeModeProperty); }
            set { SetValue(SmThemeModeProperty, value); }
        }

        public static readonly DependencyProperty MasterThemeUriProperty = DependencyProperty.Register("MasterThemeUri",
            typeof(Uri), typeof(GridLayout), new UIPropertyMetadata(null));

        /// <summary>The pack URI of the master theme's resource file ("/Assembly;component/...xaml").</summary>
        public Uri MasterThemeUri
        {
            get { return (Uri)GetValue(MasterThemeUriProperty); }
            set { SetValue(MasterThemeUriProperty, value); }
        }
    }
}
