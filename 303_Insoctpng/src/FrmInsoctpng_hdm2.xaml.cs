using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;

namespace Insoctpng
{
    /// <summary>
    /// The purchase invoice lines StartUp.GetDhm2 found (GrdPx): the user ticks chon and types the
    /// quantity received (sl_pn); OK hands the ticked lines to LaySLHDM as SelectedRows.
    /// </summary>
    public partial class FrmInsoctpng_hdm2 : Form
    {
        public DataRowView[] SelectedRows = new DataRowView[0];

        public FrmInsoctpng_hdm2()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            GrdPx.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            DataView view = GrdPx.DataSource as DataView;
            if (view != null)
                SelectedRows = view.Cast<DataRowView>().Where(x => x["chon"] != System.DBNull.Value && System.Convert.ToBoolean(x["chon"])).ToArray();
            DialogResult = true;
        }
    }
}
