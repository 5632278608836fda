/*
 * Code-behind for a page of XamDataGrid tables inside a ScrollViewer. Grid events go to helpers
 * inherited from Frame, and txtP03 is the text box paired with record activation and focus. Each
 * grid runs its load setup once, and wheel input always scrolls the outer page line by line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Britevex.Windows;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabDTTC.xaml
    /// </summary>
    public partial class TabDTTC : Frame
    {
        public TabDTTC()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // An `as` cast hands null to the helper if the sender is not a XamDataGrid.
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP03);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid mDataGridView = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            OnDataGridLoaded(mDataGridView);
            // Removing the handler after first use limits setup to one run per grid. The new
            // delegate matches the subscribed one because delegate equality compares target and
            // method.
            mDataGridView.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }
        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP03);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer mPage = sender as ScrollViewer;
            // Positive Delta means the wheel turned away from the user, so the page moves up one
            // line.
            if (e.Delta > 0)
                mPage.LineUp();
            else
                mPage.LineDown();
            // Marking the preview event handled also stops the bubbling MouseWheel, so no child
            // control scrolls.
            e.Handled = true;
        }
    }
}
