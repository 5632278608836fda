/*
 * Holds a bool and a string as WPF dependency properties, so values set from code can take part in
 * bindings and change notification.
 */
using System.Windows;


namespace JalroTra
{
    public class CodeValueBindingObject : DependencyObject
    {
        /// <summary>
        /// Registered under the name "Value" with no metadata, so the property starts as false.
        /// </summary>
        public static DependencyProperty ValueTmp =
            DependencyProperty.Register("Value", typeof(bool), typeof(CodeValueBindingObject));

        public bool Value
        {
            get { return (bool)GetValue(ValueTmp); }
            set { SetValue(ValueTmp, value); }
        }

        /// <summary>
        /// Metadata makes Text start as an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CodeValueBindingObject), new UIPropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
