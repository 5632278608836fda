/*
 * Collects report parameters (year, a from/to period pair, group, detail flag, unit code and grid
 * search conditions) and passes them to StartUp.CallGridReport. On load it sets the year to the
 * current year and fills the period date labels by calling the LostFocus handlers directly. On OK,
 * validateInput runs first. Only if it passes are the StartUp fields set and the filter built by
 * getFilter, which also writes StartUp.g_ma_bp and g_ma_tg_ts. The form is then hidden, the Report
 * properties are set and the report is called, with any exception on that path sent to ErrorLog.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using FXBCGIAM.Properties;
using Sm;
using Britevex.Windows;
using JalroTra;
using SmErrorLib;
using SmReport;

namespace FXBCGIAM
{
    public partial class FrmLoc
    {
        #region Initial

        public FrmLoc()
        {
            InitializeComponent();
        }
        #endregion

        #region Events


        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The year is set before the period handlers run because both parse txtNam to build
            // their labels. An empty period box falls back to the current month.
            txtNam.Text = System.DateTime.Now.Year.ToString();
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);

            txtNam.Focus();
            // Parameters[0] is read without a length check, so at least one startup parameter must
            // exist. A second parameter, when present, replaces the detail default of "1".
            txtNhom.Value = StartUp.Parameters[0];
           if (StartUp.Parameters.Length> 1) txtCtsl.Value = StartUp.Parameters[1];
            else txtCtsl.Value = "1";

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
        }

        public bool isFirstLoad = true;
        #region Events Checked

        public bool validateInput()
        {
            // int.Parse throws on non-numeric text, and the exception reaches the catch in
            // ConfirmGridView_OnOk. For example, from 5 to 3 fails here and refocuses the from
            // box.
            if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
            {
                ExMessageBox.Show(15, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            // Accepts years from 1900 through 2078 inclusive.
            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(20, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return false;
            }

            return true;
        }

        public string getCondition()
        {
            string kq = " 1=1 ";
            return kq;
        }

        public string getFilter()
        {
            // A grid row whose column_id is ma_bp_ts is removed from the view before the search
            // SQL is generated, so it never reaches arrStrFilter. Its giatri1 value is kept in
            // StartUp.g_ma_bp instead.
            var view = GridSearch.GrdSearch.DataSource as DataView;
            var rowToDelete =
                view.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "ma_bp_ts");

            if (rowToDelete != null)
            {
                StartUp.g_ma_bp =rowToDelete["giatri1"].ToString();
                rowToDelete.Delete();
            }
            string kq = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                kq = kq + " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            StartUp.g_ma_tg_ts = txtma_tg_ts.Text.Trim();
            #region Search 3

            GridSearch._GenerateSQLString();


            // Only the first entry of arrStrFilter is appended, and only when it is non-empty.
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    kq = kq + " and " + GridSearch.arrStrFilter[0];

            #endregion
            return kq;
        }

        /// <summary>
        /// Every branch wraps the value in single quotes, but only strings have embedded quotes
        /// doubled. DateTime values become an eight-digit year-month-day string, and other types
        /// use their default string form.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            var result = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    result = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = string.Format("'{0}'", value);
                    break;
            }
            return result;
        }

        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                    if (validateInput())
                    {
                        StartUp.g_Nhom = txtNhom.Value.ToString().Trim();
                        StartUp.g_Chitietsl = txtCtsl.Value.ToString();
                        string strFilter = getFilter();
                        // Hide rather than Close keeps this form instance alive while the report
                        // runs. isFirstLoad is passed through unchanged.
                        Hide();
                        Report.Properties["M_NAM"] = txtNam.Value;
                        Report.Properties["M_KY1"] = txtTuKy.Value;
                        Report.Properties["M_KY2"] = txtDenKy.Value;
                        // bool.Parse needs cbMau_bc.Value to read "True" or "False" in any casing.
                        // Any other text throws, and the exception is logged.
                        StartUp.CallGridReport(
                            isFirstLoad,
                            int.Parse(txtNam.Text.Trim()),
                            int.Parse(txtTuKy.Text.Trim()),
                            int.Parse(txtDenKy.Text.Trim()),
                            strFilter,
                            bool.Parse(cbMau_bc.Value.ToString())
                            );
                    }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region KyBC

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTuKy.SelectAll();
        }

        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString()))
            {
                txtTuKy.Text = System.DateTime.Now.Month.ToString();
            }
            DateTime TuNgay;
            int tuKy, nam;
            // The label changes only when both the period and the year parse and the period is
            // from 1 to 12. Otherwise the previous label text stays.
            if (int.TryParse(txtTuKy.Text.Trim(), out tuKy) && int.TryParse(txtNam.Text.Trim(), out nam) && tuKy > 0 && tuKy < 13)
            {
                // The label shows the short date form of the start date that NgayTC returns for
                // this year and period.
                TuNgay = LorlaNor.NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()));
                lblTuKyDes.Text = string.Format("{0}", TuNgay.ToShortDateString());
            }
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }

        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim().ToString()))
            {
                txtDenKy.Text = System.DateTime.Now.Month.ToString();
            }

            DateTime DenNgay;
            int denKy, nam;
            // The end label follows the same rule as the start label, using EndOfPeriod for the to
            // period.
            if (int.TryParse(txtDenKy.Text.Trim(), out denKy) && int.TryParse(txtNam.Text.Trim(), out nam) && denKy > 0 && denKy < 13)
            {
                DenNgay = LorlaNor.NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()));
                lblDenKyDes.Text = string.Format("{0}", DenNgay.ToShortDateString());
            }

        }

        #endregion

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        private void txtma_tg_ts_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When no row is selected the name box is cleared. When the language flag is "V",
            // ten_tg_ts is shown; otherwise ten_tg_ts2 is shown.
            if (txtma_tg_ts.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    txtTen_tg_ts.Text = txtma_tg_ts.RowResult["ten_tg_ts"].ToString();
                else
                    txtTen_tg_ts.Text = txtma_tg_ts.RowResult["ten_tg_ts2"].ToString();
            }
            else txtTen_tg_ts.Text = "";
        }
    }
}
