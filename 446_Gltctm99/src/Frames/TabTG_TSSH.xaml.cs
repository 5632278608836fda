/*
 * Code-behind for a page of editable XamDataGrid tables whose events are forwarded to helpers on
 * the Frame base. Record activation and grid focus both pass txtP09 as the paired text box. Load
 * setup runs once per grid before the handler detaches, and wheel scrolling is taken over by the
 * page's ScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Britevex.Windows;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabTG_TSSH.xaml
    /// </summary>
    public partial class TabTG_TSSH : Frame
    {
        public TabTG_TSSH()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP09);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid mDataGridView = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            // The hard cast throws if the sender is not a XamDataGrid, unlike the `as` casts in
            // the other handlers.
            OnDataGridLoaded(mDataGridView);
            // Detaching here means a later Loaded for the same grid, such as after it is
            // re-parented, skips setup.
            mDataGridView.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }
        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // The cell that just left edit mode goes to the shared handler together with its grid.
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP09);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer mPage = sender as ScrollViewer;
            if (e.Delta > 0)
                mPage.LineUp();
            else
                mPage.LineDown();
            // Without this, an inner grid would consume the wheel and the page would stop
            // scrolling.
            e.Handled = true;
        }
    }
}
