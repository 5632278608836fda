using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;

namespace Insoctpxd
{
    /// <summary>
    /// Sales-order lines to issue from (LaySLDHB fills GrdPx with GetDHB's rows, lines already on
    /// the voucher pre-ticked in "chon"); OK hands back the ticked lines as SelectedRows.
    /// </summary>
    public partial class FrmInsoctpxd_dhb : Form
    {
        public FrmInsoctpxd_dhb()
        {
            InitializeComponent();
        }

        /// <summary>The ticked order lines, in grid order.</summary>
        public IEnumerable<DataRowView> SelectedRows
        {
            get
            {
                DataView dv = GrdPx.DataSource as DataView;
                if (dv == null) return Enumerable.Empty<DataRowView>();
                return dv.Cast<DataRowView>().Where(r => r["chon"] != System.DBNull.Value && System.Convert.ToBoolean(r["chon"])).ToList();
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            GrdPx.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
