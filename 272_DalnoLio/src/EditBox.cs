/*
 * Adds a MultiLine attached property. Setting it through SetMultiLine also sets AcceptsReturn on a
 * TextBox; a null target is ignored on both get and set, and get then returns false.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public sealed class EditBox : DependencyObject
    {
        public static bool GetMultiLine(DependencyObject obj)
        {
            if (obj == null) return false;
            return (bool)obj.GetValue(MultiLineProperty);
        }

        public static void SetMultiLine(DependencyObject obj, bool value)
        {
            if (obj == null) return;
            try
            {
                if(obj is TextBox) (obj as TextBox).AcceptsReturn =value;
            }
            catch
            {
            }
            obj.SetValue(MultiLineProperty, value);
        }

        public static readonly DependencyProperty MultiLineProperty =
            DependencyProperty.RegisterAttached("MultiLine", typeof(bool), typeof(EditBox), new PropertyMetadata(false));
    }
}
