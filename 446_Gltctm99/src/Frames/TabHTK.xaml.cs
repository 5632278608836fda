using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;

namespace Gltctm99.Frames
{
    public partial class TabHTK : Frame
    {
        public TabHTK()
        {
            InitializeComponent();
        }

        private void dgv_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP07);
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid dataGrid = (XamDataGrid)sender;
            OnDataGridLoaded(dataGrid);
            dataGrid.Loaded -= this.DataGrid_Loaded;
        }

        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            OnDgvEditModeEnded(sender as XamDataGrid, e.Cell);
        }

        private void dgv_GotFocus(object sender, RoutedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtP07);
        }

        private void Page_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer owner = sender as ScrollViewer;
            if (e.Delta > 0)
                owner.LineUp();
            else
                owner.LineDown();
            e.Handled = true;
        }
    }
}
