/*
 * This dialog collects the report filter: a date range, an account, a customer, a unit code, a
 * report template choice and extra grid search conditions. Its lookup boxes fill name labels in
 * one of two languages. On OK it checks the inputs in a fixed order and stops at the first
 * failure. If every check passes, it puts a one-row info table into the shared
 * StartUp.DataSourceReport and hides itself. It then passes the values and a SQL condition
 * fragment built by GetFilter to StartUp.CallGridVouchers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using LorlaNor;
using SmErrorLib;
using SmReport;
namespace Arth1
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        string M_LAN;
        /// <summary>
        /// Passed to StartUp.CallGridVouchers on every successful OK; it starts as true and this
        /// form never changes it.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);// Để đặt ICON
            // Gives the FormFilter base the shared system object that App startup initialised
            // through remoting.
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
        }
        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            M_LAN = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString();
            //Tài khoản - đối tượng
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                // Re-runs the lookup for text already in the box so RowResult can be read here; if
                // the lookup finds nothing, the label keeps its current text.
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    // A language code of "V" shows the ten_tk name; any other code shows ten_tk2.
                    if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                }
            }
            //Khách hàng
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();
                if (txtCustomer.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN.ToUpper().Equals("V"))
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                    }
                    else
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                    }
                }
            }
            // GridSearch is wired here, after the lookups, with v_Arth1 as the table its generated
            // conditions refer to.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_Arth1";
            txtAccount.IsFocus = true;
        }


        /// <summary>
        /// Refreshes the account name when focus leaves the box, and clears it when the box is
        /// empty or the lookup has no row.
        /// </summary>
        private void txtAccount_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
            }
            else
                lblNameAccount.Text = "";
        }


        /// <summary>
        /// Does the same for the customer name, using the ten_kh and ten_kh2 columns.
        /// </summary>
        private void txtCustomer_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                }
                else
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                }
            }
            else
                lblNameCustomer.Text = "";
        }
        /// <summary>
        /// Each failed check shows a message with its own code, moves focus to the offending field
        /// and submits nothing. Equal start and end dates pass; a start date later than the end
        /// date is rejected.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
           
            try
            {
                if (TxtStartDateTime.IsValueValid == false)
                {
                    ExMessageBox.Show(2300, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.IsValueValid == false)
                {
                    ExMessageBox.Show(2305, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(2310, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(2315, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2325, JalroTra.StartupBase.SysObj, 
                        "Ngày lọc chứng từ không hợp lệ!", "", 
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(2330, JalroTra.StartupBase.SysObj, 
                        "Chưa vào tài khoản công nợ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                }
                else if (!txtAccount.CheckLostFocus())
                {
                    ExMessageBox.Show(2335, JalroTra.StartupBase.SysObj,
                        "Tài khoản công nợ không hợp lệ!", "", 
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                }
                else if (string.IsNullOrEmpty(txtCustomer.Text.Trim()))
                {
                    ExMessageBox.Show(2340, JalroTra.StartupBase.SysObj,
                        "Chưa vào khách hàng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCustomer.IsFocus = true;
                }
                else if (!txtCustomer.CheckLostFocus())
                {
                    ExMessageBox.Show(2345, JalroTra.StartupBase.SysObj,
                        "Mã khách hàng không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCustomer.IsFocus = true;
                }
                else
                {
                    StartUp.Ma_dvcs = txtMa_dvcs.Text;
                    // Removes the tables from any earlier run, so the report data source holds
                    // only this run's info table.
                    StartUp.DataSourceReport.Tables.Clear();
                    DataTable InfoTable = new DataTable("tbInfo");
                    InfoTable.Columns.Add("StartDateTime");
                    InfoTable.Columns.Add("EndDateTime");
                    InfoTable.Columns.Add("tk");
                    InfoTable.Columns.Add("ten_tk");
                    InfoTable.Columns.Add("ten_tk2");
                    InfoTable.Columns.Add("ma_kh");
                    InfoTable.Columns.Add("ten_kh");
                    InfoTable.Columns.Add("ten_kh2");
                    InfoTable.Columns.Add("Ma_nt0");

                    // Values follow the column order above. The dates are stored as display text,
                    // the codes are trimmed, both language variants of each name are stored, and
                    // the M_MA_NT0 option fills Ma_nt0.
                    InfoTable.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text, txtAccount.Text.Trim(), txtAccount.RowResult["ten_tk"].ToString().Trim(),
                        txtAccount.RowResult["ten_tk2"].ToString().Trim(), txtCustomer.Text.Trim(), txtCustomer.RowResult["ten_kh"].ToString().Trim(),
                        txtCustomer.RowResult["ten_kh2"].ToString().Trim(), JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString());
                    StartUp.DataSourceReport.Tables.Add(InfoTable);
                    bool IsDetail = true;
        
                    // A template value of "1" requests the non-detailed report; any other value
                    // keeps IsDetail true.
                    if (cbMauBaoCao2.Value.ToString().Equals("1"))
                        IsDetail = false;
                    // The form is hidden, not closed, before the voucher grid is shown.
                    this.Hide();
                    // The dates are passed as their raw Value objects, and the customer name is
                    // taken from the label text rather than from RowResult.
                    StartUp.CallGridVouchers(isFirstLoad, txtAccount.Text.Trim(), txtCustomer.Text.Trim(), 
                        GetFilter() , lblNameCustomer.Text.Trim(), TxtStartDateTime.Value, TxtEndDateTime.Value, IsDetail);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by CallGridVouchers after the form is
                // hidden, is passed to ErrorLog.CatchMessage and not rethrown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            
        }
        /// <summary>
        /// Builds a SQL fragment that starts with " and 1=1", so every later condition can be
        /// appended with a leading " and ". For example, a unit code of A'B gives " and 1=1 and
        /// ma_dvcs like 'A''B%'".
        /// </summary>
        public string GetFilter()
        {
            string filter = " and 1=1";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                // Single quotes are doubled for the SQL literal, and the trailing % makes this a
                // prefix match on the unit code.
                filter += " and ma_dvcs like '" + txtMa_dvcs.Text.Replace("'", "''") + "%'";
            }

            // _GenerateSQLString must run before arrStrFilter is read. Only the first entry is
            // appended, and only when it is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return filter;
        }
    }
}
