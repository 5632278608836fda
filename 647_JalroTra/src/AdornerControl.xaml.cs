using Infragistics.Windows.DragDrop;

namespace JalroTra
{
    /// <summary>
    /// AdornerControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AdornerControl : DragDropAdornerBase
    {
        /// <summary>
        /// Feedback visual that the Infragistics drag-and-drop framework shows while items are
        /// dragged.
        /// </summary>
        public AdornerControl()
        {
            InitializeComponent();
        }
    }
}
