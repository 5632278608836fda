/*
 * Collects a report's filter settings, checks them, turns them into a SQL condition and passes
 * everything to StartUp.CallGridReport. On load, the code search boxes are initialised, their name
 * labels are filled for the current language, and the comparison period (txtngay_ct4/txtngay_ct5)
 * is set to twelve months before the main period. On OK, CheckValid must pass first.
 * GetStringAdvance then builds the condition, the dates are formatted as yyyyMMdd strings, and the
 * form is hidden before the report call. Leaving a code box refreshes its name label.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace INTH7N
{
    public partial class FrmFilter : SmReport.FormFilter
    {
        /// <summary>
        /// Passed unchanged to CallGridReport on every OK; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtma_kh.SearchInit();
            txtma_vt.SearchInit();
            txtMaKho.SearchInit();
            // The label shows ten_kho when the M_LAN option is "V", otherwise ten_kho2; it stays
            // empty when the box has no matched row.
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            tblten_kh.Text = txtma_kh.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
            tblten_vt.Text = txtma_vt.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtma_vt.RowResult["ten_vt"].ToString() : txtma_vt.RowResult["ten_vt2"].ToString();
            // Calls the handlers directly to seed the comparison dates from the initial main
            // dates; neither handler reads sender or e, so nulls are harmless.
            txtHDDenNgay_LostFocus(null, null);
            txtHDTuNgay_LostFocus(null, null);
            txtHDTuNgay.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                string filter = GetStringAdvance();
                string fromDate = "";
                string toDate = "";
                // An empty date box sends an empty string, not a date; a filled one becomes eight
                // digits, year then month then day.
                if (!string.IsNullOrEmpty(txtHDTuNgay.Text))
                    fromDate = ((DateTime)txtHDTuNgay.Value).ToString("yyyyMMdd");
                if (!string.IsNullOrEmpty(txtHDDenNgay.Text))
                    toDate = ((DateTime)txtHDDenNgay.Value).ToString("yyyyMMdd");
                string prevFromDate = "";
                string prevToDate = "";
                if (!string.IsNullOrEmpty(txtngay_ct4.Text))
                    prevFromDate = ((DateTime)txtngay_ct4.Value).ToString("yyyyMMdd");
                if (!string.IsNullOrEmpty(txtngay_ct5.Text))
                    prevToDate = ((DateTime)txtngay_ct5.Value).ToString("yyyyMMdd");
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                Hide();
                // bool.Parse accepts only "True" or "False" in any letter case and throws
                // FormatException for any other text in cbmau_bc.
                StartUp.CallGridReport(isFirstLoad, fromDate, toDate, prevFromDate, prevToDate, filter, bool.Parse(cbmau_bc.Value.ToString()));
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted literal it is
        /// concatenated into, e.g. O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("'", "''");
        }

        public string GetStringAdvance()
        {
            // The condition always starts with nxt = 1 and each filled box adds an AND clause,
            // e.g. customer KH01 gives " nxt = 1  AND ma_kh like 'KH01'". Because LIKE is used,
            // any % or _ typed into a box acts as a wildcard.
            string condition = " nxt = 1 ";
            if (!string.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
                // The trimmed list is passed with ',' as the delimiter, and a row passes when
                // dbo.InList returns 1.
                condition = condition + " and dbo.[InList](ma_nx,'" + EscapeSql(txtDsManx.Text.Trim()) + "',',') = 1";
            }
            if (!string.IsNullOrEmpty(txtma_kh.Text.Trim()))
                condition = condition + " AND ma_kh like '" + EscapeSql(txtma_kh.Text) + "'";
            if (!string.IsNullOrEmpty(txtma_vt.Text.Trim()))
                condition = condition + " AND ma_vt like '" + EscapeSql(txtma_vt.Text) + "'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                condition = condition + " AND ma_kho like'" + EscapeSql(txtMaKho.Text) + "'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                condition = condition + " AND rtrim(ma_dvcs) like '" + EscapeSql(txtma_dvcs.Text.Trim()) + "'";
            GridSearch._GenerateSQLString();
            // Only the first element of the grid's generated filter is appended, and only when the
            // array exists and that element is non-empty.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    condition = condition + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return condition;
        }

        /// <summary>
        /// Checks run in order and the first failure shows its message, focuses the offending box
        /// and returns false. A lone filled date is rejected if its year exceeds 2078. When both
        /// dates are filled, the start must not be after the end, and only the start year is
        /// limited to 1900–2078.
        /// </summary>
        private bool CheckValid()
        {
            if (string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()))
                {
                    if (((DateTime)txtHDDenNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(350, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtHDDenNgay.Focus();
                        return false;
                    }
                }
            }
            if (string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
                {
                    if (((DateTime)txtHDTuNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(365, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtHDTuNgay.Focus();
                        return false;
                    }
                }
            }
            if (!string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
            {
                if ((DateTime)txtHDTuNgay.Value > (DateTime)txtHDDenNgay.Value)
                {
                    ExMessageBox.Show(375, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDTuNgay.Focus();
                    txtHDTuNgay.SelectAll();
                    return false;
                }
                if (((DateTime)txtHDTuNgay.Value).Year < 1900 || ((DateTime)txtHDTuNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(380, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDTuNgay.Focus();
                    return false;
                }
            }
            return true;
        }

        private void txtma_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Looks the language up in StartupBase.M_LAN, whereas the load handler reads the M_LAN
            // option from SysObj.
            if (txtma_kh.RowResult == null)
                tblten_kh.Text = "";
            else
                tblten_kh.Text = StartupBase.M_LAN.Equals("V") ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
        }

        private void txtma_vt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_vt.RowResult == null)
                tblten_vt.Text = "";
            else
                tblten_vt.Text = StartupBase.M_LAN.Equals("V") ? txtma_vt.RowResult["ten_vt"].ToString() : txtma_vt.RowResult["ten_vt2"].ToString();
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text with no matched row leaves the label as it was; only empty text clears it.
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                    lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }

        private void txtHDTuNgay_LostFocus(object sender, RoutedEventArgs e)
        {
            // Sets the comparison start to one year before the main start. AddMonths clamps to the
            // month's last day, so 29 February maps to 28 February. Invalid input leaves the
            // comparison date unchanged.
            if (txtHDTuNgay.IsValueValid)
                txtngay_ct4.Value = ((DateTime)txtHDTuNgay.Value).AddMonths(-12);
        }

        private void txtHDDenNgay_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtHDDenNgay.IsValueValid)
                txtngay_ct5.Value = ((DateTime)txtHDDenNgay.Value).AddMonths(-12);
        }
    }
}
