using System.Windows;

namespace JalroTra
{
    public class CodeValueBindingObject : DependencyObject
    {
        public CodeValueBindingObject()
        {
        }

        /// <summary>
        /// An object made in code under its name with a start value: a bool start value (or type
        /// bool) goes to Value, any other to Text.
        /// </summary>
        public CodeValueBindingObject(string name, System.Type valueType, object value)
        {
            if (valueType == typeof(bool) || value is bool)
                Value = value is bool && (bool)value;
            else
                Text = value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Registered under the name "Value", which is the name bindings use; the Value wrapper
        /// below reads and writes through this field.
        /// </summary>
        public static DependencyProperty ValueTmp =
    DependencyProperty.Register("Value", typeof(bool),
    typeof(CodeValueBindingObject));


        public bool Value
        {
            get { return (bool)GetValue(ValueTmp); }
            set { SetValue(ValueTmp, value); }

        }

        /// <summary>
        /// Text defaults to an empty string, not null.
        /// </summary>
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
