/*
 * A filter dialog collects an account, a date range, a unit code and a report template, and hands
 * them to StartUp.CallGridVouchers. Form_Loaded resolves a preset account into its name label,
 * points the grid search at v_GLTH1 and locks the unit field unless StartUp.GetCountDVCS reports
 * more than one unit. The account name label is refreshed whenever the account field loses focus.
 * OK checks the fields in a fixed order; it reports only the first failure and focuses that field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sm;
using JalroTra;
using Infragistics.Windows.Editors;
using SmErrorLib;

namespace GLTH1A
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
        }

        /* vars */

        public bool   isFirstLoad = true;

        /* property */

        public static readonly DependencyProperty MaDVCSProperty = DependencyProperty.Register("ReadOnlyMaDVCS",
            typeof(bool), typeof(System.Windows.Window), new PropertyMetadata(true));

        /// <summary>
        /// Wraps a dependency property registered under the name "ReadOnlyMaDVCS", owned by Window,
        /// with a default of true. Form_Loaded sets it to false only when more than one unit
        /// exists.
        /// </summary>
        public bool MaDVCS
        {
            get { return (bool)(GetValue(MaDVCSProperty)); }
            set { SetValue(MaDVCSProperty, value); }
        }

        /* event */

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            #region  init txtAccount

            // The lookup runs only for non-blank preset text. If SearchInit finds no match,
            // RowResult stays null and the label is left as it is. When M_LAN is "V" the ten_tk
            // column is shown; otherwise ten_tk2 is shown.
            if (!String.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    else
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
            }

            #endregion

            GridSearch.tableList = "v_GLTH1";
            txtAccount.IsFocus = true;

            // auto check when only 1 dvcs
            if (StartUp.GetCountDVCS() > 1)
            {
                MaDVCS = false;
                txtMaDVCS.IsTabStop = true;
            }
            else
            {
                MaDVCS = true;
                txtMaDVCS.IsTabStop = false;
            }

        }
        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A blank field or an unmatched account clears the label, so the name of an earlier
            // account does not remain.
            if (!String.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                else
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
            }
            else
                lblNameAccount.Text = "";
        }
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                #region validation

                // The checks are exclusive and run in order. For example, a valid start date later
                // than the end date passes the first four checks and stops at the comparison,
                // which focuses the end date.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2460, "Ngày lọc chứng từ không hợp lệ!", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2465, "Ngày lọc chứng từ không hợp lệ!", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == System.DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(2470, "Ngày lọc chứng từ không hợp lệ!", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.Value == System.DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(2475, "Ngày lọc chứng từ không hợp lệ!", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2485, "Ngày lọc chứng từ không hợp lệ!", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }

                else if (!txtMaDVCS.CheckLostFocus())
                {
                    ExMessageBox.Show(0026, "Mã đơn vị cơ sở không hợp lệ!", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    txtMaDVCS.Focus();
                }
                else
                {
                    bool mau_bc = true;
                    // A template value of "1" sends false; any other value sends true.
                    if (cbmau_bc.Value.ToString().Equals("1"))
                        mau_bc = false;

                    // The dialog closes before the report call, but the label text is still read
                    // after the close.
                    Close();
                    String account_Name = lblNameAccount.Text;
                    String account_Name2 = "";
                    // A matched row overrides the label and supplies both names, whatever the
                    // language.
                    if (txtAccount.RowResult != null)
                    {
                        account_Name = txtAccount.RowResult["ten_tk"].ToString();
                        account_Name2 = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                    // A "%" is appended to the unit code, so "A01" becomes "A01%" and an empty
                    // code becomes just "%". isFirstLoad is passed unchanged.
                    StartUp.CallGridVouchers(isFirstLoad, txtAccount.Text.Trim(), account_Name, account_Name2, TxtStartDateTime.Value,
                                       TxtEndDateTime.Value, txtMaDVCS.Text.Trim() + "%", mau_bc );
                }
                #endregion
            }

            catch (Exception err)
            {
                // Any exception from validation or the report call goes to ErrorLog.CatchMessage
                // instead of leaving the handler.
                ErrorLog.CatchMessage(err);
            }
        }
    }
}
