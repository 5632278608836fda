/*
 * Collects the settings for a stock report on one item and, optionally, a warehouse, a lot, a unit
 * code and a date range, then hands them to StartUp. On load it fills in names for any codes
 * already entered and copies the start date into TxtNgayMS. On confirm it runs a chain of checks
 * that stops at the first failure. When every check passes, it puts one header row into
 * StartUp.DataSourceReport, hides the form and calls StartUp.CallGridVouchers with a WHERE clause
 * from GetFilter. The focus and text handlers keep the name labels current and limit lot lookups
 * to the chosen item.
 */
using System;
using System.Data;
using SmReport;
using SmErrorLib;
using JalroTra;

namespace Inlotso1
{
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Passed unchanged to StartUp.CallGridVouchers on each confirm; nothing here sets it to
        /// false.
        /// </summary>
        public bool isFirstLoad = true;
        
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {


            // Makes the TxtNgayMS date start out equal to the filter start date.
            TxtNgayMS.dValue = TxtStartDateTime.dValue;

 
            // SearchInit is run on prefilled codes so that RowResult is filled before the label
            // reads it. The label shows ten_kho when M_LAN is "V" and ten_kho2 otherwise; the item
            // block below follows the same rule.
            if (!string.IsNullOrEmpty(txtKho.Text.Trim()))
            {
                txtKho.SearchInit();
                if (txtKho.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lblTenKho.Text = txtKho.RowResult["ten_kho"].ToString();
                    else
                        lblTenKho.Text = txtKho.RowResult["ten_kho2"].ToString();
                }
            }
            if (!string.IsNullOrEmpty(txtVatTu.Text.Trim()))
            {
                txtVatTu.SearchInit();
                if (txtVatTu.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lblTenVT.Text = txtVatTu.RowResult["ten_vt"].ToString();
                    else
                        lblTenVT.Text = txtVatTu.RowResult["ten_vt2"].ToString();
                }

            }
            // Sets the table name that GridSearch uses to build the extra conditions GetFilter
            // reads.
            GridSearch.tableList = "v_Inlotso1";

            TxtStartDateTime.Focus();

        }

        /// <summary>
        /// Starts from "1=1" so that each condition can simply be appended with AND. Single quotes
        /// are doubled, so a warehouse code A'1 gives AND ma_kho LIKE 'A''1'. The warehouse, item
        /// and lot codes get no wildcard, so they match exactly unless the user types % or _. The
        /// unit code gets a trailing %, so "01" also matches "015".
        /// </summary>
        public string GetFilter()
        {
            string filter = "1=1";
                        
            if (!string.IsNullOrEmpty(txtKho.Text)) filter = filter + "  AND ma_kho LIKE '" + txtKho.Text.Replace("'", "''") +"'";
            if (!string.IsNullOrEmpty(txtVatTu.Text)) filter = filter + "  AND ma_vt LIKE '" + txtVatTu.Text.Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_lot.Text)) filter = filter + "  AND lot_nbr LIKE '" + txtma_lot.Text.Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text)) filter = filter + " and ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + txtMaDVCS.Text.Replace("'", "''") + "%')";
         
            // _GenerateSQLString has to run before arrStrFilter is read. Only its first element is
            // used, and only when it is not empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    filter = filter + " and " + GridSearch.arrStrFilter[0];
            }
            return filter;

        }

        /// <summary>
        /// The checks run in order and stop at the first one that fails, which shows its message
        /// and moves focus to the field at fault. The report data is built only when all of them
        /// pass.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtVatTu.Text.Trim()))
                {
                    ExMessageBox.Show(1975, StartupBase.SysObj, "Chưa vào vật tư!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtVatTu.IsFocus = true;
                }

                else if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1980, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }

                else if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1985, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();

                }

                else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(1990, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }

                else if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(1995, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2005, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (!TxtNgayLapThe.IsValueValid)
                {
                    ExMessageBox.Show(2010, StartupBase.SysObj, "Ngày lập thẻ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    TxtNgayLapThe.Focus();

                }
                else if (!TxtNgayMS.IsValueValid)
                {
                    ExMessageBox.Show(2015, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    TxtNgayMS.Focus();

                }
                else if (!txtVatTu.CheckLostFocus())
                {
                    ExMessageBox.Show(2016, StartupBase.SysObj, "Chưa vào mã vật tư!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtVatTu.IsFocus = true;
                }

                else
                {

                    // Clearing first means the data source holds only the one tbInfo table built
                    // below.
                    StartUp.DataSourceReport.Tables.Clear();
                    DataTable tb = new DataTable("tbInfo");
                    tb.Columns.Add("StartDateTime");
                    tb.Columns.Add("EndDateTime");
                    tb.Columns.Add("ma_kho");
                    tb.Columns.Add("ten_kho");
                    tb.Columns.Add("ten_kho2");
                    tb.Columns.Add("ma_vt");
                    tb.Columns.Add("ten_vt");
                    tb.Columns.Add("ten_vt2");
                    tb.Columns.Add("ngay_lap_the");
                    tb.Columns.Add("to_so");
                    tb.Columns.Add("ngay_ms");
                    tb.Columns.Add("dvt");
                    tb.Columns.Add("tk_vt");
                    tb.Columns.Add("ma_lot");
                    tb.Columns.Add("ten_lot");
                    tb.Columns.Add("ten_lot2");
                    tb.Columns.Add("ngay_sd");

                    // The lot values stay empty when no lot was looked up. An expiry date is cut
                    // to its date part and written as dd-MM-yyyy, and a DBNull expiry date stays
                    // empty.
                    string ngay_sd = "";
                    string ten_lot = "";
                    string ten_lot2 = "";
                    if(txtma_lot.RowResult!=null)
                    {
                        object dateValue2 = txtma_lot.RowResult["ngay_sd"];
                        if (dateValue2 != DBNull.Value)
                        {
                            DateTime ngaysd1 = ((DateTime)dateValue2).Date;
                            ngay_sd = (ngaysd1).ToString("dd-MM-yyyy");
                 
                        }
                        ten_lot = txtma_lot.RowResult["ten_lot"].ToString().Trim();
                        ten_lot2 = txtma_lot.RowResult["ten_lot2"].ToString().Trim();
                    }
                                      

                    // The values must follow the order of the columns added above. ten_kho2 is
                    // blank when there is no warehouse code or no lookup row. The item row is read
                    // directly because the checks above have already passed for the item.
                    tb.Rows.Add(new object[] {                        
                        TxtStartDateTime.Text,
                        TxtEndDateTime.Text,
                        txtKho.Text,
                        lblTenKho.Text,
                        string.IsNullOrEmpty(txtKho.Text.Trim()) || txtKho.RowResult == null ? "" : txtKho.RowResult["ten_kho2"].ToString(),

                        txtVatTu.Text,
                        lblTenVT.Text,
                        txtVatTu.RowResult["ten_vt2"].ToString().Trim(),
                        TxtNgayLapThe.Text,
                        TxtToSo.Text,
                        TxtNgayMS.Text,
                        txtVatTu.RowResult["dvt"].ToString(),
                        txtVatTu.RowResult["tk_vt"].ToString(),
                        txtma_lot.Text.Trim(),
                        ten_lot,
                        ten_lot2,
                        ngay_sd

                    });
                    // The table is added only once its row is filled, so the data source never
                    // holds a half-built header.
                    StartUp.DataSourceReport.Tables.Add(tb);
                    
                    // The form is hidden rather than closed, so the instance and its entered
                    // values stay in memory.
                    this.Hide();
                    // GetFilter runs after the hide and rebuilds the GridSearch conditions from
                    // the current field values.
                    string filter = GetFilter();
                    // The report layout number is parsed from cbMauBaoCao2's value, and a value
                    // that is not a number throws into the catch below.
                    StartUp.CallGridVouchers(isFirstLoad, txtKho.Text, lblTenKho.Text, txtVatTu.Text, lblTenVT.Text, txtma_lot.Text, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, int.Parse(cbMauBaoCao2.Value.ToString()));

                }

            }
            catch (Exception ex)
            {
                // Any exception in the checks or the build is logged here. If it comes after the
                // hide, the form stays hidden.
                ErrorLog.CatchMessage(ex);
            }
            

        }

        /// <summary>
        /// The label shows a name only when the code is filled in and resolved. Otherwise it is
        /// cleared, so a stale name is never shown.
        /// </summary>
        private void txtKho_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtKho.Text.Trim()) && txtKho.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTenKho.Text = txtKho.RowResult["ten_kho"].ToString();
                else
                    lblTenKho.Text = txtKho.RowResult["ten_kho2"].ToString();
            }
            else
                lblTenKho.Text = "";
        }

        /// <summary>
        /// Same rule as the warehouse label: the name column depends on M_LAN, and the label is
        /// cleared when the code is blank or unresolved.
        /// </summary>
        private void txtVatTu_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtVatTu.Text.Trim()) && txtVatTu.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTenVT.Text = txtVatTu.RowResult["ten_vt"].ToString();
                else
                    lblTenVT.Text = txtVatTu.RowResult["ten_vt2"].ToString();
            }
            else
                lblTenVT.Text = "";
        }

        /// <summary>
        /// Uses the same language rule with ten_lot and ten_lot2, and clears the label when there
        /// is no lot row.
        /// </summary>
        private void txtma_lot_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtma_lot.Text.Trim()) && txtma_lot.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTen_lot.Text = txtma_lot.RowResult["ten_lot"].ToString();
                else
                    lblTen_lot.Text = txtma_lot.RowResult["ten_lot2"].ToString();
            }
            else
                lblTen_lot.Text = "";
        }

        /// <summary>
        /// Limits the lot lookup to lots of the current item. Quotes are doubled, so an item code
        /// X'1 gives ma_vt = 'X''1'.
        /// </summary>
        private void txtma_lot_PreviewGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtma_lot.FilterAdd = string.Format("ma_vt = '{0}'", txtVatTu.Text.Trim().Replace("'", "''"));
        }

        private void txtVatTu_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // TextChanged can fire before txtma_lot exists, for example while the XAML is still
            // loading.
            if (txtma_lot == null) return;
            // Reapplies the lot filter as the item code changes, so the lot lookup follows the
            // item even without a focus change. The handler ignores its null arguments.
            txtma_lot_PreviewGotFocus(null, null);
        }
    }
}
