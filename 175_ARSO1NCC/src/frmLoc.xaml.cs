/*
 * Filter dialog for the ARSO1NCC report: it collects a date range, an account code, a customer
 * code, a unit code and report options, checks them, and passes them to StartUp to open the
 * voucher grid. On load, and whenever the account or customer box loses focus, the matched lookup
 * row supplies the name shown beside the box. That name comes from the ten_tk or ten_kh column
 * when the M_LAN setting is "V", and from the ten_tk2 or ten_kh2 column otherwise. Pressing OK
 * runs the checks in a fixed order and stops at the first failure. It then rebuilds
 * StartUp.DataSourceReport with a one-row tbInfo table, hides the form and calls
 * StartUp.CallGridVouchers, adding the extra conditions that GetFilter reads from GridSearch.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using System.Windows.Input;
using SmErrorLib;
using JalroTra;
namespace ARSO1NCC
{
	/// <summary>
	/// Filter form of the report.
	/// </summary>
	public partial class FrmLoc:SmReport.FormFilter
	{
        // declare variables
        public static String ten_tk = "";// noi luu ten tk ung voi tk tren grid tra cuu so chi tiet
        /// <summary>
        /// These four statics belong to the class, not to one form, so every FrmLoc instance shares
        /// them; they are written only in ConfirmGridView_OnOk, and each keeps its earlier value
        /// when the matching lookup returns no row.
        /// </summary>
        public static String ten_tk2 = "";
        public static String ten_kh = "";
        public static String ten_kh2 = "";
        /// <summary>
        /// Registered under the name "ReadOnlyMaDVCS" with a default of true; the MaDVCS wrapper
        /// below reads and writes this same property.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
             DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));
        /// <summary>
        /// Form_Loaded sets this to false when StartUp.GetCountDVCS() reports more than one unit
        /// and to true otherwise, changing txtma_dvcs.IsTabStop along with it.
        /// </summary>
        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }
        /// <summary>
        /// Filled in Form_Loaded from the M_LAN option; the name lookups in this form compare
        /// StartupBase.M_LAN instead.
        /// </summary>
        private String M_LAN;

        // Initialize the form
		public FrmLoc()
		{
			InitializeComponent();
			LorlaNor.SysFunc.LoadIcon(this);
            BindingSysObj = JalroTra.StartupBase.SysObj;
		}
        #region Events
        /// <summary>
        /// Handles the Loaded event of the Form control.
        /// Process : + Show names of the account and customer already entered
        ///           + Set up the search grid and the unit field
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Get language value
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // The name labels are filled here only when a code is already in the box when the form
            // opens, so a remembered filter shows its names straight away; an empty box leaves the
            // label untouched.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                // SearchInit runs before RowResult is read, the same order used in
                // ConfirmGridView_OnOk.
                txtAccount.SearchInit();

                if (txtAccount.RowResult != null)
                {
                    // The account check trims M_LAN before upper-casing it, but the customer check
                    // at the matching step does not.
                    if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        this.lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        this.lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                }
            }
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();

                if (txtCustomer.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN.ToUpper().Equals("V"))
                    {
                        this.lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                    }
                    else
                    {
                        this.lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();

                    }
                }
            }
            // set up GridSearch
            GridSearch.SysObj = StartupBase.SysObj;
            // tableList names the source that GridSearch builds its extra conditions from, which
            // GetFilter later reads.
            GridSearch.tableList = "v_ARSO1NCC";
            // set focus on Account control
            txtAccount.IsFocus = true;
            // With more than one unit, the unit box becomes a tab stop and MaDVCS goes false; with
            // one unit or none, it is skipped by Tab and MaDVCS stays true.
            if (StartUp.GetCountDVCS() > 1)
            {
                MaDVCS = false;
                txtma_dvcs.IsTabStop = true;
            }
            else
            {
                MaDVCS = true;
                txtma_dvcs.IsTabStop = false;
            }
        }
        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Keeps the label in step with the box as the user leaves it: it shows the name from
            // the matched row, and it is cleared when the box is empty or no row matched.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    this.lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                }
                else
                {
                    this.lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
            }
            else
            {
                this.lblNameAccount.Text = "";
            }
        }

        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same rule as the account handler, for the customer box and its ten_kh or ten_kh2
            // column.
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    this.lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                }
                else
                {
                    this.lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();

                }
            }
            else
            {
                this.lblNameCustomer.Text = "";
            }
        }

        /// <summary>
        /// Handles the OnOk event of the ConfirmGridView control.
        /// Process : + Check Date is valid
        ///           + Check Account and Customer is not null and exist in database
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Any exception in the checks, the table building or the grid call ends up in
            // ErrorLog.CatchMessage, including a FormatException from int.Parse on
            // cbChiTietTheoHH.
            try
            {
                // check date
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2050, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2055, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // The validity flags are checked before these null checks, and both run before the
                // DateTime casts, so the casts below only ever see a filled value.
                if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(2060, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(2065, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // A start after the end fails with message 2075 and puts focus on the end date; an
                // equal start and end passes.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2075, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // check account
                if (String.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(2080, StartupBase.SysObj, "Chưa vào tài khoản công nợ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                    return;
                }
                // CheckLostFocus decides whether the typed account is accepted; an empty box is
                // caught one step earlier with its own message, 2080.
                if (!txtAccount.CheckLostFocus())
                {
                    ExMessageBox.Show(2085, StartupBase.SysObj, "Tài khoản công nợ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                    return;
                }

                // check Customer
                if (String.IsNullOrEmpty(txtCustomer.Text.Trim()))
                {
                    ExMessageBox.Show(2090, StartupBase.SysObj, "Chưa vào khách hàng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCustomer.IsFocus = true;
                    return;
                }
                if (!txtCustomer.CheckLostFocus())
                {
                    ExMessageBox.Show(2095, StartupBase.SysObj, "Mã khách hàng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCustomer.IsFocus = true;
                    return;
                }
                // The lookups are refreshed here so that the names stored in the static fields
                // match the codes that have just been checked.
                txtAccount.SearchInit();
                txtCustomer.SearchInit();
                if (txtCustomer.RowResult != null)
                {
                    ten_kh = txtCustomer.RowResult["ten_kh"].ToString();
                    ten_kh2 = txtCustomer.RowResult["ten_kh2"].ToString();

                }
                if (txtAccount.RowResult != null)
                {
                    ten_tk = txtAccount.RowResult["ten_tk"].ToString();
                    ten_tk2 = txtAccount.RowResult["ten_tk2"].ToString();

                }

                //tạo bảng chứa đối tượng

                StartUp.DataSourceReport.Tables.Clear();
                DataTable tbInfo = new DataTable("tbInfo");
                // Columns added by name alone are string columns, so the dates go in as the text
                // shown in the date boxes, not as DateTime values.
                tbInfo.Columns.Add("StartDateTime");
                tbInfo.Columns.Add("EndDateTime");
                tbInfo.Columns.Add("tk");
                tbInfo.Columns.Add("ten_tk");
                tbInfo.Columns.Add("ten_tk2");
                tbInfo.Columns.Add("ma_kh");
                tbInfo.Columns.Add("ten_kh");
                tbInfo.Columns.Add("ten_kh2");
                tbInfo.Columns.Add("Ma_nt0");

                tbInfo.Rows.Add(
                        TxtStartDateTime.Text,
                        TxtEndDateTime.Text,
                        txtAccount.Text,
                        ten_tk,
                        ten_tk2,
                        txtCustomer.Text,
                        ten_kh,
                        ten_kh2,
                        StartupBase.SysObj.GetOption("M_MA_NT0").ToString()
                    );
                StartUp.DataSourceReport.Tables.Add(tbInfo);
                // kieumb is true unless cbMauBaoCao2 holds "1"; for example, "0" or "2" both leave
                // it true.
                bool kieumb = true;
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                {
                    kieumb = false;
                }
                //show lên lưới
                this.Hide();
                // The customer name passed on is the label text, not the static ten_kh or ten_kh2,
                // so it follows the M_LAN choice made when the label was filled.
                StartUp.CallGridVouchers(
                                    true, 
                                    this.txtAccount.Text.Trim(),
                                    this.txtCustomer.Text.Trim(), 
                                    this.lblNameCustomer.Text.Trim(), 
                                    TxtStartDateTime.Value, 
                                    TxtEndDateTime.Value, 
                                    int.Parse(cbChiTietTheoHH.Value.ToString()),
                                    kieumb, 
                                    txtma_dvcs.Text.Trim(),
                                    GetFilter()
                                );
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public string GetFilter()
        {
            // _GenerateSQLString is called first so that arrStrFilter holds conditions built from
            // the grid's current entries.
            GridSearch._GenerateSQLString();
            string filter = "";
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    // Only the first entry of arrStrFilter is used, and it gets a leading " and "
                    // so it can be added to an existing condition: an entry of "x = 1" gives " and
                    // x = 1", while a null array or an empty first entry gives "".
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return filter;
        }
        #endregion
    }
}
