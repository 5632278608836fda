/*
 * Sends this page's grid events to helpers inherited from Frame. Record activation, focus and
 * keyboard focus all pass the grid with txtP21 to OnDgvRecordActivated, so every way of landing in
 * a grid has the same effect. Ended cell edits go to OnDgvEditModeEnded, and each grid's first
 * Loaded goes to OnDataGridLoaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabDuphong.xaml
    /// </summary>
    public partial class TabDuphong : Frame
    {
        public TabDuphong()
        {
            InitializeComponent(); 
        }

        void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, this.txtP21);
        }

        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = (XamDataGrid)sender;
            OnDataGridLoaded(grid);
            // WPF can raise Loaded again when the grid re-enters the visual tree, so unhooking
            // here limits OnDataGridLoaded to one call per grid.
            grid.Loaded -= DataGrid_Loaded;
        }

        void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, this.txtP21);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();
            // Marking the tunnelling event handled keeps child grids from scrolling as well. A
            // positive Delta moves up one line; zero or negative moves down.
            e.Handled = true;
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, this.txtP21);
        }
    }
}
