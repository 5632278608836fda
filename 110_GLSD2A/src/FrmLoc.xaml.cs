/*
 * Filter form for the report. It collects a date, an account, a debit/credit choice, a unit code
 * and a report template, and keeps the chosen account's name on screen. On OK it hides itself and
 * passes the values to StartUp.QueryData. The isFirstLoad flag decides whether that call builds
 * and shows a new browse window or refreshes the one already open; StartUp sets it to false when
 * the form is shown again from the browse window. Account names come from the ten_tk column when
 * StartupBase.M_LAN is V and from ten_tk2 otherwise.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using JalroTra;

namespace GLSD2A
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        #region Biến Private
        /// <summary>
        /// Filled from the M_LAN system option in Form_Loaded.
        /// </summary>
        private string M_LAN;
        #endregion

        #region Biến Public
        /// <summary>
        /// Stays true until the browse window reopens the form, and is passed to QueryData to
        /// choose between first display and refresh.
        /// </summary>
        public bool isFirstLoad = true;
        #endregion


        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            /* Cai dat Binding giua form va detail cua No */
            BindingSysObj = StartupBase.SysObj;
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // If the account box already holds text when the form loads, SearchInit looks it up so
            // the name label matches before the user edits anything.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                    }

                }
            }
            // GridSearch gets the shared system object and the GLSD2A table list before focus
            // moves to the account box.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "GLSD2A";
            txtAccount.IsFocus = true;

        }

        /// <summary>
        /// Keeps the name label in step with the account. The name is shown only when there is text
        /// and a lookup row; otherwise the label is cleared, for example when the user empties the
        /// box.
        /// </summary>
        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim())
                && txtAccount.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }

            }
            else this.lblNameAccount.Text = "";
        }

        /// <summary>
        /// The checks run in order, and the first failure shows a message and moves focus to that
        /// field: an invalid date, then an empty date, then an empty account. The query runs only
        /// when all three pass.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                }
                else
                {
                    bool KindReport = true;
                    // Template value 1 selects the second report kind (KindReport false); any
                    // other value selects the first.
                    if (this.cbmau_bc.Value.ToString().Equals("1"))
                        KindReport = false;

                    // The account is sent with a trailing %, so 131 is sent as 131%.
                    string tk = txtAccount.Text.Trim()+"%";
                    // The form is hidden rather than closed, so the same instance and its values
                    // can be shown again from the browse window.
                    this.Hide();
                    StartUp.QueryData(isFirstLoad, tk, lblNameAccount.Text, TxtStartDateTime.Value, txtMaDVCS.Text, KindReport);
                }

            }
            catch (Exception exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(exc);
            }
        }

    }
}
