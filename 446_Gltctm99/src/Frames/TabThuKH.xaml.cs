/*
 * Code-behind for a tab page whose data grids pass their events to shared handlers. Record
 * activation and focus both pass txtP04 to OnDgvRecordActivated, the end of an edit passes the
 * edited cell, and the first load calls OnDataGridLoaded. The page also replaces the default
 * mouse-wheel scrolling.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using SmDefine;
using Infragistics.Windows.DataPresenter;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabThuKH.xaml
    /// </summary>
    public partial class TabThuKH
    {
        public TabThuKH()
        {
            InitializeComponent();
        }
        #region Nhom Thu huy dong von
        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP04);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = (XamDataGrid) sender;
            OnDataGridLoaded(dg);
            // Unsubscribing makes the setup run once per grid, since WPF can raise Loaded again
            // when the grid re-enters the visual tree.
            dg.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP04);
        }
        #endregion nhom thu hu dong von
       

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            // Each wheel event scrolls one line, up for a positive delta and down otherwise.
            // Marking the event handled stops the default scroll amount.
            if (e.Delta > 0) scrollViewer.LineUp(); else scrollViewer.LineDown();
            e.Handled = true;
        }
       
    }
}
