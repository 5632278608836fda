/*
 * Hosts data grids and passes their activation, focus, first-load and edit-end events to handlers
 * inherited from Frame, with txtP06 as the target for activation and focus, while the mouse wheel
 * moves the page one line at a time.
 */
using LorlaNor;
using JalroTra;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Gltctm99.Models;

namespace Gltctm99.Frames
{
    public partial class TabNoXau : Frame
    {
        public TabNoXau()
        {
            this.InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP06);
        }


        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid dgv = (XamDataGrid)sender;
            OnDataGridLoaded(dgv);
            // Loaded fires again whenever the grid re-enters the visual tree, so unhooking here
            // runs the load setup only once.
            dgv.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid,txtP06);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as System.Windows.Controls.ScrollViewer;
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();
            // Marking the event handled stops the default wheel scroll from adding to the
            // single-line step.
            e.Handled = true;
        }

    }
}
