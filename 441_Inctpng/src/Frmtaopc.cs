/*
 * A modal dialog collects the voucher book, the voucher number, the payee and the reason for a
 * payment tied to an invoice, then validates them against the owning FormTrans. On load it fills
 * defaults only when tbInfoPT has no rows, choosing PC1 or BN1 codes from kind. Focus handlers
 * keep the book filter, the transaction name and the suggested number in sync. OK checks the book
 * and the number against the owner's rules before it sets isOk and closes, and Cancel clears isOk.
 */
using Infragistics.Windows.Editors;
using DalnoLio;
using static DalnoLio.Sys;
using SmVcLib4;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Inctpng
{
    /// <summary>
    /// Interaction logic for Frmtaopc.xaml
    /// </summary>
    public partial class FrmTaoPc : DalnoLio.Form
    {

        public FrmTaoPc()
        {
            InitializeComponent();

            // Text limits follow the database column widths, so the number padded in
            // ConfirmGridView_OnOk matches the stored width.
            this.txtso_ct_pc.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            this.txtnguoi_nhan.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("ong_ba");
            this.txtlydo_chi.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("dien_giai");

            // The amount format depends on whether the first visible transaction row's currency
            // equals the base currency.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim() == StartupBase.M_MA_NT0)
            {
                this.txt_tien_tt.Format = Option.M_IP_TIEN;
            }
            else
            {
                this.txt_tien_tt.Format = Option.M_IP_TIEN_NT;
            }

            // This replaces the database-derived limit set above, so the reason field accepts up
            // to 254 characters.
            this.txtlydo_chi.MaxLength = 254;
        }

        /// <summary>
        /// Set true only after every check in ConfirmGridView_OnOk passes, and false on cancel.
        /// </summary>
        public bool isOk = false;

        /// <summary>
        /// Default kind: 1 selects PC1 codes, and any other value selects BN1.
        /// </summary>
        public int kind = 1;

        public string Ma_nt_ht = "";

        public string so_hd = "";

        public string ngay_hd = "";

        public string filterma_qs = "";

        /// <summary>
        /// When it holds rows, load-time defaults are skipped; when it holds exactly one row, its
        /// stt_rec goes to the duplicate-number check.
        /// </summary>
        public System.Data.DataTable tbInfoPT = null;

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (tbInfoPT == null || (tbInfoPT != null && tbInfoPT.Rows.Count == 0))
            {
                txtKind.Value = kind;
                var sqlMaqs = new SqlCommand();
                // The T-SQL IF returns a result set only when exactly one book lists the code, so
                // one table means one unambiguous book to preselect.
                sqlMaqs.CommandText = "if(select count(1) from dmqs where ma_cts LIKE '%{0}%') = 1";
                sqlMaqs.CommandText += " select ma_qs from dmqs where ma_cts LIKE '%{1}%'";

                if (txtKind.Value.ToString().Equals("1"))
                {
                    txtMa_qs_pc.Filter = this.filterma_qs.Replace("HDA", "PC1");
                    txtMa_gd.Filter = "ma_ct = 'PC1' and status = 1 and ma_gd IN ('2')";
                    // Both placeholders take the same code, so the count and the select use the
                    // same predicate.
                    sqlMaqs.CommandText = string.Format(sqlMaqs.CommandText, "PC1", "PC1");
                }
                else
                {
                    txtMa_qs_pc.Filter = this.filterma_qs.Replace("HDA", "BN1");
                    txtMa_gd.Filter = "ma_ct = 'BN1' and status = 1 and ma_gd IN ('2')";
                    sqlMaqs.CommandText = string.Format(sqlMaqs.CommandText, "BN1", "BN1");
                }

                // Only the first semicolon-separated part is used; for example, "2;X" gives "2".
                txtMa_gd.Text = StartUpTrans.CommandInfo["parameter"].ToString().Split(';')[0];
                txtMa_gd.SearchInit();
                // Called directly with null args so the transaction name is filled without any
                // focus change.
                this.txtMa_gd_PreviewLostFocus(this.txtMa_gd, null);

                var ds = Sql.ExcuteReader(sqlMaqs);
                if (ds.Tables.Count == 1) txtMa_qs_pc.Text = ds.Tables[0].Rows[0]["ma_qs"].ToString();

                if (StartupBase.M_LAN.Equals("V"))
                {
                    this.txtlydo_chi.Text = string.Format("Chi tiền t/t cho chứng từ mua hàng số {0}, ngày {1}", this.so_hd, this.ngay_hd);
                }
                else
                {
                    this.txtlydo_chi.Text = string.Format("Invoice no. {0}, invoice date {1}", this.so_hd, this.ngay_hd);
                }
            }

            this.tbl_ma_nt.Text = this.Ma_nt_ht;


            // Deferred at Background priority so it runs after pending load and binding work, then
            // shows the customer name and focuses the kind field.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                  new Action(() =>
                                  {
                                      if (txtMa_kh.RowResult != null) tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();
                                      txtKind.Focus();
                                  }));
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            FormTrans frmCha = this.Owner as FormTrans;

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

            string stt_rec = "";
            if (tbInfoPT != null && tbInfoPT.Rows.Count == 1)
            {
                stt_rec = tbInfoPT.Rows[0]["stt_rec"].ToString();
            }

            // The number is left-padded with spaces to the column width; with MaxLength 12, "123"
            // becomes nine spaces plus "123".
            if (frmCha.CheckValidSoct(StartupBase.SysObj, txtMa_qs_pc.Text, txtso_ct_pc.Text.PadLeft(txtso_ct_pc.MaxLength, ' '), stt_rec))
            {
                // The book's chkso_ct decides the outcome when the owner reports a clash: "1" asks
                // for confirmation with No as the default, "2" refuses, and any other value lets
                // the number through.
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
            this.Close();
        }

        private void txtKind_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied kind falls back to the default, so the filter below always sees a value.
            if (string.IsNullOrEmpty(txtKind.Text)) txtKind.Value = kind;
            // The filter keeps active books for the chosen code that are either assigned to no
            // user in dmuserqs or assigned to the current user.
            if (txtKind.Value.ToString().Equals("1")) txtMa_qs_pc.Filter = @"ma_cts like '%PC1%' and status=1 
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + User.M_User_Id.ToString() + "))" + ")"; else txtMa_qs_pc.Filter = @"ma_cts like '%BN1%' and status=1 
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + User.M_User_Id.ToString() + "))" + ")";

        }

        private void txtMa_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_gd.RowResult != null)
            {
                txtTen_gd.Text = StartupBase.M_LAN.Equals("V") ? txtMa_gd.RowResult["ten_gd"].ToString() : txtMa_gd.RowResult["ten_gd2"].ToString();
            }
        }
        private void txtMa_qs_pc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // No new number is fetched when focus moves to OK, so the number already shown is the
            // one that gets validated.
            if (e.NewFocus != this.GrdOkCancel.pnlButton.btnOk)
                txtso_ct_pc.Text = (this.Owner as FormTrans).GetNewSoct(StartupBase.SysObj, txtMa_qs_pc.Text);
        }

        private void GrdOkCancel_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            this.Close();
        }

        private void txtMa_qs_pc_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtMa_qs_pc_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The lookup reloads on each focus gain, so a filter changed in txtKind_LostFocus is
            // applied; leaving Handled false lets the focus event continue.
            txtMa_qs_pc.ReLoadControl();
            e.Handled = false;
        }
    }
}
