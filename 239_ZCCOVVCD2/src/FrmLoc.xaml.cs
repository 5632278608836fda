/*
 * Filter dialog that collects a date range and account, ma_vv, ma_kh and ma_dvcs codes, validates
 * them, and passes a SQL WHERE fragment to StartUp.CallGridVouchers. Lookup boxes fill their name
 * labels on lost focus. They use the plain name column when StartupBase.M_LAN is "V" and the "2"
 * column otherwise. GetFilter joins the typed prefixes with extra conditions that GridSearch
 * builds. Form_Loaded must first point GridSearch at StartupBase.SysObj and the v_CDVV table. On
 * OK the form hides itself before the report call rather than closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using SmErrorLib;
using JalroTra;
using LorlaNor;

namespace ZCCOVVCD2
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        private string M_LAN;
        public FrmLoc()
        {
            this.InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // A prefilled account is looked up once so its name label shows before the user edits
            // anything. "V" selects ten_tk and anything else selects ten_tk2.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    else
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
            }

            // GridSearch needs its system object and table set here, before GetFilter calls
            // _GenerateSQLString.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CDVV";
            TxtStartDateTime.Focus();
        }

        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                else
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
            }
            else
                lblNameAccount.Text = "";
        }

        /// <summary>
        /// Doubles each single quote so a typed value stays inside its quoted SQL literal, e.g.
        /// O'Ha becomes O''Ha.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value.Replace("'", "''");
        }

        public string GetFilter()
        {
            // Starting from 1=1 lets every optional condition be appended with AND without
            // tracking which is first. Example: account 131 with the other codes empty gives 1=1
            // AND tk LIKE '131%' AND isnull(rtrim(ma_vv),'') <> ''.
            var filter = "1=1";
            // Each code matches by prefix. The text is not trimmed, so a value of only spaces
            // still adds a condition.
            if (!string.IsNullOrEmpty(txtAccount.Text))
            {
                filter = filter + " AND tk LIKE '" + EscapeSqlValue(txtAccount.Text) + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaVV.Text))
            {
                filter = filter + " AND ma_vv LIKE '" + EscapeSqlValue(txtMaVV.Text) + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaKH.Text))
            {
                filter = filter + " AND ma_kh LIKE '" + EscapeSqlValue(txtMaKH.Text) + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                filter += " and ma_dvcs like '" + EscapeSqlValue(txtMaDVCS.Text) + "%'";
            
            // Always added, so rows whose ma_vv is null or blank are excluded.
            filter += " AND isnull(rtrim(ma_vv),'') <> ''";
            
            // Regenerates GridSearch.arrStrFilter. Only its first element is used, and nothing is
            // added when the array is null or that element is empty.
            GridSearch._GenerateSQLString();
            
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter = filter + " AND " + GridSearch.arrStrFilter[0];
                }
            }
            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in this order and stop at the first failure, which shows a numbered
                // message and moves focus to the field at fault. Equal start and end dates pass.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3770, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3775, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(3780, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(3785, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(3795, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (txtAccount.Text == "")
                {
                    ExMessageBox.Show(3801, StartupBase.SysObj, "Chưa vào tài khoản công nợ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                }
                else if (!txtAccount.CheckLostFocus())
                {
                    ExMessageBox.Show(3800, StartupBase.SysObj, "Tài khoản công nợ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                }
                else if (!txtMaVV.CheckLostFocus())
                {
                    ExMessageBox.Show(3805, StartupBase.SysObj, "Mã dự án không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaVV.IsFocus = true;
                }
                else
                {
                    // Hides rather than closes, so the form instance is not closed before or after
                    // the report call.
                    Hide();
                    string filter = GetFilter();
                    bool isOpenExcel = true;
                    // A cbMauBaoCao2 value of "1" turns off opening Excel, and any other value
                    // keeps it on.
                    if (cbMauBaoCao2.Value.ToString().Equals("1"))
                        isOpenExcel = false;
                    string name = "";
                    string name2 = "";
                    // Both language names are passed on. They stay empty if the account lookup
                    // produced no row.
                    if (txtAccount.RowResult != null)
                    {
                        name = txtAccount.RowResult["ten_tk"].ToString();
                        name2 = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                    // Any exception from here, including from the report call, is logged by the
                    // catch below, and the form stays hidden.
                    StartUp.CallGridVouchers(true, txtAccount.Text.Trim(), name, name2, TxtStartDateTime.Value,
                        TxtEndDateTime.Value, filter, Convert.ToInt32(txtMauBc.Value), isOpenExcel);
                }
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }

        private void txtMaVV_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same labelling rule as the account box: a name is shown only when text is present
            // and the lookup returned a row, otherwise the label is cleared.
            if (!string.IsNullOrEmpty(txtMaVV.Text.Trim()) && txtMaVV.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    lblTenMaVV.Text = txtMaVV.RowResult["ten_vv"].ToString();
                else
                    lblTenMaVV.Text = txtMaVV.RowResult["ten_vv2"].ToString();
            }
            else
                lblTenMaVV.Text = "";
        }

        private void txtMaKH_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Unlike the other boxes, this ignores the text and compares M_LAN exactly, without
            // trimming or upper-casing, so "v" selects ten_kh2.
            lblTenMaKH.Text = txtMaKH.RowResult == null ? "" : txtMaKH.RowResult["ten_kh" + (StartupBase.M_LAN.Equals("V") ? "" : "2")].ToString();
        }
    }
}
