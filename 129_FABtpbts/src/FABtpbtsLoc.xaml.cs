/*
 * A filter dialog that collects a depreciation period, a year and a unit code into the single row
 * of the DataTable bound as DataContext. On load it sets up the unit lookup, limits the
 * description length to the dien_giai column of ct00 and fills in a default description. When the
 * period box loses focus, the period's start and end dates are written into the row. OK runs the
 * checks in order and stops at the first failure, which shows a message and moves focus to the
 * field at fault. Only when every check passes is ma_dvcs copied into the row and DialogResult set
 * to true.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LordeVik;
using LorlaNor;
using System.Diagnostics;
using SmReport;

namespace FABtpbts
{
    public partial class FABtpbtsLoc : FormFilter
    {
        /// <summary>
        /// The start and end dates of the chosen period, set only when OK passes the period check.
        /// </summary>
        DateTime _ngay_ct1, _ngay_ct2;

        public FABtpbtsLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable dt = DataContext as DataTable;
            Debug.WriteLine(txtDien_giai.Text.Length, "MaxLength");
            // kiểm tra dữ liệu nhập
            int ky = (int)dt.Rows[0]["ky"];
            int nam = (int)dt.Rows[0]["nam"];
            // If TryParse fails it sets the out value to 0, so text that is not a number ends up
            // as 0 and the ky == 0 check below rejects it.
            int.TryParse(txtKy.nValue.ToString(), out ky);
            int.TryParse(txtYear.nValue.ToString(), out nam);
            if (ky == 0)
            {
                ExMessageBox.Show(340, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Focus();
                return;
            }
            // Checks the control value itself, not the parsed nam, against the range 1900 to 2079.
            if (txtYear.nValue < 1900 || txtYear.nValue > 2079)
            {
                ExMessageBox.Show(345, StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            // The year may not be earlier than the year of the opening date M_ngay_ct0.
            if (nam == 0 || nam < NgayTC.GetYearOfDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(350, StartupBase.SysObj, string.Format("Năm phải lớn hơn năm hoặc bằng năm của kỳ mở sổ!"), "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            // StartOfPeriod and EndOfPeriod can throw for a period they cannot map, for example a
            // period above 12. That case is reported as an invalid period, not as an error.
            try
            {
                _ngay_ct1 = NgayTC.StartOfPeriod(nam, ky);
                _ngay_ct2 = NgayTC.EndOfPeriod(nam, ky);
            }
            catch (Exception )
            {
                ExMessageBox.Show(355, StartupBase.SysObj, "Kỳ khấu hao không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Focus();
                return;
            }
            // The period's start date may not come before the start date taken from M_ngay_ct0.
            if (_ngay_ct1 < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(360, StartupBase.SysObj, string.Format("Kỳ phải lớn hơn hoặc bằng kỳ [{0}] năm [{1}]!", NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0), NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)), "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            if (string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                ExMessageBox.Show(361, StartupBase.SysObj, string.Format("Mã ĐVCS không được trống!"), "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_dvcs.IsFocus = true;
                return;
            }
            dt.Rows[0]["ma_dvcs"] = txtMa_dvcs.Text;

            DialogResult = true;
        }

        private void FrmFABtpbtsLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.SearchInit();

            // The unit name label stays empty until the lookup has a row, and it uses ten_dvcs or
            // ten_dvcs2 depending on M_LAN.
            lblTenDVCS.Text = txtMa_dvcs.RowResult == null ? ""
                : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_dvcs.RowResult["ten_dvcs"].ToString()
                : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            // Sets the description's length limit from the ct00 field list, so the text fits the
            // dien_giai column.
            txtDien_giai.MaxLength = LordeVik.ListFunc.GetLengthColumn(ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "ct00"), "dien_giai");
            txtDien_giai.Text = string.Format(StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? "Bút toán PB KH TSCĐ của kỳ {0}"
                : "depreciation entries allocation FA of public {0}", txtKy.Text);
            txtYear.Focus();
            txtMa_bpht_yn.Text = "1";
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();

        }

        /// <summary>
        /// Reads ky and nam from the bound row instead of the controls, so both must already be
        /// stored there as int.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            DataTable dt = DataContext as DataTable;
            int nam = (int)dt.Rows[0]["nam"];
            int ky = (int)dt.Rows[0]["ky"];
            // A zero year or period clears the date boxes and leaves the row's date values
            // unchanged.
            if (nam == 0 || ky == 0)
            {
                txtNgay_ct1.Text = "";
                txtNgay_ct2.Text = "";
                return;
            }
            try
            {
                dt.Rows[0]["ngay_ct1"] = NgayTC.StartOfPeriod(nam, ky);
                dt.Rows[0]["ngay_ct2"] = NgayTC.EndOfPeriod(nam, ky);
            }
            catch (Exception)
            {
                // An out-of-range period leaves the date boxes empty; the OK check reports it.
                txtNgay_ct1.Text = "";
                txtNgay_ct2.Text = "";
                return;
            }
            // The description is rewritten only while it still starts with the default prefix.
            // With ky 3 it becomes the prefix followed by 3, and text the user has typed is kept.
            if (txtDien_giai.Text.StartsWith(StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? "Bút toán PB KH TSCĐ của kỳ " : "depreciation entries allocation FA of public "))
                txtDien_giai.Text = string.Format(StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? "Bút toán PB KH TSCĐ của kỳ {0}" : "depreciation entries allocation FA of public {0}", ky);
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses the same label rule as on load, so the unit name follows the code the user
            // picks.
            lblTenDVCS.Text = txtMa_dvcs.RowResult == null ? ""
                : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_dvcs.RowResult["ten_dvcs"].ToString()
                : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
        }
    }
}
