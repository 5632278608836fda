/*
 * Code-behind for a frame that forwards its grid events to helpers inherited from Frame, passing
 * txt18 as the linked text box. Record activation, plain focus and keyboard focus all go through
 * the same activation helper, so the text box follows whichever way the user enters a grid.
 * Edit-end passes the edited cell, and each grid runs its setup only once, when it first loads.
 * Mouse-wheel turns scroll the page one line per notch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using JalroTra;
using Sm;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Documents.Excel;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using NorvaVia;
using JalroTra;
namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabTraKhac.xaml
    /// </summary>
    public partial class TabTraKhac : Frame
    {
        public TabTraKhac()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txt18);
        }
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dgv = (XamDataGrid)sender;
            OnDataGridLoaded(dgv);
            // The handler is removed so that reloading the grid into the visual tree does not
            // repeat the setup.
            dgv.Loaded -= DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txt18);
        }

        /// <summary>
        /// Keyboard focus is handled separately from GotFocus so that tabbing into this grid also
        /// refreshes txt18.
        /// </summary>
        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txt18);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var page = sender as ScrollViewer;
            if (e.Delta > 0)
                page.LineUp();
            else
                page.LineDown();
            // Handling the tunnelling event here keeps the grids under the pointer from consuming
            // the wheel, so the whole page scrolls instead.
            e.Handled = true;
        }
    }
}
