/*
 * Filter dialog for the report. It collects a date range, an account, a ghi_no_co choice, optional
 * prefix codes and grid conditions, checks them, and hands them to StartUp.CallReport. On OK the
 * form hides instead of closing, so the browse grid can show it again and read its fields later.
 * isFirstLoad tells CallReport whether to open a new browse or refresh the one already open. The
 * account and ma_bpht name labels follow the lookup row of their text boxes and the display
 * language.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

namespace Cotkbk2
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter
    {
        /// <summary>
        /// Account names stored at the last OK; StartUp reads them again when it refreshes.
        /// </summary>
        public string ten_tk, ten_tk2;
        /// <summary>
        /// Stays true until StartUp's CTRL_L handler clears it; after that, OK refreshes the open
        /// browse instead of opening a new one.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();


            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }
        
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtTk.SearchInit();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            // The default "1" is the value GetStringAdvance turns into the ps_no <> 0 condition.
            txtGhi_no_co.Text = "1";

            txtngay_ct1.Focus();
            // SearchInit runs again if the first call left no lookup row.
            if (txtTk.RowResult == null) txtTk.SearchInit();

            // Called directly, with no event data, to fill the account name label at load.
            txtTk_PreviewLostFocus(null, null);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Builds GridSearch.arrStrFilter before GetStringAdvance reads it, and commits any
                // pending grid edit.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                // The form is hidden, not closed. On first load CallReport shows the browse
                // modally and returns only after it closes, and the browse may show this form
                // again.
                this.Hide();
                if (txtTk.RowResult == null) txtTk.SearchInit();

                // Both names are empty when no account row was found.
                ten_tk2 = txtTk.RowResult == null ? "" : txtTk.RowResult["ten_tk2"].ToString();
                ten_tk = txtTk.RowResult == null ? "" : txtTk.RowResult["ten_tk"].ToString();

                StartUp.CallReport(isFirstLoad,
                    (object)txtngay_ct1.Value,
                    (object)txtngay_ct2.Value,
                    txtTk.Text.Trim(),
                    ten_tk, ten_tk2,
                    GetStringAdvance(),                    
                    txtGhi_no_co.Text,
                    Convert.ToInt16(cbMau_bc.Value)
                    );
            }
        }

       
        public string GetStringAdvance()
        {
              string so_ctlength = BindingSysObj.GetDatabaseFieldLength("so_ct").ToString();
            string advanceStr = "1=1";

            // Any value other than "1" or "2" adds no ps condition.
            if (txtGhi_no_co.Text.Trim().Equals("1"))
                advanceStr += " AND (ps_no <> 0)";
            else if (txtGhi_no_co.Text.Trim().Equals("2"))
                advanceStr += " AND (ps_co <> 0)";

            // Quotes are doubled so the text stays inside the SQL literal, and the trailing %
            // makes it a prefix match.
            if (!string.IsNullOrEmpty(txtmabpht.Text.Trim()))
                advanceStr += " AND ma_bpht like '" + txtmabpht.Text.Trim().Replace("'", "''") + "%'";

            // Unlike the department code, this text is not trimmed before use.
            if (!string.IsNullOrEmpty(txtMADVCS.Text))
                advanceStr += " and ma_dvcs like '" + txtMADVCS.Text.Replace("'", "''") + "%'";

            // Uses whatever the last _GenerateSQLString call produced.
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                advanceStr += (" AND " + GridSearch.arrStrFilter[0]);
            }

            return advanceStr;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. Each failure shows its own
        /// message code and moves focus to the field. The order is: from date blank or invalid, to
        /// date blank or invalid, from date after to date, account blank, account rejected by its
        /// lookup.
        /// </summary>
        bool CheckValid()
        {
            bool isValid = true;

            // Validation for Ngay_ct1
            if (isValid)
            {
                if (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "")
                {
                    ExMessageBox.Show(3505, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    isValid = false;
                    txtngay_ct1.Focus();
                }
            }
            if (isValid && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(3510, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
            }

            // Validation for Txtngay_lct2
            if (isValid)
            {
                if (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "")
                {
                    ExMessageBox.Show(3520, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    isValid = false;
                    txtngay_ct2.Focus();
                }
            }
            if (isValid && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(3525, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtngay_ct2.Focus(); txtngay_ct2.SelectAll();
            }

            // Both values are present and valid here, so they are cast to DateTime; equal dates
            // pass.
            if (isValid && ((DateTime)txtngay_ct1.Value) > ((DateTime)txtngay_ct2.Value))
            {
                ExMessageBox.Show(3530, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
            }

            if (isValid && txtTk.Text == "")
            {
                ExMessageBox.Show(3535, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtTk.IsFocus = true;
            }
            if (isValid && !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(3540, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtTk.IsFocus = true;
            }

            return isValid;
        }

        /// <summary>
        /// A blank choice reverts to "1".
        /// </summary>
        private void txtGhi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtGhi_no_co.Text.Trim() == "")
                txtGhi_no_co.Text = "1";
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTk.RowResult == null)
                return;
            // Language V shows ten_tk and any other language shows ten_tk2. With no lookup row the
            // label keeps its old text.
            tblTen_tk.Text = StartupBase.M_LAN == "V" ? txtTk.RowResult["ten_tk"].ToString().Trim() : txtTk.RowResult["ten_tk2"].ToString().Trim();
        }

        private void txtmabpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Unlike the account label, this label is cleared when no row matches.
            if (txtmabpht.RowResult == null)
            {
                tblTen_bpht.Text = "";
                return;
            }
            tblTen_bpht.Text = StartupBase.M_LAN == "V" ? txtmabpht.RowResult["ten_bpht"].ToString().Trim() : txtmabpht.RowResult["ten_bpht2"].ToString().Trim();
        }
    }
}
