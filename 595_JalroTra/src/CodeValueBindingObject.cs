/*
 * Holds a bool Value and a string Text as dependency properties on a plain DependencyObject, so
 * either can take part in a binding.
 */
using System.Windows;

namespace JalroTra
{
    public class CodeValueBindingObject : DependencyObject
    {

        /// <summary>
        /// Registered under the name "Value", so bindings and XAML use that name rather than the
        /// field's. With no metadata its default is false.
        /// </summary>
        public static DependencyProperty ValueTmp =
    DependencyProperty.Register("Value", typeof(bool),
    typeof(CodeValueBindingObject));


        public bool Value
        {
            get { return (bool)GetValue(ValueTmp); }
            set { SetValue(ValueTmp, value); }

        }

        public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register("Text", typeof(string),
      typeof(CodeValueBindingObject),
      new UIPropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }

        }

      
    }
}
