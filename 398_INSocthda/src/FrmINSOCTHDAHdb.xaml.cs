using System;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace INSocthda
{
    /// <summary>
    /// Filter of the sale invoice lines to take (LaySLHDB): customer, date range and
    /// invoice number, read by StartUp.GetDhb2 after OK.
    /// </summary>
    public partial class FrmINSOCTHDAHdb : Form
    {
        public FrmINSOCTHDAHdb()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void FrmINSOCTHDAHdb_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kh.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
            txtNgay_ct1.Value = StartupBase.SysObj.GetSysVar("M_NGAY_CT1");
            txtNgay_ct2.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
            txtMa_kh.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.Value != null && txtNgay_ct1.Value != DBNull.Value && txtNgay_ct2.Value != null && txtNgay_ct2.Value != DBNull.Value
                && Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
            {
                ExMessageBox.Show(1555, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            DialogResult = true;
        }
    }
}
