/*
 * Code-behind for a scrolling page whose data grid events are forwarded to the OnDataGridLoaded,
 * OnDgvRecordActivated and OnDgvEditModeEnded methods available to this frame. Record activation
 * and grid focus both pass txtP10 along with the grid. The mouse wheel moves the page's
 * ScrollViewer one line per event.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using SysLib;
using LorlaNor;
using SmErrorLib;
using SmDefine;
using System.Data.SqlClient;
using EditModeEndedEventArgs = Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs;




namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabTG_TSCDVH.xaml
    /// </summary>
    public partial class TabTG_TSCDVH : Frame
    {
        public TabTG_TSCDVH()
        {
            InitializeComponent();
        }

        #region Event Handlers
        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP10);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dgv = (XamDataGrid) sender;
            OnDataGridLoaded(dgv);
            // Unsubscribing means grid setup runs only once, even though WPF can raise Loaded
            // again when the page is reloaded.
            dgv.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the grid runs the same handling as activating a record, even when the
            // active record does not change.
            OnDgvRecordActivated(sender as XamDataGrid, txtP10);
        }
        private void Page_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var svw = sender as ScrollViewer;
            if (e.Delta > 0)
                svw.LineUp();
            else
                svw.LineDown();
            // Marking the preview event handled stops the grid inside the page from scrolling as
            // well, so only the page moves.
            e.Handled = true;
        }
        #endregion

    }

}
