/*
 * Lists the tables from Startup.GetListTable in the XGTABLES grid and, when OK is confirmed, hands
 * the selected row to Startup.ImportFromXML and closes.
 */
using System.Data;
using System.Windows;
// ReSharper disable RedundantCast

using JalroTra;

namespace DataAnalysis
{
    /// <summary>
    ///     Interaction logic for FrmListTable.xaml
    /// </summary>
    public partial class FrmListTable
    {
        private readonly DataTable _dsTables;

        public FrmListTable()
        {
            InitializeComponent();
            _dsTables = Startup.GetListTable();
            if (_dsTables != null) XGTABLES.DataSource = _dsTables.DefaultView;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Nothing happens and the window stays open unless the active record is a data row
            // rather than another record type.
            if (XGTABLES.ActiveRecord != null && XGTABLES.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                Startup.ImportFromXML(XGTABLES.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord);
                Close();
            }
        }
    }
}
