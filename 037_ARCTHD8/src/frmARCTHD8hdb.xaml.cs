/*
 * A WPF dialog that collects search criteria for earlier vouchers and hands off to a list window.
 * On OK it checks the two optional dates and the required voucher code, builds a SQL WHERE
 * fragment in GetFilter, and opens FrmView modally with that filter. When FrmView closes, its isOk
 * and dsHdm are copied into this form's public fields and the form closes, so callers read those
 * fields after ShowDialog returns. Cancel and Escape close with isOk false. Lost-focus handlers
 * fill name labels from each lookup's RowResult, choosing the column by StartUpTrans.M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;

using JalroTra;
using LorlaNor;
using SmVoucherLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;


namespace ARCTHD8
{
    /// <summary>
    /// Interaction logic for frmARCTHD8hdb.xaml
    /// </summary>
    public partial class FrmArcthd8Hdb : JalroTra.Form
    {
        public FrmView frm;
        /// <summary>
        /// Becomes true only by copying FrmView.isOk on the OK path; every other way out of the
        /// dialog leaves or sets it false.
        /// </summary>
        public bool isOk = false;

        /// <summary>
        /// Assigned only on the OK path, from FrmView.dsHdm; otherwise it keeps its earlier value,
        /// null on a new form.
        /// </summary>
        public DataSet dsHdm;

        public FrmArcthd8Hdb()
        {
            InitializeComponent();

        }

        #region Event

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            //Set focus
            txtMaCt.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Blank date boxes are allowed; only non-blank text must parse, and a failure shows a
            // message, refocuses the box and returns without opening the list.
            if (!string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()))
            {
                try
                {
                    Convert.ToDateTime(txtNgay_ct_old.Text);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(825, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_old.Focus();
                    return;
                }
            }
            if (!string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim()))
            {
                try
                {
                    Convert.ToDateTime(txtNgay_ct_new.Text);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(830, StartupBase.SysObj, "Ngày kết thúc không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                    return;
                }
            }

            // The voucher code is required and must also pass the lookup's CheckLostFocus; either
            // failure keeps this dialog open with focus on the code.
            if (string.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(1940, StartupBase.SysObj, "Chưa vào mã chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else if (!txtMaCt.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(1945, StartupBase.SysObj, "Mã chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else
            {
                frm = new FrmView(GetFilter(), txtMaCt.Text.Trim());
                // Uses ten_ct when M_LAN is "V" and ten_ct2 otherwise, passed through
                // SysFunc.Cat_Dau.
                frm.Title = SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMaCt.RowResult["ten_ct"].ToString().Trim() : txtMaCt.RowResult["ten_ct2"].ToString().Trim());
                frm.LanguageID = "ARCTHD3_Listhdb";
                frm.ShowDialog();
                // Runs only after the modal FrmView returns, so the copied values are final.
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

        #region Function

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        private string GetFilter()
        {
            int maxLengthSoCT = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // Starts from "1=1" so every later condition can be appended with a leading AND.
            string strFilter = "1=1";

            // An unset date editor holds default(DateTime); set dates are written as year, month
            // and day digits with no separators.
            if (txtNgay_ct_old.dValue != default(DateTime))
            {
                strFilter += " AND ngay_ct >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'";
            }
            if (txtNgay_ct_new.dValue != default(DateTime))
            {
                strFilter += " AND ngay_ct <= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'";
            }
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
            {
                // Doubling single quotes keeps the text inside the SQL literal; the surrounding %
                // signs make this a substring match.
                strFilter += " AND ma_qs LIKE '%" + txtMa_qs.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                strFilter += " AND ma_ct LIKE '%" + txtMaCt.Text.Replace("'", "''") + "%'";
            }
            // The customer comes from the first row of the first table's default view in
            // StartUpTrans.DsTrans, so that table must have at least one row.
            string ma_kh = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Replace("'", "''");
            // An empty customer gives LIKE '%%', which matches any non-null ma_kh; otherwise the
            // match is exact.
            strFilter += ma_kh == string.Empty ? " AND ma_kh LIKE '%%'" : " AND ma_kh = '" + ma_kh + "'";
            if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim()))
            {
                strFilter += " AND so_ct LIKE '%" + txtSo_ct.Text.Replace("'", "''") + "%'";
            }

            // Rows whose tinh_trang_hddt is 9 are excluded.
            strFilter += " and tinh_trang_hddt != 9";

            return strFilter;
        }

        private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaves the label untouched while the box is empty; clears it when the text has no
            // matching lookup row.
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                if (txtMa_qs.RowResult != null)
                    lblten_qs.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMa_qs.RowResult["ten_qs"].ToString() : txtMa_qs.RowResult["ten_qs2"].ToString();
                else
                    lblten_qs.Text = string.Empty;
            }
        }

        private void txtMaCt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared first so a name from an earlier code does not remain when the lookup finds
            // no row.
            tblTenCt.Text = "";
            if (txtMaCt.RowResult != null)
            {
                if (SmVoucherLib.StartUpTrans.M_LAN.ToUpper().Equals("V"))
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct"].ToString();
                else
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct2"].ToString();
            }
        }
        #endregion
    }
}
