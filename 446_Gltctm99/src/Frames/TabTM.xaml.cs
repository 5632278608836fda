/*
 * Forwards this page's grid events to the inherited Frame helpers. Record activation and focus
 * hand the grid and txtP02 to OnDgvRecordActivated, and finished edits go to OnDgvEditModeEnded.
 * Each grid's first Loaded goes to OnDataGridLoaded, and wheel input becomes line scrolls of the
 * page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabTM.xaml
    /// </summary>
    public partial class TabTM : Frame
    {
        public TabTM()
        {
            InitializeComponent(); 
        }

        void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP02);
        }
        
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = (XamDataGrid)sender;

            OnDataGridLoaded(grid);

            // Removing the handler after its first run stops repeated Loaded events from setting
            // the same grid up again.
            grid.Loaded -= DataGrid_Loaded;
        }

        void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP02);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();
            // The handled flag keeps nested grids from also reacting to the wheel. Delta above
            // zero scrolls up a line; zero or below scrolls down.
            e.Handled = true;
        }
    }
}
