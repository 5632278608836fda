/*
 * Page frame code-behind that forwards XamDataGrid events to the OnDgv and OnDataGrid helpers.
 * Record activation, grid focus and keyboard focus all call the same record-activated helper with
 * txtPTNB, so any of the three refreshes it the same way. Each grid's load setup runs once, and
 * wheel scrolling moves one line per notch.
 */
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System.Windows;
using System.Windows.Controls;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabCotuc.xaml
    /// </summary>
    public partial class TabCotuc : Frame
    {
        public TabCotuc()
        {
            InitializeComponent();
        }

      

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtPTNB);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var xamDataGrid = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;

            OnDataGridLoaded(xamDataGrid);

            // Detaching here keeps setup from running again when WPF raises Loaded a second time,
            // as it does when the grid re-enters the visual tree.
            xamDataGrid.Loaded -= DataGrid_Loaded;
        }
        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtPTNB);
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtPTNB);
        }

        private void Page_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // A positive Delta (wheel turned away from the user) scrolls up. Zero or negative
            // scrolls down.
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();
            // Handling the preview event suppresses the default wheel scroll, so only the
            // single-line step applies.
            e.Handled = true;

           
        }

    }
}
