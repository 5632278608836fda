/*
 * Adds two bindable settings to FormData for editing forms: Key, an empty string by default, and
 * IsEditMode, false by default.
 */
using System.Windows;

namespace JalroTra
{

    public class FormEditor : FormData
    {
        #region Dependency Properties

        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key",
            typeof(string), typeof(FormEditor), new UIPropertyMetadata(""));

        #endregion

        public static readonly DependencyProperty IsEditModeProperty = DependencyProperty.Register(
            "IsEditMode", typeof(bool), typeof(FormEditor),
            new UIPropertyMetadata(false));

        public string Key
        {
            get
            {
                return (string)this.GetValue(KeyProperty);
            }
            set
            {
                this.SetValue(KeyProperty, value);
            }
        }

        /// <summary>
        /// Because both are dependency properties, they can be set from XAML or bound, and changing
        /// them notifies bindings; this class never reads them itself.
        /// </summary>
        public bool IsEditMode
        {
            get { return (bool)this.GetValue(IsEditModeProperty); }
            set { this.SetValue(IsEditModeProperty, value); }
        }
    }

}
