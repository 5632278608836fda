/*
 * Filter dialog for choosing vouchers. On OK it checks the two date boxes and the voucher code,
 * then builds a SQL-style filter from the inputs and the current voucher's customer. It opens
 * FrmView modally with that filter and copies FrmView's isOk and dsHdm into its own fields, where
 * the caller can read them once this dialog closes. Cancel and Escape close with isOk false. The
 * lost-focus handlers show the looked-up name in the language selected by M_LAN.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace ARCTHDR
{
    /// <summary>
    /// Interaction logic for FrmARCTHDRHdb.xaml
    /// </summary>
    public partial class FrmARCTHDRHdb
    {
        #region Declaration
        /// <summary>
        /// Created only on a successful OK; after it closes, its results are copied into dsHdm and
        /// isOk.
        /// </summary>
        public FrmView frm;
        public DataSet dsHdm;
        /// <summary>
        /// Stays false unless FrmView reports success, so the caller can rely on it after any way
        /// of closing.
        /// </summary>
        public bool isOk = false;
        #endregion
        public FrmARCTHDRHdb()
        {
            InitializeComponent();
            
           
        }

        #region Events

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaCt.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Non-empty date text must parse with Convert.ToDateTime; on failure the message is
            // shown, the box is refocused and OK is aborted.
            if (!string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()))
            {
                try
                {
                    string st = Convert.ToDateTime(txtNgay_ct_old.Text).ToString();
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_old.Focus();
                    return;
                }

            }
            if (!string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim()))
            {
                try
                {
                    string st = Convert.ToDateTime(txtNgay_ct_new.Text).ToString();
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                    return;
                }

            }
            // The range is checked only when both dates have values, so a start later than the end
            // is rejected, but a single bound is accepted.
            if (txtNgay_ct_old.Value != null && txtNgay_ct_new.Value != null)
                if ((DateTime)txtNgay_ct_old.Value > (DateTime)txtNgay_ct_new.Value)
                {
                    JalroTra.ExMessageBox.Show(7501, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            if (string.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(1940, "Chưa vào mã chứng từ!", System.Windows.MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else if (!txtMaCt.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(1945, "Mã chứng từ không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else
            {
                frm = new FrmView(GetFilter(), txtMaCt.Text.Trim());
                // The title uses ten_ct when M_LAN is "V", otherwise ten_ct2, passed through
                // SysFunc.Cat_Dau.
                frm.Title =
                 LorlaNor.SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.M_LAN.Equals("V")
                                      ? txtMaCt.RowResult["ten_ct"].ToString().Trim()
                                      : txtMaCt.RowResult["ten_ct2"].ToString().Trim());

                frm.LanguageID = "ARCTHDR_Listhdb";
                
                frm.ShowDialog();
                // The results are copied before Close so they remain available to whoever opened
                // this dialog.
                isOk = frm.isOk;
                dsHdm = frm.dsHdm;
                Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isOk = false;
                Close();
            }
        }

        #endregion
        #region Method

        private string GetFilter()
        {
           
            int lengthSo_Ct = JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
           
            // The filter starts with "1=1" so every later condition can be appended uniformly with
            // AND; typed text has single quotes doubled before insertion.
            string sql = "1=1";
            // An unset date equals default(DateTime) and adds no bound; set dates are written as
            // yyyyMMdd strings.
            if (txtNgay_ct_old.dValue != new DateTime())
            {
                sql = sql + " AND ngay_ct >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'";
            }
            if (txtNgay_ct_new.dValue != new DateTime())
            {
                sql = sql + " AND ngay_ct <= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'";
            }
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
            {
                sql = sql + " AND ma_qs LIKE '%" + txtMa_qs.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                sql = sql + " AND ma_ct LIKE '%" + txtMaCt.Text.Replace("'", "''") + "%'";
            }
            // The customer comes from the first row of the default view of the current voucher's
            // first table, which must therefore hold a row; an empty code adds a match-all LIKE
            // '%%', otherwise an exact match.
            string ma_kh = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim().Replace("'", "''");
            sql = sql + (ma_kh == string.Empty ? " AND ma_kh LIKE '%%'" : " AND ma_kh = '" + ma_kh + "'");
            if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim()))
            {
                sql = sql + " AND so_ct LIKE '%" + txtSo_ct.Text.Replace("'", "''") + "%'";
            }
        
            
            // Rows with tinh_trang_hddt equal to 9 are excluded whatever else was entered.
            sql = sql + " and tinh_trang_hddt != 9";
            return sql;
        }

        #endregion

        private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label changes only when text is present, showing ten_qs for "V" and ten_qs2
            // otherwise; it is cleared when the lookup found no row.
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                if (txtMa_qs.RowResult != null)
                    lblten_qs.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V")
                                      ? txtMa_qs.RowResult["ten_qs"].ToString()
                                      : txtMa_qs.RowResult["ten_qs2"].ToString();
                else
                    lblten_qs.Text = string.Empty;
            }
        }

        private void txtMaCt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared first so an unmatched code leaves no stale name; here M_LAN is compared
            // case-insensitively.
            tblTenCt.Text = "";
            if (txtMaCt.RowResult != null)
            {
                if (SmVoucherLib.StartUpTrans.M_LAN.ToUpper().Equals("V"))
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct"].ToString();
              
                else
                {
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct2"].ToString();
                }
            }
        }
    }
}
