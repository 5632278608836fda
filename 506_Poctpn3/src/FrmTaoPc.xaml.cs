// Written for 506_Poctpn3 after 441_Inctpng's Frmtaopc.cs (the family's payment-voucher dialog), on JalroTra and SmVoucherLib.
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;
using static JalroTra.Sys;

namespace Poctpn3
{
    /// <summary>
    /// Asks the payment voucher btnLapPc_Click creates for this voucher: its kind (1 cash PC1, 2 bank
    /// BN1), transaction, customer, payee, reason, book and number, accounts and amount. OK checks
    /// the book and the number (duplicate rule of the book) and sets isOk.
    /// </summary>
    public partial class FrmTaoPc : Form
    {
        public bool isOk = false;
        public int kind = 1;
        public string Ma_nt_ht = "";
        public string so_hd = "";
        public string ngay_hd = "";
        public string filterma_qs = "";

        public FrmTaoPc()
        {
            InitializeComponent();
            txtso_ct_pc.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            txtnguoi_nhan.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("ong_ba");
            txtlydo_chi.MaxLength = 254;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtKind.Value = kind;
            // The book is proposed only when exactly one book lists the voucher code.
            var sqlMaqs = new SqlCommand("if (select count(1) from dmqs where ma_cts LIKE @ma_ct) = 1 select ma_qs from dmqs where ma_cts LIKE @ma_ct");
            string ma_ct = txtKind.Value.ToString().Equals("1") ? "PC1" : "BN1";
            sqlMaqs.Parameters.AddWithValue("@ma_ct", "%" + ma_ct + "%");
            txtMa_qs_pc.Filter = filterma_qs.Replace(StartUpTrans.Ma_ct, ma_ct);
            txtMa_gd.Filter = "ma_ct = '" + ma_ct + "' and status = 1 and ma_gd IN ('2')";

            // The transaction code is the first ';' part of the command's parameter.
            txtMa_gd.Text = StartUpTrans.CommandInfo["parameter"].ToString().Split(';')[0];
            txtMa_gd.SearchInit();
            txtMa_gd_PreviewLostFocus(txtMa_gd, null);

            var ds = JalroTra.Sql.ExcuteReader(sqlMaqs);
            if (ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0) txtMa_qs_pc.Text = ds.Tables[0].Rows[0]["ma_qs"].ToString();

            txtlydo_chi.Text = StartupBase.M_LAN.Equals("V")
                ? string.Format("Chi tiền t/t cho chứng từ mua hàng số {0}, ngày {1}", so_hd, ngay_hd)
                : string.Format("Invoice no. {0}, invoice date {1}", so_hd, ngay_hd);
            tbl_ma_nt.Text = Ma_nt_ht;

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (txtMa_kh.RowResult != null) tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();
                txtKind.Focus();
            }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            FormTrans frmCha = Owner as FormTrans;
            if (string.IsNullOrEmpty(txtMa_qs_pc.Text.Trim()) || !txtMa_qs_pc.CheckLostFocus())
            {
                ExMessageBox.Show(697, "Chưa vào mã quyển sổ phiếu chi", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs_pc.IsFocus = true;
                return;
            }
            if (string.IsNullOrEmpty(txtso_ct_pc.Text.Trim()))
            {
                ExMessageBox.Show(698, "Chưa vào số phiếu chi!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct_pc.Focus();
                return;
            }
            // A number already in the book: chkso_ct "1" asks, "2" refuses.
            if (frmCha != null && frmCha.CheckValidSoct(StartupBase.SysObj, txtMa_qs_pc.Text, txtso_ct_pc.Text.PadLeft(txtso_ct_pc.MaxLength, ' '), ""))
            {
                if (txtMa_qs_pc.RowResult["chkso_ct"].ToString().Equals("1"))
                {
                    if (ExMessageBox.Show(699, "Số chứng từ đã tồn tại. Số cuối cùng là: [" + frmCha.GetLastSoct(StartupBase.SysObj, txtMa_qs_pc.Text).Trim() + "]. Có lưu chứng từ này không?",
                           MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        txtso_ct_pc.SelectAll(); txtso_ct_pc.Focus();
                        return;
                    }
                }
                else if (txtMa_qs_pc.RowResult["chkso_ct"].ToString().Equals("2"))
                {
                    ExMessageBox.Show(694, "Số chứng từ đã tồn tại. Số cuối cùng là: [" + frmCha.GetLastSoct(StartupBase.SysObj, txtMa_qs_pc.Text).Trim() + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtso_ct_pc.SelectAll(); txtso_ct_pc.Focus();
                    return;
                }
            }
            isOk = true;
            Close();
        }

        private void GrdOkCancel_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }

        private void txtKind_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied kind falls back to the caller's; the books offered follow the kind.
            if (string.IsNullOrEmpty(txtKind.Text)) txtKind.Value = kind;
            string ma_ct = txtKind.Value.ToString().Equals("1") ? "PC1" : "BN1";
            txtMa_qs_pc.Filter = "ma_cts like '%" + ma_ct + "%' and status=1 "
                + "AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) "
                + "OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs AND [user_id] = " + User.M_User_Id.ToString() + ")))";
        }

        private void txtMa_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_gd.RowResult != null)
                txtTen_gd.Text = StartupBase.M_LAN.Equals("V") ? txtMa_gd.RowResult["ten_gd"].ToString() : txtMa_gd.RowResult["ten_gd2"].ToString();
        }

        private void txtMa_qs_pc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving the book for OK keeps a number the user typed.
            if (e.NewFocus != GrdOkCancel.pnlButton.btnOk && Owner is FormTrans)
                txtso_ct_pc.Text = (Owner as FormTrans).GetNewSoct(StartupBase.SysObj, txtMa_qs_pc.Text);
        }

        private void txtMa_qs_pc_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtMa_qs_pc.ReLoadControl();
            e.Handled = false;
        }
    }
}
