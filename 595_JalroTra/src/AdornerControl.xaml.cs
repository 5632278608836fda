/*
 * Builds the drag-and-drop adorner's visual content by loading its XAML in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for AdornerControl.xaml
    /// </summary>
    public partial class AdornerControl : DragDropAdornerBase
    {
        public AdornerControl()
        {
            InitializeComponent();
            
        }
    }
}
