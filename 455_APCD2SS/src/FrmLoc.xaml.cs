using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using System.Windows;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.Editors;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using SmReport;

namespace APCD2SS
{
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtHDTuNgay.Value = null;
            txtHDDenNgay.Value = null;

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;

            // SearchInit runs before each lookup handler. Each handler is called with null
            // arguments only to fill its name label from RowResult, and none of them reads either
            // argument.
            txtMaKhach.SearchInit();
            txtMaKhach_PreviewLostFocus(null, null);

            txtTaiKhoan.SearchInit();
            txtTaiKhoan_PreviewLostFocus(null, null);

            txtTkDoiung.SearchInit();
            txtTkDoiung_PreviewLostFocus(null, null);

            // The two LostFocus calls at the end overwrite these CT values, unless reading the HD
            // dates throws.
            txtCTTuNgay.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            txtCTDenNgay.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));

            txtHDTuNgay.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            txtHDDenNgay.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));


            // Mã tài khoản và Ps nợ / ps có
            txtTaiKhoan.Text = StartUp.Tk;
            txtPS.Text = StartUp.NoCo.ToString();
            // Runs after the HD dates are set, so the CT range becomes the HD range shifted by one
            // year. A range of 1 Jan to 31 Dec gives 1 Jan to 31 Dec of the next year.
            txtHDTuNgay_LostFocus(txtHDTuNgay, null);
            txtHDDenNgay_LostFocus(txtHDDenNgay, null);
        }

        /// <summary>
        /// Checks the HD pair, then the CT pair, then the account. The first failure shows its
        /// message, focuses the box and returns false. Empty date boxes pass.
        /// </summary>
        public bool validateInput()
        {
            // Text is trimmed first, so a box holding only spaces counts as empty and its Value is
            // never cast.
            if (string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()))
                    if (((DateTime)txtHDDenNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(700, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtHDDenNgay.Focus();
                        return false;
                    }
            }
            else
            {
                if (!txtHDTuNgay.IsValueValid)
                {
                    ExMessageBox.Show(5, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDTuNgay.Focus();
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
                    if (((DateTime)txtHDTuNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(715, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtHDTuNgay.Focus();
                        return false;
                    }

            }
            else
            {
                if (!txtHDDenNgay.IsValueValid)
                {
                    ExMessageBox.Show(6, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDDenNgay.Focus();
                    return false;
                }
            }

            // With both ends filled, From must not be after To, and From's year must lie in
            // 1900–2078.
            if (!string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
            {
                if ((DateTime)txtHDTuNgay.Value > (DateTime)txtHDDenNgay.Value)
                {
                    ExMessageBox.Show(725, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDTuNgay.Focus();
                    txtHDTuNgay.SelectAll();
                    return false;
                }

                if (((DateTime)txtHDTuNgay.Value).Year < 1900 || ((DateTime)txtHDTuNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(730, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDTuNgay.Focus();
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()))
                    if (((DateTime)txtCTDenNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(735, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtCTDenNgay.Focus();
                        return false;
                    }
            }
            else
            {
                if (!txtCTTuNgay.IsValueValid)
                {
                    ExMessageBox.Show(7, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCTTuNgay.Focus();
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
                    if (((DateTime)txtCTTuNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(750, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtCTTuNgay.Focus();
                        return false;
                    }

            }
            else
            {
                if (!txtCTDenNgay.IsValueValid)
                {
                    ExMessageBox.Show(8, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCTDenNgay.Focus();
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
            {
                if ((DateTime)txtCTTuNgay.Value > (DateTime)txtCTDenNgay.Value)
                {
                    ExMessageBox.Show(760, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCTTuNgay.Focus();
                    txtCTTuNgay.SelectAll();
                    return false;
                }
                if (((DateTime)txtCTTuNgay.Value).Year < 1900 || ((DateTime)txtCTTuNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(765, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCTTuNgay.Focus();
                    return false;
                }
            }



            // đôi khi tài khoản để trống
            if (string.IsNullOrEmpty(txtTaiKhoan.Text.Trim()))
            {
                // The account is the only required filter. Customer, unit, counter-accounts and
                // both date ranges may be blank.
                ExMessageBox.Show(718, StartupBase.SysObj, "Chưa vào tài khoản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTaiKhoan.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts with " 1=1 " so every optional clause can be appended with " and ". Single quotes
        /// are doubled to keep each value inside its literal. Account and customer match by prefix,
        /// so account "131" also matches "1311".
        /// </summary>
        public string getCondition()
        {
            string cond = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim()))
                cond += " and ma_dvcs = '" + txtMDVCS.Text.Trim().Replace("'", "''") + "'";

            if (!string.IsNullOrEmpty(txtTaiKhoan.Text.Trim()))
                cond += " and rtrim(tk) like '" + txtTaiKhoan.Text.Trim().Replace("'", "''") + "%'";

            // The whole text goes to dbo.InList as one comma-separated list, e.g. "331,711".
            if (!string.IsNullOrEmpty(txtTkDoiung.Text.Trim()))
                cond += " and  dbo.InList(RTRIM(tk_du), '" + txtTkDoiung.Text.Trim().Replace("'", "''") + "', ',') = 1";

            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                cond += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";

            // Only "1" selects the debit side; empty, "2" or any other digit selects credit. A row
            // qualifies when either the amount or its foreign-currency amount is non-zero.
            if (txtPS.Text == "1")
                cond += " AND (ps_no <> 0 OR ps_no_nt <> 0) ";
            else
                cond += " AND (ps_co <> 0 OR ps_co_nt <> 0) ";

            // Must run before arrStrFilter is read. The search grid's clause is appended only when
            // it is not blank.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                cond += (GridSearch.arrStrFilter[GridSearch.STR_FIND_CLAUSE_IDX] != null &&
                    GridSearch.arrStrFilter[GridSearch.STR_FIND_CLAUSE_IDX].Trim() != string.Empty) ?
                    " AND " + GridSearch.arrStrFilter[GridSearch.STR_FIND_CLAUSE_IDX] : string.Empty;
            }

            return cond;
        }

        /// <summary>
        /// The condition is built before Hide so it reads the filled controls. Hide keeps the
        /// window and its values for the next opening.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput() == true)
                {
                    // Empty date boxes leave DateTime.MinValue. tu and den take the HD boxes; tuHD
                    // and denHD take the CT boxes.
                    DateTime tu = new DateTime(), den = new DateTime();
                    DateTime tuHD = new DateTime(), denHD = new DateTime();

                    string cond;

                    cond = getCondition();

                    Hide();

                    if (!string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
                        tu = (DateTime)txtHDTuNgay.Value;
                    if (!string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()))
                        den = (DateTime)txtHDDenNgay.Value;
                    if (!string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
                        tuHD = (DateTime)txtCTTuNgay.Value;
                    if (!string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()))
                        denHD = (DateTime)txtCTDenNgay.Value;


                    // txtPS_LostFocus fills an empty box with "1". If the box is still empty here,
                    // int.Parse throws and the catch below logs it.
                    StartUp.NoCo = int.Parse(txtPS.Text);
                    // The stored HD dates become the defaults frmLoc_Loaded reads on the next
                    // opening.
                    BindingSysObj.SetSysvar("M_NGAY_CT1", txtHDTuNgay.dValue);
                    BindingSysObj.SetSysvar("M_NGAY_CT2", txtHDDenNgay.dValue);
                    // cbMau_bc items hold "False" or "True"; True selects the foreign-currency
                    // template.
                    StartUp.CallGridReport(isFirstLoad, tu, den, tuHD, denHD, cond, bool.Parse(cbMau_bc.Value.ToString()));

                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed. The window may already be hidden by then.
                ErrorLog.CatchMessage(ex);
                return;

            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtMaKhach_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaKhach.RowResult == null)
                tblTenKhach.Text = "";
            else
            {
                // M_LAN "V" reads ten_kh and any other value reads ten_kh2; no matching row clears
                // the label. The two handlers below follow the same rule with ten_tk.
                if (StartupBase.M_LAN == "V")
                    tblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString().Trim();
                else
                    tblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
            }
        }

        private void txtTaiKhoan_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtTaiKhoan.RowResult == null)
                tblTen_tk.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V")
                    tblTen_tk.Text = txtTaiKhoan.RowResult["ten_tk"].ToString().Trim();
                else
                    tblTen_tk.Text = txtTaiKhoan.RowResult["ten_tk2"].ToString().Trim();
            }
        }

        private void txtTkDoiung_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtTkDoiung.RowResult == null)
                lblTenTkDoiUng.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V")
                    lblTenTkDoiUng.Text = txtTkDoiung.RowResult["ten_tk"].ToString().Trim();
                else
                    lblTenTkDoiUng.Text = txtTkDoiung.RowResult["ten_tk2"].ToString().Trim();
            }
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box falls back to "1", the debit side, so int.Parse in ConfirmGridView_OnOk
            // gets a digit.
            if (string.IsNullOrEmpty(txtPS.Text))
                txtPS.Text = "1";
        }

        private void txtHDTuNgay_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // CT From follows HD From plus one year, so 29 Feb gives 28 Feb. Any exception,
                // such as year 9999 overflowing, is ignored and leaves CT From unchanged.
                txtCTTuNgay.Value = txtHDTuNgay.dValue.AddYears(1);
            }
            catch (Exception)
            {
            }
        }

        private void txtHDDenNgay_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same rule for the To date.
                txtCTDenNgay.Value = txtHDDenNgay.dValue.AddYears(1);
            }
            catch (Exception )
            {
            }
        }

        private LorlaNor.DanhSachTk oDsTk_du = null;
        /// <summary>
        /// A new list opens for each click, seeded with the current counter-accounts. ShowDialog
        /// blocks until it closes.
        /// </summary>
        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_du = new DanhSachTk();
            oDsTk_du.DisplayLanguage = StartupBase.M_LAN;
            oDsTk_du.BindingSysObj = StartupBase.SysObj;
            oDsTk_du.strAccounts = txtTkDoiung.Text.Trim();
            oDsTk_du.Closed += oDsTk_du_Closed;
            oDsTk_du.ShowDialog();
        }

        void oDsTk_du_Closed(object sender, EventArgs e)
        {
            // Copies the list's strAccounts back however the list was closed.
            txtTkDoiung.Text = oDsTk_du.strAccounts;
        }
    }
}
