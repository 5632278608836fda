/*
 * Code-behind for a scrolling page of XamDataGrid tables. Each grid event is passed to a helper
 * inherited from Frame, and txtP08 is the text box paired with record activation and focus. Setup
 * runs once per grid, and the outer ScrollViewer takes over wheel scrolling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Britevex.Windows;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabDD_TSSH.xaml
    /// </summary>
    public partial class TabDD_TSSH : Frame
    {
        public TabDD_TSSH()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP08);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid mDataGridView = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            OnDataGridLoaded(mDataGridView);
            // Unhooking after the first call stops the inherited setup from running again when WPF
            // raises Loaded anew, for example after the grid re-enters the visual tree.
            mDataGridView.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {            
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus entering the grid runs the same path as activating a record, so txtP08 is
            // refreshed even when the active record has not changed.
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP08);
        }
        
        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer mPage = sender as ScrollViewer;
            // One line per event whatever its size: a Delta of 120 or 240 moves one line up, and
            // zero counts as down.
            if (e.Delta > 0)
                mPage.LineUp();
            else
                mPage.LineDown();
            // Handling the tunnelling event keeps inner grids from taking the wheel, so the whole
            // page scrolls.
            e.Handled = true;
        }
    }
}
