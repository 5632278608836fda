/*
 * Code-behind for a tab page that forwards its data grids' activation, focus, load and edit events
 * to inherited handlers, and scrolls its page one line per mouse-wheel step. Record activation,
 * focus and keyboard focus all make the same call with the txt19 field, so any of the three leads
 * to the same handling.
 */
namespace Gltctm99.Frames
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using JalroTra;

    public partial class TabDanhthu : Frame
    {
        public TabDanhthu()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txt19);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = (XamDataGrid)sender;
            OnDataGridLoaded(dg);
            // Removing the handler after its first run means OnDataGridLoaded runs once per grid,
            // even when WPF raises Loaded again because the grid is re-added to the visual tree.
            dg.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txt19);
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txt19);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var so = sender as ScrollViewer;
            if (e.Delta > 0)
                so.LineUp();
            else
                so.LineDown();

            e.Handled = true;
        }
    }
}
