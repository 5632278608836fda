using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace Apctpn9
{
    /// <summary>
    /// Print window of the voucher (F7): V_In puts the voucher, its lines (padded to so_dong_in)
    /// and the currencies in DsPrint; the report forms are those of the command's rep_file,
    /// filled from DsPrint (as the print windows of the other modules).
    /// </summary>
    public partial class FrmPrintApctpn9 : Form
    {
        public DataSet DsPrint = new DataSet();

        public FrmPrintApctpn9()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = DsPrint;
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_In(1);
            Close();
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_Xem();
            Close();
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
