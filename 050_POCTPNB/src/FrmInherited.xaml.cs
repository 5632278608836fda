using System.Data;
using System.Linq;
using System.Windows;
using DalnoLio;
using Infragistics.Windows.DataPresenter;

namespace POCTPNB
{
    /// <summary>
    /// Picks the lines a voucher takes over from earlier documents (LaySLHDM: the purchase-order
    /// lines of StartUp.GetDhm2). The lines are the second table of the set; chon ticks a line and
    /// sl_chon is the quantity taken. After ShowDialog returns true, SelectedRows holds the ticked
    /// lines.
    /// </summary>
    public partial class FrmInherited : Form
    {
        private DataSet data;

        /// <summary>
        /// The kind of document taken over, as the caller names it (2 = purchase order).
        /// </summary>
        public int Loai_kt { get; set; }

        public DataRowView[] SelectedRows = new DataRowView[0];

        public FrmInherited()
        {
            InitializeComponent();
        }

        public static FrmInherited Create(DataSet ds)
        {
            var frm = new FrmInherited();
            frm.data = ds;
            return frm;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (data == null || data.Tables.Count < 2) return;
            GrdCt.DataSource = data.Tables[1].DefaultView;
            if (GrdCt.Records.Count == 0) return;
            GrdCt.Focus();
            GrdCt.ActiveRecord = GrdCt.Records[0];
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The cell being edited is committed first, so a quantity still being typed counts.
            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var view = GrdCt.DataSource as DataView;
            if (view != null)
                SelectedRows = view.Cast<DataRowView>().Where(x => x["chon"] is bool && (bool)x["chon"]).ToArray();
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
