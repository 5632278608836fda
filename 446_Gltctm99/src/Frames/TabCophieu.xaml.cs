/*
 * Frame tab that sends grid events to the base Frame. Record activation, focus and keyboard focus
 * all call OnDgvRecordActivated with txtP20, edit end passes the edited cell to
 * OnDgvEditModeEnded, and first load calls OnDataGridLoaded. A preview wheel handler scrolls the
 * page one line per event.
 */
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using System.Windows.Controls;
using JalroTra;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabCophieu.xaml
    /// </summary>
    public partial class TabCophieu : Frame
    {
        public TabCophieu()
        {
            InitializeComponent();
        }

        #region Grid

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP20);
        }

        private void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var dgv = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            OnDataGridLoaded(dgv);

            // remove event
            dgv.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // This repeats the activation call so the same base handling runs when focus arrives
            // without a record activation.
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP20);
        }

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP20);
        }
        #endregion

        #region Page Event

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A non-ScrollViewer sender gives null here and throws below. Delta 120 and 360 both
            // move one line up. Marking the event handled stops inner controls from also
            // scrolling.
            var tab = sender as ScrollViewer;
            if (e.Delta > 0)
                tab.LineUp();
            else
                tab.LineDown();
            e.Handled = true;
        }

        #endregion
    }
}
