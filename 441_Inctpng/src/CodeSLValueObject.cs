using System.Windows;

namespace Inctpng
{
    /// <summary>
    /// A count the window's bindings read (the number of tax lines, FrmInctpng.CtgtRecordCount),
    /// as a dependency property "Value" so a MultiBinding follows its changes.
    /// </summary>
    public class CodeSLValueObject : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(CodeSLValueObject));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
