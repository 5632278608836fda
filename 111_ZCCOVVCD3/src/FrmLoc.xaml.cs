/*
 * Filter dialog that collects a date range, account, case code, customer, unit and grid
 * conditions, then opens the voucher grid through StartUp.CallGridVouchers. Lookup text boxes fill
 * their name labels from the matched row, with the language flag choosing between the primary and
 * secondary name columns. GetFilter builds two SQL WHERE fragments at once: the returned one
 * includes the account clause, while StartUp.Conditions2 is the same text without it. The OK
 * handler checks the inputs in a fixed order, and only when every check passes does it hide the
 * form and build the filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using SmReport;
using Window = System.Windows.Window;

namespace ZCCOVVCD3
{
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Language option read on load. The label lookups below test StartupBase.M_LAN rather than
        /// this field.
        /// </summary>
        private string M_LAN;

        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            // Gives the FormFilter base the shared system object created at startup.
            this.BindingSysObj = StartupBase.SysObj;
        }

        #region Button Event

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // A preset account is resolved on load so its name label shows before the user edits
            // anything.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    // "V" (trimmed, case-insensitive) selects ten_tk. Any other value selects
                    // ten_tk2.
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    else
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
            }
            // GridSearch must have SysObj and its table list before GetFilter calls
            // _GenerateSQLString.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CDVV";
            TxtStartDateTime.Focus();
        }

        /// <summary>
        /// Clears the label when the text is blank or no row matched, so a stale name never stays
        /// beside a changed code.
        /// </summary>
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
        /// Doubles single quotes and turns null into an empty string, e.g. O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Each non-empty field adds a prefix match built from its raw text. For example, account
        /// 131 and case A1 give "1=1 AND tk LIKE '131%' AND ma_vv LIKE 'A1%' AND
        /// isnull(rtrim(ma_vv),'') &lt;&gt; ''", and Conditions2 gets the same string without the
        /// tk part.
        /// </summary>
        public string GetFilter()
        {
            string v_Conditions = "1=1";

            // Conditions2 restarts from "1=1" on every call, so a repeated OK does not stack
            // clauses from the previous run.
            StartUp.Conditions2 = v_Conditions;

            if (!string.IsNullOrEmpty(txtAccount.Text))
                v_Conditions = v_Conditions + " AND tk LIKE '" + EscapeSql(txtAccount.Text) + "%'";

            if (!string.IsNullOrEmpty(txtMaVV.Text))
            {
                v_Conditions = v_Conditions + " AND ma_vv LIKE '" + EscapeSql(txtMaVV.Text) + "%'";
                StartUp.Conditions2 = StartUp.Conditions2 + " AND ma_vv LIKE '" + EscapeSql(txtMaVV.Text) + "%'";
            }

            if (!string.IsNullOrEmpty(txtMaKH.Text))
            {
                v_Conditions = v_Conditions + " AND ma_kh LIKE '" + EscapeSql(txtMaKH.Text) + "%'";
                StartUp.Conditions2 = StartUp.Conditions2 + " AND ma_kh LIKE '" + EscapeSql(txtMaKH.Text) + "%'";
            }

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                v_Conditions = v_Conditions + " and ma_dvcs like '" + EscapeSql(txtMaDVCS.Text) + "%'";
                StartUp.Conditions2 = StartUp.Conditions2 + " and ma_dvcs like '" + EscapeSql(txtMaDVCS.Text) + "%'";
            }

            // Always appended, so rows with a blank or null ma_vv are excluded even when no case
            // code was typed.
            v_Conditions = v_Conditions + " AND isnull(rtrim(ma_vv),'') <> ''";
            StartUp.Conditions2 = StartUp.Conditions2 + " AND isnull(rtrim(ma_vv),'') <> ''";

            // _GenerateSQLString must run first, because it fills arrStrFilter. Only element 0 is
            // used, and it is skipped when null or empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                v_Conditions = v_Conditions + " AND " + GridSearch.arrStrFilter[0];
                StartUp.Conditions2 = StartUp.Conditions2 + " AND " + GridSearch.arrStrFilter[0];
            }

            return v_Conditions;
        }

        /// <summary>
        /// The first failing check shows its message and moves focus to the offending control, and
        /// nothing later runs.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtStartDateTime.IsValueValid == false)
                {
                    ExMessageBox.Show(/*Ngày lọc chứng từ không hợp lệ!*/3770, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.IsValueValid == false)
                {
                    ExMessageBox.Show(/*Ngày lọc chứng từ không hợp lệ!*/3775, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((TxtStartDateTime.Value) == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(/*Ngày lọc chứng từ không hợp lệ!*/3780, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if ((TxtEndDateTime.Value) == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(/*Ngày lọc chứng từ không hợp lệ!*/3785, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(/*Ngày lọc chứng từ không hợp lệ!*/3795, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (!txtAccount.CheckLostFocus())
                {
                    ExMessageBox.Show(/*Tài khoản công nợ không hợp lệ!*/3800, StartupBase.SysObj, "Tài khoản công nợ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                }
                else if (!txtMaVV.CheckLostFocus())
                {
                    ExMessageBox.Show(/*mã dự án không hợp lệ*/3805, StartupBase.SysObj, "Mã dự án không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaVV.IsFocus = true;
                }
                else
                {
                    Hide();
                    string v_Conditions = GetFilter();
                    bool isValue = true;
                    // Report template value "1" sends false to CallGridVouchers, and any other
                    // value sends true.
                    if (cbMauBaoCao2.Value.ToString().Equals("1"))
                        isValue = false;
                    string v_tk = "";
                    string v_tk2 = "";
                    // The account row is looked up again so both the ten_tk and ten_tk2 names are
                    // passed whatever the language. Both stay empty when nothing matches.
                    txtAccount.SearchInit();
                    if (txtAccount.RowResult != null)
                    {
                        v_tk = txtAccount.RowResult["ten_tk"].ToString();
                        v_tk2 = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                    
                    // Convert.ToInt32 turns a null group value into 0.
                    StartUp.CallGridVouchers(true, txtAccount.Text.Trim(), v_tk, v_tk2,
                        TxtStartDateTime.Value, TxtEndDateTime.Value, v_Conditions, Convert.ToInt32(txtNhom.Value), isValue);
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation, filtering or the grid call is passed to ErrorLog
                // instead of propagating.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Works like the account handler, using ten_vv or ten_vv2 for the case-code label.
        /// </summary>
        private void txtMaVV_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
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

        #endregion
    }
}
