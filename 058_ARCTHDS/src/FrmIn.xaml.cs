using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace ARCTHDS
{
    /// <summary>
    /// Print window of the invoice shown (V_In): the caller fills dsSource with LoadVoucher's
    /// TablePH/TableCT; the report forms are those of the series' ma_file (ND51) or the command's rep_file.
    /// </summary>
    public partial class FrmIn : Form
    {
        public DataSet dsSource = new DataSet();

        public FrmIn(bool isND51)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            if (isND51)
                GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
            else
                GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = dsSource;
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
