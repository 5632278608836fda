using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace ARCTHD5
{
    /// <summary>
    /// Print window of the voucher shown (V_In), after 303_Insoctpng's FrmIn: the report forms are
    /// those of the command's rep_file, filled with the voucher's header (table 0) and detail
    /// lines (table 1).
    /// </summary>
    public partial class FrmIn : Form
    {
        public DataSet DsPrint = new DataSet();

        public FrmIn()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DsPrint.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable("TablePH"));
            DsPrint.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable("TableCT"));
            GridSearch.DSource = DsPrint;
            txtSo_lien.Value = 1;
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            short so_lien = Convert.ToInt16(txtSo_lien.Value == null || txtSo_lien.Value == DBNull.Value ? 1 : txtSo_lien.Value);
            GridSearch.V_In(so_lien < 1 ? (short)1 : so_lien);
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
