/*
 * Code-behind for a Frame-derived view that routes grid events to inherited helpers. Activating a
 * record or focusing a grid calls OnDgvRecordActivated with txtDTTC, ending a cell edit calls
 * OnDgvEditModeEnded, and OnDataGridLoaded runs on each grid's first load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gltctm99.Models;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;

namespace Gltctm99.Frames
{
    public partial class TabCP : Frame
    {
        public TabCP()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtDTTC); 
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid dataGrid = (XamDataGrid)sender;
            OnDataGridLoaded(dataGrid);
            // The hard cast expects this handler only on XamDataGrid elements; removing it
            // afterwards keeps later Loaded events from repeating the setup.
            dataGrid.Loaded -= this.DataGrid_Loaded; 
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        { 
            OnDgvRecordActivated(sender as XamDataGrid, txtDTTC); 
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtDTTC); 
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer owner = sender as ScrollViewer;
            if (e.Delta > 0)
                owner.LineUp();
            else
                owner.LineDown();

            // Set after the one-line scroll so the wheel event is not passed on to the grids
            // inside.
            e.Handled = true;
        }
    }
}
