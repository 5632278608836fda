/*
 * Filter dialog that collects year, period, workshop code, product code, view kind and report
 * template, and checks them. On OK it stores them in StartUp's static fields, builds the one-row
 * tbInfo table and calls StartUp.QueryData to run the report. Lost-focus handlers reset a bad year
 * or period to today's year or month. The lookup boxes fill their name labels from the chosen row,
 * in the language given by M_LAN.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Markup;
using Infragistics.Windows.Editors;
using LorlaNor;
using JalroTra;
using SmReport;
using SmErrorLib;
using System.Windows.Input;

namespace COSXLT.COTHE_GTSP3
{
    public partial class FrmLoc : FormFilter
    {
        #region Method
        public FrmLoc()
        {
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();
                InitializeComponent();
               
                // These are only starting values; Form_Loaded then replaces the period with the
                // saved M_THANG2 value.
                txtKy.Value = DateTime.Now.Date.Month;
                txtNam.Value = DateTime.Now.Date.Year;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region Event
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.IsEnableSelectField = false;
            GridSearch.tableList = "COTHE_GTSP";
			txtNam.Focus();
            // M_THANG2 is written by the OK handler, so the dialog reopens on the last period
            // used; an empty value falls back to the current month.
            txtKy.Text = StartupBase.SysObj.GetSysVar("M_THANG2").ToString();
            if (string.IsNullOrEmpty(txtKy.Text))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A year of "0" gets its own message before the range check below.
            if (txtNam.Text.Trim() == "0")
            {
                ExMessageBox.Show(1070, StartupBase.SysObj, "Chưa vào năm báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return;
            }
            // The year must lie in 1900..2078; otherwise it is reset to the current year and the
            // dialog stays open for correction.
            if (string.IsNullOrWhiteSpace(Convert.ToString(txtNam.Value)) || Convert.ToInt16(txtNam.Value) < 1900 || (Convert.ToInt16(txtNam.Value) > 2078))
            {
                ExMessageBox.Show(1075, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Text = DateTime.Now.Year.ToString();
                txtNam.Focus();
                return;
            }
            // The period must be 1..12; otherwise it is reset to the current month.
            if (Convert.ToInt16(txtKy.Value) < 1 || (Convert.ToInt16(txtKy.Value) > 12))
            {
                ExMessageBox.Show(1085, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Text = DateTime.Now.Month.ToString();
                txtKy.Focus();
                return;
            } 
            try
            {
                bool KindReport = true;
                // Template value "1" sets KindReport to false, which StartUp maps to style 2 with
                // 13 sum columns; any other value keeps style 1 with 7.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                {
                    KindReport = false;
                }
                // The form is hidden, not closed, because StartUp.CallGridVouchers closes it only
                // after the browse grid is dismissed, which ends the ShowDialog in StartUp.Run.
                Hide();
                StartUp.Year = txtNam.Value;
                StartUp.Month = txtKy.Value;
                // Saved so that Form_Loaded restores this period next time.
                StartupBase.SysObj.SetSysvar("M_THANG2", StartUp.Month);
                StartUp.Ma_px = txtMaPX.Text;
                StartUp.Ma_sp = txtMaSP.Text;
                StartUp.Kieu_xem = txtKieu_xem.Text.Trim();
                // Thêm các thông tin cần xuất báo cáo vào bảng tbInfo
                DataTable DtInfo = new DataTable("tbInfo");
                // tbInfo holds the header values for the report; the name columns stay empty, and
                // sl_nk starts at 0 until CallGridVouchers fills it from the second result set.
                DtInfo.Columns.Add("year");
                DtInfo.Columns.Add("month");
                DtInfo.Columns.Add("ma_px");
                DtInfo.Columns.Add("ten_px");
                DtInfo.Columns.Add("ten_px2");
                DtInfo.Columns.Add("ma_sp");
                DtInfo.Columns.Add("ten_sp");
                DtInfo.Columns.Add("ten_sp2");
                DtInfo.Columns.Add("sl_nk", typeof(decimal));
                DtInfo.Rows.Add(StartUp.Year, StartUp.Month, StartUp.Ma_px, "", "", StartUp.Ma_sp, "", "", 0);

                //Add các thông tin vào DataSource
                StartUp.DataSource.Tables.Add(DtInfo);
                // tbInfo has to be in DataSource before this call, because CallGridVouchers writes
                // sl_nk into DataSource.Tables["tbInfo"].
                StartUp.QueryData(true, KindReport);
            }
            catch (Exception ex)
            {
                // Any failure while storing the values or querying is logged through ErrorLog.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void AutoCompleteTexBox_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox txtMaChuan = sender as AutoCompleteTextBox;
            // With no text or no selected row the label keeps its previous text.
            if (string.IsNullOrEmpty(txtMaChuan.Text) || txtMaChuan.RowResult == null)
            {
                return;
            }
            switch (txtMaChuan.Name)
            {
                case "txtMaPX":
                    // Language "V" shows the ten_px column and any other language ten_px2; the
                    // product branch uses ten_vt and ten_vt2 in the same way.
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        lblTenPX.Text = txtMaPX.RowResult["ten_px"].ToString();
                    else
                        lblTenPX.Text = txtMaPX.RowResult["ten_px2"].ToString();
                    break;
                case "txtMaSP":
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        lblTenSP.Text = txtMaSP.RowResult["ten_vt"].ToString();
                    else
                        lblTenSP.Text = txtMaSP.RowResult["ten_vt2"].ToString();
                    break;
               

            }
        }

        #endregion

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // The DBNull and "0" tests come first so that Convert is not called on an empty value;
            // anything outside 1..12 becomes the current month.
            if (txtKy.Value == System.DBNull.Value || (txtKy.Value).ToString() == "0" || Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12)
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // This uses the same 1900..2078 range as the OK handler, so a value fixed here passes
            // that check.
            if (txtNam.Value == System.DBNull.Value || txtNam.Value.ToString() == "0" || Convert.ToInt32(txtNam.Value) < 1900 || Convert.ToInt32(txtNam.Value) > 2078)
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }

        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text lets typing replace the value at once.
            txtKy.SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtKieu_xem_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty view kind becomes "1", the value that is sent to the stored procedure as
            // @Kieu_xem.
            if (string.IsNullOrEmpty(txtKieu_xem.Text))
            {
                txtKieu_xem.Value = "1";
            }
        }
    }
}
