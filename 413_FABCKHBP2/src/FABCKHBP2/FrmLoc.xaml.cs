/*
 * Collects a year, a start and end period and optional filter codes, checks them, and passes them
 * to StartUp.CallGridVouchers to load the report data. On load the controls are seeded from
 * StartUp.Parameter and the M_NGAY_CT1 and M_NGAY_CT2 dates. While the user edits, the period
 * handlers show each period's first or last date, and the lookup handlers fill name labels from
 * the chosen row. On OK, the handler clears StartUp.DataSourceReport and adds a tbInfo table. It
 * then gets a SQL condition from GetFilter and sets the date system variables and report
 * properties before the call.
 */
using System;
using System.Data;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using LorlaNor;
using SmReport;

namespace FABCKHBP2
{
    public partial class FrmLoc
    {
        /// <summary>
        /// Passed unchanged to CallGridVouchers; nothing in this class sets it, so it stays true
        /// unless changed from outside.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Names the source the search grid works over; GetFilter later asks GridSearch for the
            // condition it builds.
            GridSearch.tableList = "v_dmts";
            // Each checkbox is ticked only when its parameter is exactly "1"; any other value
            // leaves it unticked.
            chkThoi_kh_ck.IsChecked = StartUp.Parameter[1] == "1";
            chkHet_kh_ck.IsChecked = StartUp.Parameter[2] == "1";
            txtKieu_xem.Text = StartUp.Parameter[3];
            // Year comes from the start date and the end period from the end date's month, e.g. 15
            // Mar 2024 and 30 Jun 2024 give 2024 and 6; an unconvertible date throws here, with no
            // catch.
            txtnam.Text = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtky2.Value = (Convert.ToDateTime(M_NGAY_CT2).Month.ToString());
            txtnam.Focus();

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("'", "''");
        }

        public string GetFilter()
        {
            // Starting with an always-true term lets every later condition be appended with " and
            // " without tracking whether it is the first.
            string mHaving = " 1 = 1 ";

            if (!string.IsNullOrEmpty(txtLTS.Text))
                mHaving = mHaving + " and loai_ts LIKE '" + EscapeSql(txtLTS.Text) + "%'";


            // Each non-empty field adds a prefix match, e.g. unit code HN appends " and ma_dvcs
            // like 'HN%'".
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                mHaving += " and ma_dvcs like '" + EscapeSql(txtMaDVCS.Text.Trim()) + "%'";

            if (!string.IsNullOrEmpty(txtLTS.Text.Trim()))
                mHaving += " and loai_ts like '" + EscapeSql(txtLTS.Text.Trim()) + "%'";

            if (!string.IsNullOrEmpty(txtso_the_ts.Text.Trim()))
                mHaving += " and so_the_ts like '" + EscapeSql(txtso_the_ts.Text.Trim()) + "%'";


            // Runs before arrStrFilter is read; only its first entry is used, and a null array or
            // empty entry adds nothing.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    mHaving = mHaving + " and " + GridSearch.arrStrFilter[0];
            }

            // With only unit code A given and no grid filter, the result is " 1 = 1  and ma_dvcs
            // like 'A%'".
            return mHaving;

        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message and focuses the
        /// control at fault. The report is built only when every check passes. Non-numeric input
        /// makes Convert throw, and the exception is logged.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only emptiness is tested here; the year's range is checked after the period
                // checks.
                if (string.IsNullOrEmpty(txtnam.Text))
                {
                    ExMessageBox.Show(50, StartupBase.SysObj, "Kỳ lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtnam.Focus();
                }

                else if (Convert.ToDecimal(txtky1.Value) < 1 || Convert.ToDecimal(txtky1.Value) > 12)
                {
                    ExMessageBox.Show(60, StartupBase.SysObj, "Từ kỳ phải từ 1 đến 12!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky1.Focus();
                }
                else if (Convert.ToDecimal(txtky2.Value) < 1 || Convert.ToDecimal(txtky2.Value) > 12)
                {
                    ExMessageBox.Show(65, StartupBase.SysObj, "Đến kỳ phải từ 1 đến 12!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky2.Focus();
                }
                else if (Convert.ToDecimal(txtky1.Value) > Convert.ToDecimal(txtky2.Value))
                {
                    ExMessageBox.Show(70, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky1.Focus();
                }
                else if (Convert.ToDecimal(txtnam.Value) < 1900 || Convert.ToDecimal(txtnam.Value) > 2078)
                {
                    ExMessageBox.Show(75, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtnam.Focus();
                }

                else
                {
                    //xu ly loc du lieu
                    StartUp.DataSourceReport.Tables.Clear();

                    // Only the columns are defined here, with the four totals typed decimal; no
                    // rows are added.
                    DataTable table = new DataTable("tbInfo");
                    table.Columns.Add("Nam");
                    table.Columns.Add("Ky1");
                    table.Columns.Add("Ky2");
                    table.Columns.Add("t_nguyen_gia", typeof(decimal));
                    table.Columns.Add("t_gt_kh_ky", typeof(decimal));
                    table.Columns.Add("t_gt_da_kh", typeof(decimal));
                    table.Columns.Add("t_gt_cl", typeof(decimal));

                    // Added after the Clear, so tbInfo is the only table present when
                    // CallGridVouchers runs.
                    StartUp.DataSourceReport.Tables.Add(table);

                    string mHaving = GetFilter();
                    // Hide rather than Close keeps the window instance and its control values.
                    Hide();
                    //report moi
                    bool reportformoi = true;
                    // Only the value "1" turns the flag off; any other value keeps it true, and a
                    // null value throws and is logged.
                    if ((cbMauBaoCao2.Value).ToString().Equals("1"))
                    {
                        reportformoi = false;
                    }

                    StartUp.nhom = "1";
                    StartUp.kieu_xem = txtKieu_xem.Text.Trim();
                    // Both flags are reset to "0" first, so an unticked or indeterminate (null)
                    // checkbox always sends "0".
                    StartUp.thoi_kh_ck = "0";
                    StartUp.het_kh_ck = "0";
                    if (chkThoi_kh_ck.IsChecked == true) StartUp.thoi_kh_ck = "1";
                    if (chkHet_kh_ck.IsChecked == true) StartUp.het_kh_ck = "1";

                    // The first day of the start period, e.g. period 3 of 2024 gives 1 Mar 2024.
                    StartupBase.SysObj.SetSysvar("M_ngay_ct1", new DateTime(Convert.ToInt32(txtnam.Text.Trim()), Convert.ToInt32(txtky1.Text.Trim()), 1));
                    // Builds the last day of the end period, e.g. year 2024, period 2 gives
                    // DaysInMonth 29 and 29 Feb 2024, whatever the current culture.
                    StartupBase.SysObj.SetSysvar("M_ngay_ct2", new DateTime(Convert.ToInt32(txtnam.Text.Trim()), Convert.ToInt32(txtky2.Text.Trim()), DateTime.DaysInMonth(Convert.ToInt32(txtnam.Text), Convert.ToInt32(txtky2.Text.Trim()))));
                    Report.Properties["M_NAM"] = txtnam.Value;
                    Report.Properties["M_KY1"] = txtky1.Value;
                    Report.Properties["M_KY2"] = txtky2.Value;

                    // The department code is trimmed, while the year and periods are passed as
                    // typed.
                    StartUp.CallGridVouchers(isFirstLoad, txtnam.Text, txtky1.Text, txtky2.Text, txtBpTS.Text.Trim(), mHaving, reportformoi);


                }

            }
            catch (Exception ex)
            {

                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Converts the year and period only when the year is 1900–2079 and the period is 1–12;
        /// otherwise the label keeps its old text. The &gt; 0 test is already covered by the 1900
        /// bound.
        /// </summary>
        private void NamKy1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtnam.Text) && Convert.ToInt32(txtnam.Text.Trim()) > 0 && Convert.ToInt32(txtnam.Text.Trim()) >= 1900 && Convert.ToInt32(txtnam.Text.Trim()) <= 2079 && !string.IsNullOrEmpty(txtky1.Text) && Convert.ToInt32(txtky1.Text.Trim()) >= 1 && Convert.ToInt32(txtky1.Text.Trim()) <= 12)
                {
                    DateTime mTuNgay = NgayTC.StartOfPeriod(int.Parse(txtnam.Text.ToString()),
                                                               int.Parse(txtky1.Text.Trim()));

                    lblTuDen1.Text = mTuNgay.ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same guard as the start-period handler, but it shows the last day of the end period in
        /// lblTuDen2.
        /// </summary>
        private void NamKy2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtnam.Text) && Convert.ToInt32(txtnam.Text.Trim()) > 0 && Convert.ToInt32(txtnam.Text.Trim()) >= 1900 && Convert.ToInt32(txtnam.Text.Trim()) <= 2079 && !string.IsNullOrEmpty(txtky2.Text) && Convert.ToInt32(txtky2.Text.Trim()) >= 1 && Convert.ToInt32(txtky2.Text.Trim()) <= 12)
                {
                    DateTime mTuNgay = NgayTC.EndOfPeriod(int.Parse(txtnam.Text.ToString()),
                                                               int.Parse(txtky2.Text.Trim()));

                    lblTuDen2.Text = mTuNgay.ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// A year change affects both dates, so this handler refreshes both labels.
        /// </summary>
        private void NamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            NamKy1_ValueChanged(sender, e);
            NamKy2_ValueChanged(sender, e);
        }

        /// <summary>
        /// Selecting all text on focus means typing replaces the whole value; the sender is
        /// expected to be a XamMaskedEditor.
        /// </summary>
        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        /// <summary>
        /// When a row was found, M_LAN "V" shows ten_loai and any other language ten_loai2; when no
        /// row was found, the label is cleared.
        /// </summary>
        private void txtLTS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtLTS.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    txtten_plts.Text = txtLTS.RowResult["ten_loai"].ToString();
                else
                    txtten_plts.Text = txtLTS.RowResult["ten_loai2"].ToString();
            }
            else
            {
                txtten_plts.Text = "";
            }
        }

        /// <summary>
        /// Same pattern for the department, reading ten_bpts or ten_bpts2.
        /// </summary>
        private void txtBpTS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtBpTS.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts"].ToString();
                else
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts2"].ToString();
            }
            else
            {
                txtten_Bpts.Text = "";
            }
        }

        private void txtso_the_ts_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Unlike the other lookups, a missing row or empty code returns without clearing
            // txtten_ts, so any earlier name stays.
            if (txtso_the_ts.RowResult == null || string.IsNullOrEmpty(txtso_the_ts.Text.Trim())) return;
            txtso_the_ts.IsShowGrid = false;
            if (StartupBase.M_LAN.Equals("V"))
                txtten_ts.Text = txtso_the_ts.RowResult["ten_ts"].ToString();
            else
                txtten_ts.Text = txtso_the_ts.RowResult["ten_ts2"].ToString();

        }

    }
}
