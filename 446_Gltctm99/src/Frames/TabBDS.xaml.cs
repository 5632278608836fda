/*
 * Code-behind for a frame that forwards its grid events to helpers inherited from Frame. Record
 * activation and grid focus both pass txtP12 as the linked text box, edit-end passes the edited
 * cell, and each grid gets its one-time setup when it loads. A mouse-wheel turn over the page
 * scrolls it by one line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using JalroTra;
using Sm;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabBDS.xaml
    /// </summary>
    public partial class TabBDS : Frame
    {
        public TabBDS()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP12);
        }
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dgv = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            OnDataGridLoaded(dgv);
            // Unhooking after the first call keeps the grid setup from running again if the grid
            // is unloaded and loaded back into the visual tree.
            dgv.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        /// <summary>
        /// Focus is handled like record activation, so txtP12 is refreshed even when focus returns
        /// to a grid without a new record being activated.
        /// </summary>
        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP12);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var page = sender as ScrollViewer;
            if (e.Delta > 0)
                page.LineUp();
            else
                page.LineDown();
            // PreviewMouseWheel tunnels, so marking it handled stops the inner grids from
            // scrolling themselves as well.
            e.Handled = true;
        }
    }
}
