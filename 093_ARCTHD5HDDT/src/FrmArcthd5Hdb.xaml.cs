using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Diagnostics;
using JalroTra;
using SmVoucherLib;


namespace ARCTHD5_HDDT
{
    /// <summary>
    /// Search of the source sales invoice (button beside the series, FrmArcthd5Hddt_Control.cs
    /// Button_Click): OK lists the matching invoices in FrmView; isOk and dsHdm are its result.
    /// </summary>
    public partial class FrmArcthd5Hdb : JalroTra.Form
    {
        /// <summary>
        /// The list dialog opened on OK; isOk and dsHdm are copied from it after it closes.
        /// </summary>
        public FrmView frm;
        /// <summary>
        /// Set only on the OK path after the list dialog returns; stays null after Cancel, Escape
        /// or a failed check.
        /// </summary>
        public DataSet dsHdm;
        /// <summary>
        /// Read by the caller after this dialog closes; Cancel and Escape force it to false.
        /// </summary>
        public bool isOk = false;

        public FrmArcthd5Hdb()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaCt.IsFocus = true;
        }

        /// <summary>
        /// Checks run in a fixed order: start date, end date, then voucher code. Each failure shows
        /// a message, refocuses that field and leaves the dialog open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An empty date is allowed and only drops that bound from the filter; non-empty text
            // must parse with the thread's current culture.
            if (!string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()))
                try
                {
                    Convert.ToDateTime(txtNgay_ct_old.Text);
                }
                catch
                {
                    ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!",MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_old.Focus();
                    return;
                }
            if (!string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim()))
                try
                {
                    Convert.ToDateTime(txtNgay_ct_new.Text);
                }
                catch
                {
                    ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                    return;
                }
            // The voucher code is required here even though GetFilter treats it as optional,
            // because its name is read from RowResult for the title.
            if (string.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                ExMessageBox.Show(1940, "Chưa vào mã chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else if (!txtMaCt.CheckLostFocus())
            {
                ExMessageBox.Show(1945, "Mã chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else
            {
                // The filter is built from the field values as they are at this moment; the
                // trimmed voucher code is passed separately.
                frm = new FrmView(GetFilter(),txtMaCt.Text.Trim());
                // The title follows the session language: ten_ct when M_LAN is "V", otherwise
                // ten_ct2. This comparison is case-sensitive, unlike the one in
                // txtMaCt_PreviewLostFocus.
                frm.Title = LorlaNor.SysFunc.Cat_Dau((StartUpTrans.M_LAN.Equals("V")) ? txtMaCt.RowResult["ten_ct"].ToString().Trim() : txtMaCt.RowResult["ten_ct2"].ToString().Trim());
                frm.ShowDialog();
                // Results are copied before Close so the caller can read them once ShowDialog on
                // this form returns.
                this.isOk = frm.isOk;
                this.dsHdm = frm.dsHdm;
                Close();

            }
        }
        

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }

        /// <summary>
        /// Fires on key release; every key other than Escape is ignored.
        /// </summary>
        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;
            isOk = false;
            Close();
        }

        /// <summary>
        /// Builds a WHERE fragment. It starts with "1=1" so that every clause, optional or not, can
        /// be appended with AND. Example: code HD1 and invoice 12 with no dates give "1=1 AND ma_ct
        /// LIKE '%HD1%' AND ma_kh = '&lt;customer&gt;' AND so_ct LIKE '%12%' and
        /// tinh_trang_hddt != 9".
        /// </summary>
        string GetFilter()
        {
            int soctLength = JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string filter = "1=1";
            // An unset dValue (default DateTime) drops the bound. Dates go in as yyyyMMdd text,
            // which sorts in date order.
            if (txtNgay_ct_old.dValue != default(DateTime)) filter += @" AND ngay_ct >= " + "'" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'"; ;
            if (txtNgay_ct_new.dValue != default(DateTime)) filter += @" AND ngay_ct <= " + "'" + string.Format("{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'"; ;
            // Single quotes are doubled so a quote typed by the user does not end the literal.
            // With % on both sides the text matches anywhere, so "HD1" also matches "HD10".
            if (!string.IsNullOrEmpty(txtMaCt.Text.Trim())) filter += @" AND ma_ct LIKE '%" + txtMaCt.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim())) filter += @" AND ma_qs LIKE '%" + txtMa_qs.Text.Replace("'", "''") + "%'";
            // The customer clause is always added, taken from the first row of the current voucher
            // header view. That view must therefore hold at least one row.
            string ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Replace("'", "''");
            filter += ma_kh == string.Empty ? @" AND ma_kh LIKE '%%'" : @" AND ma_kh = '" + ma_kh + "'";
            if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim())) filter += @" AND so_ct LIKE '%" + txtSo_ct.Text.Replace("'", "''")  + "%'";
            // Rows with tinh_trang_hddt equal to 9 are always excluded.
            filter += " and tinh_trang_hddt != 9";
            return filter;
        }

        /// <summary>
        /// The name is refreshed only when the box has text; clearing the box leaves the last name
        /// shown.
        /// </summary>
        private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                if (txtMa_qs.RowResult != null)
                    lblten_qs.Text = (StartUpTrans.M_LAN.Equals("V")) ? txtMa_qs.RowResult["ten_qs"].ToString() : txtMa_qs.RowResult["ten_qs2"].ToString();
                else lblten_qs.Text = string.Empty;
            }
        }

        /// <summary>
        /// The name is cleared first so an unmatched code shows nothing. ToUpper means "v" also
        /// selects ten_ct.
        /// </summary>
        private void txtMaCt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblTenCt.Text = "";
            if (txtMaCt.RowResult != null)
            {
                if (StartUpTrans.M_LAN.ToUpper().Equals("V"))
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct"].ToString();
                else
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct2"].ToString();
            }
        }
        
    }
}
