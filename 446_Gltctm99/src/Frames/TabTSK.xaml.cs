/*
 * Connects this page's grids to the inherited Frame helpers. Activated records and focus pass the
 * grid with txtP13 to OnDgvRecordActivated, and ended cell edits reach OnDgvEditModeEnded. First
 * loads go to OnDataGridLoaded, and the wheel scrolls the page a line at a time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;


namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabTSK.xaml
    /// </summary>
    public partial class TabTSK : Frame
    {
        public TabTSK()
        {
            InitializeComponent();
        }

        void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, this.txtP13);
        }

        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = (XamDataGrid)sender;

            OnDataGridLoaded(grid);

            // The grid can be loaded more than once, for instance when it is re-shown; detaching
            // here means OnDataGridLoaded runs just once for it.
            grid.Loaded -= DataGrid_Loaded;
        }

        void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, this.txtP13);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();
            // Setting Handled on the preview event blocks inner scrolling. Positive Delta gives
            // LineUp; zero or negative gives LineDown.
            e.Handled = true;
        }
    }
}
