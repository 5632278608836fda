using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace Insoctpxf
{
    /// <summary>
    /// Print window of the voucher shown (V_In), after 303_Insoctpng's FrmIn. dsSource is filled
    /// when the window is made, so V_In can adjust it before ShowDialog: the header (TablePH), the
    /// detail lines (TableCT) and the currency list (TableNTInfo). An e-invoice voucher (isND51)
    /// takes the report forms of its ma_file, else those of the command's rep_file.
    /// </summary>
    public partial class FrmIn : Form
    {
        public DataSet dsSource = new DataSet();
        private bool IsND51;

        public FrmIn(bool isND51)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            IsND51 = isND51;
            GridSearch.LocalSysObj = StartupBase.SysObj;
            string ma_file = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString().Trim();
            GridSearch.ReportGroupName = (IsND51 && ma_file != string.Empty) ? ma_file : StartUpTrans.CommandInfo["rep_file"].ToString();
            dsSource.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable("TablePH"));
            dsSource.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable("TableCT"));
            dsSource.Tables.Add(StartUp.GetDmnt());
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
