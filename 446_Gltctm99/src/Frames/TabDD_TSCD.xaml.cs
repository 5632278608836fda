/*
 * Tab page frame whose grid events pass to helpers inherited from Frame, each paired with the
 * txtP08 control. It also replaces the mouse-wheel behaviour of its scroll viewer with
 * line-by-line scrolling of the whole page.
 */
using Microsoft.Win32;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Gltctm99.Frames
{
    public partial class TabDD_TSCD : Frame
    {
        public TabDD_TSCD()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP08);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            OnDataGridLoaded(dataGrid);
            // Unsubscribing after the first call makes OnDataGridLoaded run once per grid, even
            // though WPF can raise Loaded again when the grid re-enters the visual tree.
            dataGrid.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            // Gaining focus runs the same routine as activating a record, so entering the grid by
            // keyboard or click updates txtP08 as well.
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP08);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer sv = sender as ScrollViewer;
            // Moves one line per wheel event, whatever the size of Delta. A Delta of 0 counts as a
            // downward scroll.
            if (e.Delta > 0)
                sv.LineUp();
            else
                sv.LineDown();
            // Marking the preview event handled keeps inner controls such as the grid from
            // scrolling themselves, so the page always scrolls.
            e.Handled = true;
        }
    }
}
