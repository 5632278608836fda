/*
 * A filter dialog that StartUp.Run shows before it loads the log list. On OK it writes an SQL
 * condition to the shared StartUp.preFilter, built from the date range, user box and menu box, and
 * then hides itself. On Cancel, or on any close, it sets isClose so that Run stops without running
 * a query. Both dates start at today when the form loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using Smusernk;
using LorlaNor;

namespace Smusernk
{
    public partial class StartFrm : SmReport.FormFilter
    {
        /// <summary>
        /// Run reads this after ShowDialog returns. True means no filter was confirmed.
        /// </summary>
        public bool isClose = false;

        /// <summary>
        /// Registered under the name ReadOnlyMaDVCS, with Window as the owner type and true as the
        /// default. The MaDVCS property reads and writes it.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
                            DependencyProperty.Register("ReadOnlyMaDVCS"
                            , typeof(Boolean), typeof(System.Windows.Window)
                            , new PropertyMetadata(true));
        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }
        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
        }

        #region Event

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            BindingSysObj = JalroTra.StartupBase.SysObj;

            txtStartDate.dValue = DateTime.Now;
            txtEndDate.dValue = DateTime.Now;

            txtStartDate.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Starts from a condition that is always true, so each later clause can be appended
            // with AND.
            StartUp.preFilter = " 1=1 ";
            // A box that is DBNull or holds DateTime's default value adds no bound. The column
            // goes through style 103 text and back, which drops its time part, so whole days are
            // compared against an eight-digit yyyyMMdd literal. Both bounds are inclusive.
            if ((txtStartDate.Value != System.DBNull.Value) && (txtStartDate.dValue != new DateTime()))
                StartUp.preFilter += " AND CONVERT(SmallDateTime, CONVERT(VARCHAR(10), [date], 103), 103) >= '" + this.txtStartDate.dValue.Date.ToString("yyyyMMdd") + "'";
            if ((txtEndDate.Value != System.DBNull.Value) && (txtEndDate.dValue != new DateTime()))
                StartUp.preFilter += " AND CONVERT(SmallDateTime, CONVERT(VARCHAR(10), [date], 103), 103) <= '" + this.txtEndDate.dValue.Date.ToString("yyyyMMdd") + "'";

            if (!string.IsNullOrEmpty(txtUser.Text.Trim()))
            {
                // Single quotes are doubled so the text stays inside the SQL literal. Because the
                // test is LIKE, any % or _ the user types works as a wildcard.
                StartUp.preFilter += " AND user_name like '" + txtUser.Text.Trim().Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(txtMenu.Text.Trim()))
            {
                StartUp.preFilter += " AND menu_id like '" + txtMenu.Text.Trim().Replace("'", "''") + "'";
            }

            // Hiding ends ShowDialog without raising Closed, so isClose stays false and Run goes
            // on to query.
            this.Hide();
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Closing by any route counts as cancel. The application shuts down only when it is
            // not hosted in a process named ZalnoVel.
            isClose = true;
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        #endregion

        private void txtUser_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        private void txtMenu_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty box clears the description. Otherwise the label shows the bar column of the
            // row that the lookup box resolved.
            if (string.IsNullOrEmpty(txtMenu.Text.Trim()))
            {
                lbMenuDes.Text = "";
            }
            else
            {
                lbMenuDes.Text = txtMenu.RowResult["bar"].ToString();
            }
        }
    }
}
