/*
 * Code-behind for a frame that passes its grid's record activation to the inherited Frame helper,
 * with txtDGTC as the linked text box. It also runs the grid's one-time load setup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;
using Sm;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Documents.Excel;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using NorvaVia;
using JalroTra;
namespace Gltctm99.Frames
{
    /// <summary>
    /// Interaction logic for TabEnd.xaml
    /// </summary>
    public partial class TabEnd : Frame
    {
        public TabEnd()
        {
            InitializeComponent();
        }

        private void dgvP01_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            OnDgvRecordActivated(sender as XamDataGrid, txtDGTC);
        }
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dgv = (XamDataGrid)sender;
            OnDataGridLoaded(dgv);
            // Detaching the handler limits the setup to the first Loaded event, because Loaded
            // fires again each time the grid re-enters the visual tree.
            dgv.Loaded -= DataGrid_Loaded;
        }
    }
}
