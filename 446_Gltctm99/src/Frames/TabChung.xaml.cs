/*
 * Frame tab whose grid handlers forward to the base Frame, passing dgvP01's activation with txtP01
 * and running load setup once per grid.
 */
using Infragistics.Windows.DataPresenter.Events;

namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabChung.xaml
    /// </summary>
    public partial class TabChung : Frame
    {
        public TabChung()
        {
            InitializeComponent();
        }

        #region Grid

        private void dgvP01_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as Infragistics.Windows.DataPresenter.XamDataGrid, txtP01);
        }

        private void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var dgv = (Infragistics.Windows.DataPresenter.XamDataGrid)sender;
            OnDataGridLoaded(dgv);

            // remove event
            dgv.Loaded -= DataGrid_Loaded;
        }

        #endregion

    }
}
