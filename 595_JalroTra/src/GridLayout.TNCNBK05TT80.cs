using System.Windows;

namespace JalroTra
{
    /// <summary>
    /// The position number a filter window gives a child of a GridLayout (046_TNCNBK05TT80 FrmLoc:
    /// sm:GridLayout.Index="1003" on a box that also has Grid.Row and Grid.Column). No code in the
    /// tree reads it, so the layout only holds the value; the child is placed by its row and column.
    /// </summary>
    public partial class GridLayout
    {
        public static readonly DependencyProperty IndexProperty = DependencyProperty.RegisterAttached("Index",
            typeof(int), typeof(GridLayout), new PropertyMetadata(0));

        public static int GetIndex(DependencyObject element)
        {
            return (int)element.GetValue(IndexProperty);
        }

        public static void SetIndex(DependencyObject element, int value)
        {
            element.SetValue(IndexProperty, value);
        }
    }
}
