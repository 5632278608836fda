/*
 * Code-behind for a tab page that links its data grids to the inherited grid helpers and to the
 * txtP14 field. Activation and focus events share one call, grid setup runs once per grid on load,
 * and the page scrolls one line per wheel step.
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

    public partial class TabVay : Frame
    {
        public TabVay()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            // Called for record activation and for both focus events, so the same txtP14 handling
            // follows whichever of them happens.
            OnDgvRecordActivated(sender as XamDataGrid, txtP14);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = (XamDataGrid)sender;
            OnDataGridLoaded(dg);
            dg.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP14);
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP14);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();

            // Without this, the wheel would scroll by the default amount as well as by the single
            // line above.
            e.Handled = true;
        }
    }
}
