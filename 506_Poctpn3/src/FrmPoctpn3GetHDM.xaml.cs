// The purchase-contract picker btnChonHDM_Click opens, written for 506_Poctpn3.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace Poctpn3
{
    /// <summary>
    /// Picks the purchase contract whose lines replace the voucher's lines: OK loads the contract
    /// matching the number, supplier and dates into dsHdm (table 0 the contract with its ma_nt,
    /// table 1 its lines with so_luong, gia0/gia_nt0, tien0/tien_nt0, as the caller reads them) and
    /// sets isOk. The procedure name [Poctpn3-GetHDM] is a guess in the family's [Module-Action]
    /// naming; the values go as parameters.
    /// </summary>
    public partial class FrmPoctpn3GetHDM : Form
    {
        public DataSet dsHdm;
        public bool isOk = false;

        public FrmPoctpn3GetHDM()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            // The supplier of the voucher is proposed.
            txtMa_kh.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtSo_hdm.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!txtNgay_ct2.IsValueValid || (txtNgay_ct1.dValue != new DateTime() && txtNgay_ct2.dValue != new DateTime() && txtNgay_ct1.dValue > txtNgay_ct2.dValue))
            {
                ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            SqlCommand cmd = new SqlCommand("exec [dbo].[Poctpn3-GetHDM] @so_hdm, @ma_kh, @ngay_ct1, @ngay_ct2, @ma_dvcs");
            cmd.Parameters.Add("@so_hdm", SqlDbType.VarChar).Value = txtSo_hdm.Text.Trim();
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMa_kh.Text.Trim();
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = txtNgay_ct1.dValue != new DateTime() ? (object)txtNgay_ct1.dValue : DBNull.Value;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = txtNgay_ct2.dValue != new DateTime() ? (object)txtNgay_ct2.dValue : DBNull.Value;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
            if (ds.Tables.Count < 2 || ds.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(1550, "Không có chứng từ nào như vậy! ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSo_hdm.Focus();
                return;
            }
            dsHdm = ds;
            isOk = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }
    }
}
