using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace INSocthda
{
    /// <summary>
    /// The invoice's buyer as printed on it (tax code, name, address, e-invoice mail) on the
    /// current header row. ShowMode 1 keeps every field editable even when the customer list
    /// already has a tax code. OK writes the fields back; isError stays true unless OK saved them.
    /// </summary>
    public partial class FrmKHInfo : Form
    {
        public int ShowMode = 0;
        public bool isError = true;

        public FrmKHInfo()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            txtMaSoThue.Text = dr["ma_so_thue"].ToString().Trim();
            txtTenkh.Text = dr["ten_kh_thue"].ToString().Trim();
            txtDiaChi.Text = dr["dia_chi"].ToString().Trim();
            txtemail_hddt.Text = dr["e_mail_hddt"].ToString().Trim();
            bool locked = ShowMode != 1 && dr["ma_so_thue_dmkh"].ToString().Trim() != "";
            txtMaSoThue.IsReadOnly = locked;
            txtTenkh.IsReadOnly = locked;
            txtDiaChi.IsReadOnly = locked;
            txtTenkh.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string mst = txtMaSoThue.Text.Trim();
            if (mst != "" && !SysFunc.CheckSumMaSoThue(mst) && !Sys.Option.M_MST_CHECK.Equals("1"))
            {
                ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaSoThue.Focus();
                return;
            }
            DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            dr["ma_so_thue"] = mst;
            dr["ten_kh_thue"] = txtTenkh.Text.Trim();
            dr["dia_chi"] = txtDiaChi.Text.Trim();
            dr["e_mail_hddt"] = txtemail_hddt.Text.Trim();
            isError = false;
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
