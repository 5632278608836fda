/*
 * Dialog that collects search criteria for earlier documents of the current customer, then opens a
 * list of matching documents and hands back what was picked there. On OK, the entered dates and
 * document code are checked, GetFilter turns the inputs into a text filter, and FrmView is shown
 * modally with that filter. After FrmView closes, its isOk and dsHdm are copied into this form's
 * public fields and the dialog closes, so a caller reads them only after this dialog has returned.
 * Cancel and Escape close with isOk false.
 */
#region

using System;
using System.Data;
using JalroTra;
using LorlaNor;
using SmVoucherLib;
using Convert = System.Convert;
using DateTime = System.DateTime;
using Ellipse = System.Windows.Shapes.Ellipse;
using Label = System.Windows.Controls.Label;

#endregion

namespace SOCTPN4
{
    /// <summary>
    ///   Interaction logic for FrmSoctpn4Hdb.xaml
    /// </summary>
    public partial class FrmSoctpn4Hdb
    {
        /// <summary>
        /// Result flag for the caller; stays false unless FrmView reports OK.
        /// </summary>
        public bool isOk = false;
        public FrmView frm;
        /// <summary>
        /// Data picked in FrmView, copied after it closes; stays null on cancel or validation
        /// failure.
        /// </summary>
        public DataSet dsHdm;
        public FrmSoctpn4Hdb()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            txtMaCt.IsFocus = true;

        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            #region Kiem tra loi nhap lieu

            // A blank start date skips the check and leaves the lower bound out of the filter. A
            // value that cannot be converted falls into the catch and gets the same message as one
            // out of range.
            if (!string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()))
            {
                try
                {
                    DateTime ngay = Convert.ToDateTime(txtNgay_ct_old.Text);
                    // Accepted dates run from 1900-01-01 up to, but not including, 2079-06-07; a
                    // date on either side stops the OK and returns focus to the box.
                    if ((ngay < new DateTime(1900, 1, 1)) || (ngay >= new DateTime(2079, 6, 7)))
                    {
                        ExMessageBox.Show(825, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        txtNgay_ct_old.Focus();
                        return;
                    }
                }
                catch
                {
                    ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtNgay_ct_old.Focus();
                    return;
                }
            }
            if (!string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim()))
            {
                try
                {
                    DateTime ngay = Convert.ToDateTime(txtNgay_ct_new.Text);
                    if ((ngay < new DateTime(1900, 1, 1)) || (ngay >= new DateTime(2079, 6, 7)))
                    {
                        ExMessageBox.Show(830, StartupBase.SysObj, "Ngày kết thúc không hợp lệ!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        txtNgay_ct_new.Focus();
                        return;
                    }
                }
                catch
                {
                    ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                    return;
                }
            }
            // The document code is required, and CheckLostFocus must also accept it, before any
            // list is opened.
            if (String.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                ExMessageBox.Show(9240, StartupBase.SysObj, "Chưa vào mã chứng từ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
                return;
            }
            if (!txtMaCt.CheckLostFocus())
            {
                ExMessageBox.Show(9245, StartupBase.SysObj, "Mã chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
                return;
            }
            #endregion
            // The same trimmed code is passed both inside the filter and as its own argument.
            frm = new FrmView(GetFilter(), txtMaCt.Text.Trim());

            // With M_LAN "V" the title comes from ten_ct, otherwise from ten_ct2, of the row
            // matched by the code box.
            frm.Title = SysFunc.Cat_Dau(StartUpTrans.M_LAN.Equals("V")
                ? txtMaCt.RowResult["ten_ct"].ToString().Trim()
                : txtMaCt.RowResult["ten_ct2"].ToString().Trim());

            frm.LanguageID = "SOCTPN4_Listhdb";
            frm.ShowDialog();
            // Read only after ShowDialog returns, so both values reflect what the user did in the
            // list.
            isOk = frm.isOk;
            dsHdm = frm.dsHdm;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }

        #region Thiet lap cac FastKey

        private void Form_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Bắt chọn Bỏ qua
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                isOk = false;
                Close();
            }
        }

        #endregion

        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }
        /// <summary>
        /// Builds the filter by appending " AND ..." clauses to "1=1", so each optional clause can
        /// be added or skipped on its own.
        /// </summary>
        private string GetFilter()
        {
            #region Kiem tra lieu

            StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            #endregion

            string whereExpr = "1=1";

            // A picker left empty has dValue equal to default(DateTime), and that bound is left
            // out; otherwise the date is written as eight digits, year then month then day.
            if (txtNgay_ct_old.dValue != default(DateTime))
                whereExpr += " AND ngay_ct >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'";
            if (txtNgay_ct_new.dValue != default(DateTime))
                whereExpr += " AND ngay_ct <= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'";
            if (!String.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                whereExpr += " AND ma_qs LIKE '%" + txtMa_qs.Text.Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(txtMaCt.Text.Trim()))
                whereExpr += " AND ma_ct LIKE '%" + txtMaCt.Text.Replace("'", "''") + "%'";
            // The list is limited to the customer of the current voucher (all while it is empty),
            // read from the first row of DsTrans table 0.
            string ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Replace("'", "''");
            whereExpr += ma_kh == string.Empty ? " AND ma_kh LIKE '%%'" : " AND ma_kh = '" + ma_kh + "'";
            if (!String.IsNullOrEmpty(txtSo_ct.Text.Trim()))
                whereExpr += " AND so_ct LIKE '%" + txtSo_ct.Text.Replace("'", "''") + "%'";
            // Rows whose tinh_trang_hddt equals 9 are always left out.
            whereExpr += " and tinh_trang_hddt != 9";
            return whereExpr;
        }
        private void txtma_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When the box is empty the label keeps its previous text; a name is shown only when a
            // row was matched.
            if (!String.IsNullOrEmpty(txtMa_qs.Text))
            {
                if (txtMa_qs.RowResult != null)
                {
                    lblten_qs.Text = StartUpTrans.M_LAN.Equals("V") ? txtMa_qs.RowResult["ten_qs"].ToString() : txtMa_qs.RowResult["ten_qs2"].ToString();
                }
                else
                {
                    lblten_qs.Text = string.Empty;
                }
            }
        }
        private void txtMaCt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The name is cleared first so it never keeps an earlier code's name when no row
            // matches.
            tblTenCt.Text = "";
            if (txtMaCt.RowResult != null)
            {
                if (StartUpTrans.M_LAN.ToUpper().Equals("V"))
                {
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct"].ToString();
                }
                else
                {
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct2"].ToString();
                }
            }

        }

    }
}
