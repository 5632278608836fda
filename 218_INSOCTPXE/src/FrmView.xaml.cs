using System.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace INSOCTPXE
{
    /// <summary>
    /// Lists the receipts found by FrmINSOCTPXE_LocPN (headers of table 0, with the lines of
    /// table 1 of the active one below) for the user to take one; isOk tells whether one was
    /// taken, GrdBrowse.ActiveRecord which.
    /// </summary>
    public partial class FrmView : JalroTra.Form
    {
        public bool isOk = false;
        private readonly DataSet ds;

        public FrmView(DataSet ds)
        {
            InitializeComponent();
            this.ds = ds;
            GrdBrowse.DataSource = ds.Tables[0].DefaultView;
            GrdBrowseCt.DataSource = new DataView(ds.Tables[1]);
            if (ds.Tables[0].DefaultView.Count > 0) ShowLines(ds.Tables[0].DefaultView[0]);
        }

        private void ShowLines(DataRowView header)
        {
            ((DataView)GrdBrowseCt.DataSource).RowFilter = "stt_rec = '" + header["stt_rec"].ToString().Replace("'", "''") + "'";
        }

        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            if (record != null && record.DataItem is DataRowView) ShowLines((DataRowView)record.DataItem);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (GrdBrowse.ActiveRecord == null) return;
            isOk = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;
            isOk = false;
            Close();
        }
    }
}
