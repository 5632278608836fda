/*
 * Filter dialog for a report. On load it fills in the account name, sets defaults and gives the
 * grid search its table list. On OK, CheckValid runs first; when it passes, the form hides,
 * GetStringCondition turns the filter fields into a SQL condition string, and StartUp.CallReport
 * receives that string with the dates, account, report type and template number. The lost-focus
 * handlers show names for the entered codes, reading the Vietnamese column when M_LAN is "V" and
 * the second-language column otherwise.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SmReport;
using JalroTra;

namespace Glbk2
{
    public partial class FrmFilter : FormFilter
    {
        #region Khai báo
        /// <summary>
        /// Passed unchanged to StartUp.CallReport; this class never changes it.
        /// </summary>
        public bool isFirstLoad = true;
        #endregion

        #region Khởi tạo
        public FrmFilter()
        {
            InitializeComponent();

        }
        #endregion

        #region Phương thức

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The name is looked up only when the account box already has a value; SearchInit
            // fills RowResult, which stays null if no row matches.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
            }
            // "*" adds no debit/credit condition, because GetStringCondition reacts only to "1"
            // and "2".
            txtghi_no_co.Text = "*";
            GridSearch.tableList = StartUp.TableList;
            txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Both values are read before Hide; Convert.ToInt16 throws if the template value
                // is not numeric.
                string loai = cbloai_bc.Value.ToString();
                int mau = Convert.ToInt16(cbmau_bc.Value);
                Hide();
                string condition = GetStringCondition();
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txttk.Text, "", "", condition, loai, mau);
            }
        }

        /// <summary>
        /// Starts from "1=1" so that each clause can simply be appended with " and ". Single quotes
        /// in user text are doubled to keep the SQL literals closed.
        /// </summary>
        public string GetStringCondition()
        {
            // Voucher bounds are left-padded with spaces to this field width so the text
            // comparison lines up; with width 5, "12" becomes three spaces followed by "12".
            int vNo_sctLenght = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string filter = "1=1";
            // Unit code is matched as a prefix because of the trailing "%".
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
                filter += " and ma_dvcs LIKE '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";    
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
                filter += "  AND ma_qs LIKE '" + txtMa_qs.Text.Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtStartNumberVouchers.Text))
                filter += " and so_ct >= '" + txtStartNumberVouchers.Text.Trim().PadLeft(vNo_sctLenght, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtEndNumberVouchers.Text))
                filter += " and so_ct <= '" + txtEndNumberVouchers.Text.Trim().PadLeft(vNo_sctLenght, ' ').Replace("'", "''") + "'";
            // The tk_du condition passes the entered text to dbo.InList with "," as the separator.
            if (!string.IsNullOrEmpty(txtTK_du.Text))
                filter += "  AND dbo.InList(tk_du,  '" + txtTK_du.Text.Replace("'", "''") + "', ',') = 1";
            // "1" keeps only rows with a non-zero ps_no, "2" only rows with a non-zero ps_co; any
            // other value adds nothing.
            if (txtghi_no_co.Text.Trim().Equals("1"))
                filter = filter + " and ps_no<>0 ";
            else
                if (txtghi_no_co.Text.Trim().Equals("2"))
                filter = filter + " and ps_co<>0 ";
            // _GenerateSQLString has to run before arrStrFilter[0] is read, and that entry is
            // appended only when it is not empty.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];
            return filter;
        }

        /// <summary>
        /// Each check runs only while isValid is still true, so just the first failure shows a
        /// message and takes focus. The order is: start date missing or invalid, end date missing
        /// or invalid, start after end, account empty, account rejected.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;
            if (isValid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(45, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtngay_ct1.Focus();
            }
            if (isValid && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show( 50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (isValid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show( 60, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtngay_ct2.Focus();
            }
            if (isValid && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show( 65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            // Reached only when both dates are present and valid, so the casts to DateTime act on
            // checked values.
            if (isValid && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show( 70, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (txttk.Text.Trim() == "" && isValid)
            {
                ExMessageBox.Show( 75, "Chưa vào tài khoản!", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txttk.IsFocus = true;
            }
            if (isValid && !txttk.CheckLostFocus())
            {
                ExMessageBox.Show( 80, "Tài khoản không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txttk.IsFocus = true;
            }
            return isValid;
        }

        #endregion

        /// <summary>
        /// The name is cleared when the lookup found no row.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null)
                tblten_tk.Text = "";
            else
                tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtghi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank entry goes back to "*", so leaving the box empty still means no debit/credit
            // filter.
            if (txtghi_no_co.Text.Trim() == "")
                txtghi_no_co.Text = "*";
        }

        private void cbloai_bc_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank report type falls back to "1".
            if (cbloai_bc.Text.Trim() == "")
                cbloai_bc.Text = "1";
        }

        private void txtTK_du_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name is shown only when the box has text and the lookup found a row; otherwise
            // the label is cleared.
            if (!String.IsNullOrEmpty(txtTK_du.Text.Trim()) && txtTK_du.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTenTk_du.Text = txtTK_du.RowResult["ten_tk"].ToString();
                else
                    lblTenTk_du.Text = txtTK_du.RowResult["ten_tk2"].ToString();
            }
            else
                lblTenTk_du.Text = "";
        }


        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When the code is not blank but no row was found, the label keeps its previous text.
            if (String.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                lbltenqs.Text = "";
            else
                if (txtMa_qs.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
            }
        }
    }
}
