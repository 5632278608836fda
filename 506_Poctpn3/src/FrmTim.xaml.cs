/*
 * A WPF filter dialog that collects a date range, a so_ct range, a ma_kh code and a ma_qs code,
 * checks them, and builds a SQL condition string from them. On OK, IsHopLe validates the inputs,
 * the dialog closes, and GetPhFilterExpr's result is passed to FrmView_pn. That form's isOk and
 * dsPn are then copied into this form's public fields for the caller to read. Cancel and Escape
 * set isOk to false and close. A non-blank constructor code, or any row in the second table of
 * StartUpTrans.DsTrans, makes the ma_kh box read-only.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data;
using Infragistics.Windows;
using Infragistics.Windows.Editors;
using SmVoucherLib;

namespace Poctpn3
{
    public partial class FrmTimPN : Form
    {
        public FrmView_pn frm;
        /// <summary>
        /// Set only after FrmView_pn closes; it stays null if validation fails or the dialog is
        /// cancelled.
        /// </summary>
        public DataSet dsPn;
        public bool isOk = false;
        public string makh = string.Empty;
        /// <summary>
        /// When not empty, this is ANDed into the filter right after the base condition.
        /// </summary>
        public string dk_loc = string.Empty;
        public int ButtonValue = 0;
        public FrmTimPN(string makh)
        {
            InitializeComponent();
            this.makh = makh;
            // Only a non-blank code prefills the box; the TextChanged handler then locks it.
            if (!string.IsNullOrEmpty(makh.Trim()))
                txtMa_kh.Text = makh;
        }

        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            // The end date defaults to ngay_ct in the first row of the first transaction table's
            // view.
            txtNgay_ct2.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
            // Focus is queued at Background priority so it runs after loading finishes and is not
            // overridden.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                txtNgay_ct1.Focus();

            }));
        }

        private string GetPhFilterExpr()
        {
            // The voucher bounds are left-padded with spaces to this width before the string
            // comparison, e.g. with width 8, "25" becomes six spaces plus "25".
            int len = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // The always-true start lets every later clause begin with AND.
            string dk = " 1=1 ";
            if (dk_loc != string.Empty)
                dk += " AND " + dk_loc;

            // This is a prefix match on the first cell of DmdvcsInfo, e.g. "A1" gives ma_dvcs like
            // 'A1%'.
            dk += " and ma_dvcs like " + ConvertDataToSql(StartupBase.SysObj.DmdvcsInfo.Rows[0][0].ToString().Trim() + "%", typeof(string));
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text))
            {
                dk += " and ngay_ct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text))
            {
                dk += " and ngay_ct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(txtSo_ct1.Text))
            {
                dk += " and so_ct >= " + ConvertDataToSql(txtSo_ct1.Text.Trim().PadLeft(len, ' '), typeof(string));
            }
            if (!string.IsNullOrEmpty(txtSo_ct2.Text))
            {
                dk += " and so_ct <= " + ConvertDataToSql(txtSo_ct2.Text.Trim().PadLeft(len, ' '), typeof(string));
            }
            if (!string.IsNullOrEmpty(txtMa_kh.Text))
            {
                dk += " and ma_kh = " + ConvertDataToSql(txtMa_kh.Text.Trim(), typeof(string));
            }
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
            {
                dk += " and ma_qs = " + ConvertDataToSql(txtMa_qs.Text.Trim(), typeof(string));
            }
            return dk;
        }
        /// <summary>
        /// Values are wrapped in single quotes, and embedded quotes in strings are doubled, so
        /// O'Neil becomes 'O''Neil'. Dates become an eight-digit year, month, day string, and other
        /// types use their ToString text.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string strSqlVal = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    strSqlVal = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    strSqlVal = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    strSqlVal = string.Format("'{0}'", value);
                    break;
            }
            return strSqlVal;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (IsHopLe())
            {
                this.Close();
                // The search dialog closes before the list opens modally, so the caller's wait on
                // this form ends only after the list is dismissed.
                frm = new FrmView_pn(GetPhFilterExpr(), 1);
                if (StartUpTrans.M_LAN != "V")
                    frm.Title = "Voucher list";
                frm.ShowDialog();
                isOk = frm.isOk;
                dsPn = frm.dsPn;
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            this.Close();
        }

        /// <summary>
        /// Checks run in order, and the first failure shows a message, moves focus to that field
        /// and returns false.
        /// </summary>
        private bool IsHopLe()
        {
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text) && !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(105, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
                return false;
            }
            else if (!string.IsNullOrEmpty(txtNgay_ct2.Text) && !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(110, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
                return false;
            }
            else
            {
                if (!string.IsNullOrEmpty(txtNgay_ct1.Text) && !string.IsNullOrEmpty(txtNgay_ct2.Text))
                {
                    // Only a start date later than the end date is rejected, so equal dates pass.
                    if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
                    {
                        ExMessageBox.Show(980, "Ngày lọc chứng từ chưa hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct1.Focus();
                        txtNgay_ct1.SelectAll();
                        return false;
                    }
                }
                // The ma_kh code is required here, even though the filter builder would skip it
                // when blank.
                if (string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
                {
                    ExMessageBox.Show(995, "Chưa vào mã nhà cung cấp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_kh.IsFocus = true;
                    return false;
                }
                return true;
            }

        }

        private void FrmTim_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isOk = false;
                this.Close();
            }
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // A code with no matching lookup row clears the displayed name.
            if (txtMa_kh.RowResult == null)
            {
                tblten_kh.Text = "";
            }
            else
            {
                // Language "V" shows ten_kh, and any other language shows ten_kh2.
                if (StartUpTrans.M_LAN == "V")
                    tblten_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                else
                    tblten_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
            }

        }
        /// <summary>
        /// A blank code clears the label, but a code with no lookup row leaves the previous name
        /// shown. The language comes from the M_LAN option, compared without regard to case.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                lbltenqs.Text = string.Empty;
            else
                if (txtMa_qs.RowResult != null)
                if (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V"))
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();

        }

        private void txtMa_kh_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The box is locked when a code came from the constructor or when the second
            // transaction table has rows.
            if (!string.IsNullOrEmpty(makh.Trim()) || StartUpTrans.DsTrans.Tables[1].DefaultView.Count != 0)
                txtMa_kh.IsReadOnly = true;
            else
                txtMa_kh.IsReadOnly = false;

            // The name is refreshed on every edit; the handler ignores its arguments, so null is
            // passed.
            txtMa_kh_LostFocus(null, null);
        }

    }

}
