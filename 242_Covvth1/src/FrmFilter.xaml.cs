/*
 * Runs the report's filter dialog, where the user picks a date range, a debit or credit side, an
 * account, a contra account, a code, a customer and a unit. Each lookup box fills its name label
 * in the current language when it loses focus. On OK the input is checked, the advanced grid
 * search builds its SQL, and GetStringAdvance joins every criterion into one WHERE-style string.
 * The form then hides and hands that string and the other choices to StartUp.CallReport. The unit
 * code is kept in the static Ma_DVCS for other code to read.
 */
using JalroTra;
using Infragistics.Windows.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data.OleDb;
using Infragistics.Windows.DataPresenter;

namespace Covvth1
{
    /// <summary>
    /// Interaction logic for FormFilter.xaml
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter
    {
        /// <summary>
        /// Binds the base form to the shared system object and display language before the Loaded
        /// handler runs.
        /// </summary>
        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }
        #region Event
        /// <summary>
        /// Passed unchanged to StartUp.CallReport on every OK; nothing in this file sets it to
        /// false.
        /// </summary>
        public bool isFirstLoad = true;
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtTk.SearchInit();
            // SearchInit resolves the account already in the box; the caption uses ten_tk when the
            // M_LAN option is "V", otherwise ten_tk2, and is empty when no row matched.
            tblTen_tk.Text = txtTk.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();

            // The advanced search grid needs the system object and table list before OK asks it to
            // generate SQL.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            // Defaults the side selector to "1", which GetStringAdvance turns into "ps_no <> 0".
            txtGhi_no_co.Text = "1";
            // Focus is queued at Background priority so it runs after loading and layout have
            // finished.
            this.Dispatcher.BeginInvoke((Action)(() => { chkTk_du.Focus(); chkTk_du.InvalidateVisual(); }), DispatcherPriority.Background);
        }
        private void gridMain_btnOkRunEvent(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                Ma_DVCS = txtMaDVCS.Text.Trim();
                // Must run before GetStringAdvance, which reads the arrStrFilter[0] that this call
                // fills.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                // The form is hidden rather than closed, so it can be shown again with its values
                // kept; an unset checkbox counts as 0.
                this.Hide();
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txtTk.Text.Trim(), tblTen_tk.Text.Trim(),
                                 GetStringAdvance(), txtGhi_no_co.Text, Convert.ToInt16(cbMau_bc.Value), (chkTk_du.IsChecked.HasValue && chkTk_du.IsChecked.Value) ? 1 : 0, (chkMa_kh.IsChecked.HasValue && (bool)chkMa_kh.IsChecked) ? 1 : 0);
            }
        }

        /// <summary>
        /// Starts from "1=1" so every clause can be added with " AND ". For example, side "2" and
        /// account 131 give "1=1 AND ps_co &lt;&gt; 0 AND tk LIKE '131%'". Any other side value,
        /// such as "*", adds no side clause. Codes match as prefixes and single quotes are doubled.
        /// </summary>
        public String GetStringAdvance()
        {
            int soctLen = BindingSysObj.GetDatabaseFieldLength("so_ct");

            string strFilter = @"1=1";

            if (txtGhi_no_co.Text.Trim().Equals("1"))
                strFilter += " AND ps_no <> 0";
            else if (txtGhi_no_co.Text.Trim().Equals("2"))
                strFilter += " AND ps_co <> 0";

            if (!string.IsNullOrEmpty(txtTk.Text))
                strFilter += " AND tk LIKE '" + txtTk.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtTk_du.Text))
                strFilter += " AND tk_du LIKE '" + txtTk_du.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtMa_vv.Text))
                strFilter += " AND ma_vv like '" + txtMa_vv.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtMa_kh.Text))
                strFilter += " AND ma_kh like '" + txtMa_kh.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                strFilter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                strFilter += " AND " + GridSearch.arrStrFilter[0];

            return strFilter;
        }

        /// <summary>
        /// Each date check runs only while flag is still true, so only the first failing date shows
        /// a message and takes focus. The account check always runs, so a date error and an account
        /// error show two messages, and the account box ends up with focus. Equal start and end
        /// dates pass.
        /// </summary>
        private bool CheckValid()
        {
            bool flag = true;
            if ((flag == true) && (txtngay_ct1.Value == null || ("" + txtngay_ct1.Value).Equals("")))
            {
                ExMessageBox.Show(4180, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct1.Focus();
            }
            if ((flag == true) && (txtngay_ct1.IsValueValid == false))
            {
                ExMessageBox.Show(4185, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if ((flag == true) && (txtngay_ct2.Value == null || ("" + txtngay_ct2.Value).Equals("")))
            {
                ExMessageBox.Show(4195, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct2.Focus();
            }
            if ((flag == true) && (txtngay_ct2.IsValueValid == false))
            {
                ExMessageBox.Show(4200, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            if ((flag == true) && ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value))
            {
                ExMessageBox.Show(4205, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (txtTk.CheckLostFocus() == false)
            {
                ExMessageBox.Show(37311, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtTk.IsFocus = true;
            }
            return flag;
        }

        /// <summary>
        /// Clears the name label when the lookup found no row; otherwise it shows ten_vv or
        /// ten_vv2, depending on whether StartupBase.M_LAN is "V".
        /// </summary>
        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_vv.RowResult == null)
                tblTen_vv.Text = "";
            else
                tblTen_vv.Text = StartupBase.M_LAN == "V" ? txtMa_vv.RowResult["ten_vv"].ToString().Trim() : txtMa_vv.RowResult["ten_vv2"].ToString().Trim();
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_kh.RowResult == null)
                tblTen_kh.Text = "";
            else
                tblTen_kh.Text = StartupBase.M_LAN == "V" ? txtMa_kh.RowResult["ten_kh"].ToString().Trim() : txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk.RowResult == null)
                tblTen_tk.Text = "";
            else
                tblTen_tk.Text = StartupBase.M_LAN == "V" ? txtTk.RowResult["ten_tk"].ToString().Trim() : txtTk.RowResult["ten_tk2"].ToString().Trim();
        }

        /// <summary>
        /// An empty side selector becomes "*", which GetStringAdvance treats as no debit or credit
        /// filter.
        /// </summary>
        private void txtGhi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtGhi_no_co.Text.Trim() == "")
                txtGhi_no_co.Text = "*";
        }

        private void txtTk_du_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk_du.RowResult == null)
                tblTen_tk_du.Text = "";
            else
                tblTen_tk_du.Text = StartupBase.M_LAN == "V" ? txtTk_du.RowResult["ten_tk"].ToString().Trim() : txtTk_du.RowResult["ten_tk2"].ToString().Trim();
        }

        /// <summary>
        /// Set to the trimmed unit code on each OK that passes CheckValid; it is static, so it can
        /// be read without a form instance.
        /// </summary>
        public static string Ma_DVCS = "";
        #endregion

        private void chk_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {

            }
        }
    }
}
