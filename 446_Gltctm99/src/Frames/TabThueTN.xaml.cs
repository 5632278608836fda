/*
 * Code-behind for a tab page whose grids pass record activation, focus and keyboard focus to the
 * inherited OnDgvRecordActivated together with the txtP22 field. It runs the shared grid setup
 * once per grid on load, passes each finished cell edit on, and turns each wheel step into a
 * single line scroll.
 */
namespace Gltctm99.Frames
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using JalroTra;

    public partial class TabThueTN : Frame
    {
        public TabThueTN()
        {
            InitializeComponent();
        }



        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP22);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = (XamDataGrid)sender;
            OnDataGridLoaded(dg);
            // Unsubscribing here keeps OnDataGridLoaded from running a second time when Loaded
            // fires again.
            dg.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            // Hands the grid and the cell that has just left edit mode to the inherited
            // OnDgvEditModeEnded.
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP22);
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP22);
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
