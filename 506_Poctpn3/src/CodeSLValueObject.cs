/*
 * Holds a single int as a WPF dependency property, so it can take part in bindings.
 */
using System.Windows;
namespace Poctpn3
{
    public class CodeSLValueObject : DependencyObject
    {
        public static DependencyProperty ValueTmp = DependencyProperty.Register("Value", typeof(int), typeof(CodeSLValueObject));
        public int Value
        {
            get { return (int)GetValue(ValueTmp); }
            set { SetValue(ValueTmp, value); }
        }
    }

}
