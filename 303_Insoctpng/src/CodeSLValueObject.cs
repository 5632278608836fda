using System;
using System.Windows;

namespace Insoctpng
{
    /// <summary>
    /// A bindable line count (Value, an int) that the window's bindings read, as the tax line
    /// count CtgtRecordCount. Built with its name, its type and its starting value.
    /// </summary>
    public class CodeSLValueObject : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(CodeSLValueObject));

        public CodeSLValueObject(string name, Type type, object defaultValue)
        {
            Name = name;
            Value = Convert.ToInt32(defaultValue);
        }

        public string Name { get; private set; }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
