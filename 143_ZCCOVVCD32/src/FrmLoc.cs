/*
 * Collects a date range, account, unit, customer and project codes and a report template, checks
 * them, and passes a WHERE condition to StartUp.CallGridVouchers. On load the account box is
 * filled from StartUp.parameter, and the account lost-focus handler runs so the account label and
 * StartUp._ten_tk/_ten_tk2 are set before any edits. GetFilter adds a prefix LIKE clause for each
 * non-empty code box, then any condition produced by GridSearch. The lost-focus handlers show each
 * chosen code's name, picking the column by StartupBase.M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmErrorLib;
using SmReport;
using LorlaNor;

namespace ZCCOVVCD3_2
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// This class never changes this flag; it is only passed on to CallGridVouchers when OK is
        /// pressed.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Focus();
            // GridSearch needs SysObj and its table list before GetFilter calls
            // _GenerateSQLString.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "dmvv";
            txtTK.Text = StartUp.parameter.Trim().ToString();
            txtTK.SearchInit();
            // The handler ignores its arguments, so passing nulls only refreshes the account label
            // and the StartUp names.
            txtTK_LostFocus(null,null);
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Returns true for every XamComboEditor and leaves all other controls to the base
            // rule.
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'Hara becomes O''Hara and stays inside the quoted
            // LIKE literal.
            return value.Replace("'", "''");
        }

        public string GetFilter()
        {
            // Starting from " 1=1" lets every clause be appended with "and". For example, unit A1
            // and account 131 give " 1=1 and ma_dvcs Like 'A1%' and tk Like '131%'". Text made
            // only of spaces passes the empty check but trims to '%', which matches any value.
            string filter = " 1=1";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                filter = filter + " and ma_dvcs Like '" + EscapeSql(txtMaDVCS.Text.Trim()) + "%'";
            }
            if (!string.IsNullOrEmpty(txtTK.Text))
            {
                filter = filter + " and tk Like '" + EscapeSql(txtTK.Text.Trim()) + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaKh.Text))
            {
                filter = filter + " and ma_kh Like '" + EscapeSql(txtMaKh.Text.Trim()) + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaDuAn.Text))
            {
                filter = filter + " and ma_vv Like '" + EscapeSql(txtMaDuAn.Text.Trim()) + "%'";
            }
            else
            {
                // With no project code given, rows must still have a non-blank ma_vv.
                filter += "and isnull(ma_vv,'') <> ''";
            }
            // Only the first entry of arrStrFilter is used, and only when the array is non-null
            // and that entry is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter = filter + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return filter;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in order and stop at the first failure, moving focus to the
                // control that failed.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(117, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // Equal start and end dates pass; only a start after the end is rejected.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(118, StartupBase.SysObj, "Từ ngày phải nhỏ hơn đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // The account lookup is run again so RowResult matches the current text. The
                // account is the only required code.
                txtTK.SearchInit();
                if (String.IsNullOrEmpty(txtTK.Text) || txtTK.RowResult == null)
                {
                    ExMessageBox.Show(119, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTK.IsFocus = true;
                    return;
                }
                string strFilter = GetFilter();
                // Hide keeps the window object alive instead of closing it.
                this.Hide();
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, strFilter, cbMauBaoCao2.Value.ToString().Trim());
            }
            catch (Exception ex)
            {
                // Any exception is passed to ErrorLog.CatchMessage instead of leaving the event
                // handler.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtMaDuAn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaDuAn.RowResult != null)
            {
                // "V" selects ten_vv and any other language selects ten_vv2. The label is cleared
                // when there is no row.
                if(StartupBase.M_LAN.Equals("V"))
                {
                    lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv"].ToString().Trim();
                }
                else
                {
                    lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv2"].ToString().Trim();
                }
            }
            else
                lblTenDuAn.Text = "";
        }

        private void txtTK_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTK.RowResult != null)
            {
                // Both names are stored on StartUp whatever the language, and both are reset to
                // empty when there is no account row.
                StartUp._ten_tk = txtTK.RowResult["ten_tk"].ToString().Trim();
                StartUp._ten_tk2 = txtTK.RowResult["ten_tk2"].ToString().Trim();
                if (StartupBase.M_LAN.Equals("V"))
                {
                    lblTenTK.Text = txtTK.RowResult["ten_tk"].ToString().Trim();
                }
                else
                {
                    lblTenTK.Text = txtTK.RowResult["ten_tk2"].ToString().Trim();
                }
            }
            else
            {
                lblTenTK.Text = "";
                StartUp._ten_tk = StartUp._ten_tk2 = "";
            }
        }

        private void txtMaKh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKh.RowResult != null)
            {
                // Same rule for customers: "V" shows ten_kh, otherwise ten_kh2.
                if (StartupBase.M_LAN.Equals("V"))
                {
                    lblTenKh.Text = txtMaKh.RowResult["ten_kh"].ToString().Trim();
                }
                else
                {
                    lblTenKh.Text = txtMaKh.RowResult["ten_kh2"].ToString().Trim();
                }
            }
            else
                lblTenKh.Text = "";
        }
    }
}
