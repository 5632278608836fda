/*
 * Code-behind for a page of XamDataGrid tables inside a ScrollViewer. It forwards grid events to
 * helpers inherited from Frame, with txt26 as the text box paired with record activation. Besides
 * record activation and focus, keyboard focus on one grid also triggers that update. Load setup
 * runs once per grid, and wheel input scrolls the page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Britevex.Windows;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabTTKhai.xaml
    /// </summary>
    public partial class TabTTKhai : Frame
    {
        public TabTTKhai()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // The active record's change is reported together with txt26, so that box reflects the
            // grid in use.
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txt26);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid mDataGridView = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            OnDataGridLoaded(mDataGridView);
            // One setup per grid, since WPF can raise Loaded more than once for the same element.
            mDataGridView.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        private void dgv_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as Infragistics.Windows.DataPresenter.XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles, so focus landing on any cell or editor inside the grid also
            // reaches this handler.
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txt26);
        }        

        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Keyboard focus arriving on this grid repeats the activation path, so txt26 follows
            // keyboard navigation too.
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txt26);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer mPage = sender as ScrollViewer;
            // The step is one line regardless of Delta's size; a Delta of zero scrolls down.
            if (e.Delta > 0)
                mPage.LineUp();
            else
                mPage.LineDown();
            // Handled here, the wheel reaches neither inner grids nor other controls, so the page
            // scrolls as a whole.
            e.Handled = true;
        }
    }
}
