/*
 * Passes this page's grid events to helpers inherited from Frame. Record activation and focus send
 * the grid with txtP11 to OnDgvRecordActivated, and ended cell edits go to OnDgvEditModeEnded. A
 * grid's first Loaded goes to OnDataGridLoaded, and the mouse wheel scrolls the page's
 * ScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabTG_TSCDTC.xaml
    /// </summary>
    public partial class TabTG_TSCDTC : Frame
    {
        public TabTG_TSCDTC()
        {
            InitializeComponent();
        }
        
        void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, this.txtP11);
        }
        
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = (XamDataGrid)sender;
           
            OnDataGridLoaded(grid);
            
            // Loaded may fire again after the grid is reattached to the visual tree; unhooking
            // keeps the setup to one run per grid.
            grid.Loaded -= DataGrid_Loaded;
        }

        void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, this.txtP11);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (e.Delta > 0)
                scrollViewer.LineUp();
            else
                scrollViewer.LineDown();
            // Handling the preview event stops inner controls from scrolling too, so each notch
            // moves the page one line: up for positive Delta, otherwise down.
            e.Handled = true;
        }
    }
}
