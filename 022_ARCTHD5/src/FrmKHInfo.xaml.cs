using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace ARCTHD5
{
    /// <summary>
    /// The buyer shown on the invoice (ten_kh_thue, dia_chi, ma_so_thue, e_mail_hddt of the header
    /// shown), after INSOCTPN4's FrmKHInfo. Blank values start from the customer list's (the
    /// *_dmkh columns). isError stays true unless OK saved them; ShowMode 1 (the buyer override
    /// button) keeps every box editable.
    /// </summary>
    public partial class FrmKHInfo : Form
    {
        public bool isError = true;
        public int ShowMode = 0;

        public FrmKHInfo()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string ten_kh_thue = row["ten_kh_thue"].ToString().Trim();
            string dia_chi = row["dia_chi"].ToString().Trim();
            string ma_so_thue = row["ma_so_thue"].ToString().Trim();
            string e_mail_hddt = row["e_mail_hddt"].ToString().Trim();
            if (ten_kh_thue == "") ten_kh_thue = row["ten_kh_dmkh"].ToString();
            if (dia_chi == "") dia_chi = row["dia_chi_dmkh"].ToString();
            if (ma_so_thue == "") ma_so_thue = row["ma_so_thue_dmkh"].ToString();
            if (e_mail_hddt == "") e_mail_hddt = row["e_mail_hddt_dmkh"].ToString();
            txtTenkh.Text = ten_kh_thue;
            txtDiaChi.Text = dia_chi;
            txtMaSoThue.Text = ma_so_thue;
            txtemail_hddt.Text = e_mail_hddt;

            // A customer that has a tax code in the list keeps its name, address and code.
            bool isReadOnly = ShowMode != 1 && row["ma_so_thue_dmkh"].ToString().Trim() != "";
            txtTenkh.IsReadOnly = txtDiaChi.IsReadOnly = txtMaSoThue.IsReadOnly = isReadOnly;
            if (isReadOnly)
                txtemail_hddt.Focus();
            else
                txtMaSoThue.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string ma_so_thue = txtMaSoThue.Text.Trim();
            if (ma_so_thue != "" && !SysFunc.CheckSumMaSoThue(ma_so_thue) && StartUpTrans.M_MST_CHECK.Trim() == "2")
            {
                ExMessageBox.Show(970, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaSoThue.Focus();
                return;
            }
            if (txtemail_hddt.Text.Trim() != "" && !StartUpTrans.IsValidEmail(txtemail_hddt.Text.Trim()))
            {
                ExMessageBox.Show(3140, "Thư điện tử hđđt không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtemail_hddt.Focus();
                return;
            }
            DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            row["ten_kh_thue"] = txtTenkh.Text;
            row["dia_chi"] = txtDiaChi.Text;
            row["ma_so_thue"] = txtMaSoThue.Text;
            row["e_mail_hddt"] = txtemail_hddt.Text;
            row["is_show_vat"] = 1;
            isError = false;
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isError = true;
            Close();
        }
    }
}
