/*
 * Code-behind for a tab page that routes grid events to the inherited OnDgvRecordActivated,
 * OnDataGridLoaded and OnDgvEditModeEnded helpers, always pairing activation and focus events with
 * the txtDPPT field. Its scroll viewer moves one line per wheel step instead of using the default
 * wheel scroll.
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

    public partial class TabThue : Frame
    {
        public TabThue()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtDPPT);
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
            OnDgvRecordActivated(sender as XamDataGrid, txtDPPT);
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtDPPT);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            // A positive Delta means the wheel was rolled away from the user (120 per notch on a
            // standard mouse) and scrolls up one line. A negative or zero Delta scrolls down one
            // line.
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();

            // Marking the preview event handled stops the default wheel scrolling and keeps the
            // bubbling MouseWheel from reaching inner controls such as the grids.
            e.Handled = true;
        }
    }
}
