/*
 * Page frame code-behind that passes XamDataGrid events to the OnDgv and OnDataGrid helpers.
 * Record activation, grid focus and keyboard focus all call one record-activated helper with
 * txtPPCT, so each path gives the same result. Each grid runs its load setup once, and the mouse
 * wheel scrolls line by line.
 */
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System.Windows;
using System.Windows.Controls;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabVon2.xaml
    /// </summary>
    public partial class TabVon2 : Frame
    {
        public TabVon2()
        {
            InitializeComponent();
        }

      

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtPPCT);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var xamDataGrid = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;

            OnDataGridLoaded(xamDataGrid);

            // Removing the handler stops the setup from repeating when the grid is reloaded,
            // because WPF fires Loaded again each time the element rejoins the visual tree.
            xamDataGrid.Loaded -= DataGrid_Loaded;
        }
        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtPPCT);
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtPPCT);
        }

        private void Page_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // The direction comes only from the sign of Delta. Above zero moves up, and zero or
            // below moves down.
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();
            // Marking the event handled stops WPF's built-in wheel scrolling from adding to this
            // one-line move.
            e.Handled = true;

           
        }

    }
}
