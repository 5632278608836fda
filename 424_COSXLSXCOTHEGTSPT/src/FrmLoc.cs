/*
 * Filter dialog that collects a start period (txtNam/txtKy), an end period (txtNam2/txtKy2) and
 * product, production order, department, unit and view-mode filters before a report query runs. On
 * OK it validates the fields in a fixed order and stops at the first failure with a message and
 * refocus. Then it copies the values into StartUp's static fields and system variables, builds a
 * one-row "tbInfo" table describing the filter, and calls StartUp.QueryData. Focus handlers reset
 * bad period values and fill name labels from lookup rows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmErrorLib;
using SmReport;
using JalroTra;
using System.Data;
using Infragistics.Windows.Editors;
using BindingErrorTraceListener = DalnoLio.BindingErrorTraceListener;
namespace COSXLSX.COTHE_GTSP_T
{
    public partial class FrmLoc : FormFilter
    {
        #region Khai Bao
        /// <summary>
        /// Language option read from the system object each time the form loads.
        /// </summary>
        private string M_LAN;
        /// <summary>
        /// Public and not changed in this file; QueryData receives it, and when it is false the
        /// existing tbInfo table is removed before the new one is added.
        /// </summary>
        public bool isFirstLoad = true;
        #endregion

        #region Khoi Tao
        public FrmLoc()
        {
            try
            {
                BindingErrorTraceListener.SetTrace();

                InitializeComponent();
                GridSearch.tableList = "cosxlsx-cdspytcp";
                // Both years default to the current year; the months are left to the designer
                // values and the lost-focus handlers.
                txtNam.Value = DateTime.Now.Date.Year;
                txtNam2.Value = DateTime.Now.Date.Year;

                // Field selection in the search grid is enabled only when the command option
                // has_advfilter3 equals "1".
                GridSearch.IsEnableSelectField = StartUp.CommandInfo["has_advfilter3"].ToString() == "1" ? true : false;
            }

            catch (Exception er)
            {
                // A constructor failure is only shown to the user, so the form can still open
                // partly initialised.
                MessageBox.Show(er.Message);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();

            GridSearch.SysObj = StartupBase.SysObj;
            
            // Focus starts on the start-period month.
            txtKy.Focus();
        }
        #endregion

        #region Ham Su Kien

        #region Dialog
        /// <summary>
        /// Checks run top to bottom and only the first failing one reports. Years must lie in
        /// 1900–2078 inclusive and months in 1–12, and an invalid value is replaced with the
        /// current year or month.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNam.Text.Trim() == "0")
            {
                ExMessageBox.Show(1070, StartupBase.SysObj, "Chưa vào năm báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
            }
            else if (string.IsNullOrWhiteSpace(Convert.ToString(txtNam.Value)) || Convert.ToInt16(txtNam.Value) < 1900 || Convert.ToInt16(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(1075, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Text = DateTime.Now.Year.ToString();
                txtNam.Focus();
            }
            else if (Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12)
            {
                ExMessageBox.Show(1085, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Text = DateTime.Now.Month.ToString();
                txtKy.Focus();
            }
            else if (txtNam2.Text.Trim() == "0")
            {
                ExMessageBox.Show(1070, StartupBase.SysObj, "Chưa vào năm báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam2.Focus();
            }
            else if (Convert.ToInt16(txtNam2.Value) < 1900 || Convert.ToInt16(txtNam2.Value) > 2078)
            {
                ExMessageBox.Show(1075, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam2.Text = DateTime.Now.Year.ToString();
                txtNam2.Focus();
            }
            else if (Convert.ToInt16(txtKy2.Value) < 1 || Convert.ToInt16(txtKy2.Value) > 12)
            {
                ExMessageBox.Show(1085, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy2.Text = DateTime.Now.Month.ToString();
                txtKy2.Focus();
            }
            else
                try
                {
                    
                    // Each period becomes a single month count so ranges can cross years: 2023
                    // period 11 gives 2023*12+11 = 24287, and 2024 period 2 gives 24290, so that
                    // range passes because the start is not after the end. The casts expect Value
                    // to hold a boxed decimal.
                    int tu = (int)(decimal)txtNam.Value * 12 + (int)(decimal)txtKy.Value;
                    int den = (int)(decimal)txtNam2.Value * 12 + (int)(decimal)txtKy2.Value;
                    if (tu > den)
                    {
                        ExMessageBox.Show(1085, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtKy2.Focus();
                        return;
                    }

                    // Free input is turned off only when the second report-template combo holds
                    // "1".
                    bool freeInput = true;

                    if (cbMauBaoCao2.Value.ToString().Equals("1"))
                        freeInput = false;
                    // Hide keeps the window instance, so the dialog can be shown again for another
                    // run.
                    Hide();
                    StartUp.Year = txtNam.Value;
                    
                    StartUp.Month = txtKy.Value;
                    
                    StartUp.Year2 = txtNam2.Value;
                    
                    StartUp.Month2 = txtKy2.Value;
                    
                    // The months are also published as the system variables M_THANG1 and M_THANG2.
                    StartupBase.SysObj.SetSysvar("M_THANG1", StartUp.Month);
                    StartupBase.SysObj.SetSysvar("M_THANG2", StartUp.Month2);
                    StartUp.So_lsx = txtLenhSX.Text;
                    StartUp.Ma_sp = txtMaSP.Text;
                    StartUp.Ma_bpht = txtma_bpht.Text;
                    StartUp.Ma_dvcs = txtMa_dvcs.Text;
                    StartUp.Kieu_xem = txt_kieu_trinh_bay.Text;
                    // One-row table describing the chosen filter. The name and date columns are
                    // filled only when the matching lookup resolved a row; otherwise they stay
                    // DBNull.
                    DataTable dtInfo = new DataTable("tbInfo");
                    dtInfo.Columns.Add("year");
                    dtInfo.Columns.Add("month");
                    dtInfo.Columns.Add("ma_sp");
                    dtInfo.Columns.Add("ten_sp");
                    dtInfo.Columns.Add("ten_sp2");
                    dtInfo.Columns.Add("so_lsx");
                    // Typed as DateTime so the order date keeps its date type for the report.
                    dtInfo.Columns.Add("ngay_lkh", typeof(DateTime));
                    dtInfo.Columns.Add("ma_bpht");
                    dtInfo.Columns.Add("ten_bpht");
                    dtInfo.Columns.Add("ten_bpht2");

                    DataRow r1 = dtInfo.NewRow();

                    r1["year"] = StartUp.Year;
                    r1["month"] = StartUp.Month;
                    r1["ma_sp"] = StartUp.Ma_sp;

                    if (txtMaSP.RowResult != null)
                    {
                        r1["ten_sp"] = txtMaSP.RowResult["ten_vt"];
                        r1["ten_sp2"] = txtMaSP.RowResult["ten_vt2"];
                    }
                    r1["so_lsx"] = StartUp.So_lsx;
                    if (txtLenhSX.RowResult != null)
                    {
                        r1["ngay_lkh"] = txtLenhSX.RowResult["ngay_lkh"];
                    }
                    r1["ma_bpht"] = StartUp.Ma_bpht;
                    if (txtma_bpht.RowResult != null)
                    {
                        r1["ten_bpht"] = txtma_bpht.RowResult["ten_bpht"];
                        r1["ten_bpht2"] = txtma_bpht.RowResult["ten_bpht2"];
                    }
                    dtInfo.Rows.Add(r1);

                    // Tables.Add throws if a table with the same name is already present, so a
                    // previous tbInfo is removed on later runs.
                    if (!isFirstLoad)
                        StartUp.DataSource.Tables.Remove("tbInfo");
                    StartUp.DataSource.Tables.Add(dtInfo);
                    

                    // The report gets the raw start and end year and period values.
                    Report.Properties["M_NAM1"] = txtNam.Value;
                    Report.Properties["M_NAM2"] = txtNam2.Value;
                    Report.Properties["M_KY1"] = txtKy.Value;
                    Report.Properties["M_KY2"] = txtKy2.Value;
                    // Passes the first-load flag and the free-input choice to the query.
                    StartUp.QueryData(isFirstLoad, freeInput);
                }

                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
        }
        #endregion

        #region AutoCompleteTextBox
        /// <summary>
        /// Shared lost-focus handler for the lookup boxes. It switches on the control name and
        /// ignores any other name. Name labels take the Vietnamese-language column when M_LAN is
        /// "V" and the "2" column otherwise.
        /// </summary>
        private void AutoCompleteTexBox_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var tb = sender as AutoCompleteTextBox;
            switch (tb.Name)
            {
                case "txtMaSP":
                    if (tb.RowResult != null)
                    {
                        // The product's doi_tuong_gt value is copied when a row resolved and
                        // cleared when none did.
                        txt_doi_tuong_gt.Value = txtMaSP.RowResult["doi_tuong_gt"].ToString();
                        if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                            lblTenSP.Text = txtMaSP.RowResult["ten_vt"].ToString();
                        else
                            lblTenSP.Text = txtMaSP.RowResult["ten_vt2"].ToString();
                    }
                    else
                    {
                        lblTenSP.Text = "";
                        txt_doi_tuong_gt.Value = "";
                    }
                    break;
                case "txtLenhSX":
                    lblTenLenhSX.Text = "";
                    if (tb.RowResult != null)
                        lblTenLenhSX.Text = string.Format("{0:dd-MM-yyyy}", tb.RowResult["ngay_lkh"]);
                    break;
                case "txtma_bpht":
                    if (tb.RowResult != null)
                    {
                        if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                            lbTenBPHT.Text = txtma_bpht.RowResult["ten_bpht"].ToString();
                        else
                            lbTenBPHT.Text = txtma_bpht.RowResult["ten_bpht2"].ToString();
                    }
                    else
                    {
                        lbTenBPHT.Text = "";
                    }
                    break;
            }
        }
        #endregion

        #region NumberEditor

        /// <summary>
        /// Resets to the current month when the value is empty, zero or outside 1–12. The DBNull
        /// test comes first and short-circuits, so Convert never sees DBNull.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKy.Value == DBNull.Value || txtKy.Value.ToString() == "0" || Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12)
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same reset rule for the year, with the range 1900–2078.
            if (txtNam.Value == DBNull.Value || txtNam.Value.ToString() == "0" || Convert.ToInt32(txtNam.Value) < 1900 || Convert.ToInt32(txtNam.Value) > 2078)
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }
        }

        /// <summary>
        /// Selecting all on focus lets typing replace the whole value.
        /// </summary>
        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {

            txtKy.SelectAll();
        }
        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {

            txtNam.SelectAll();
        }


        /// <summary>
        /// An empty view mode falls back to "1".
        /// </summary>
        private void txt_kieu_trinh_bay_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txt_kieu_trinh_bay.Text.Trim()))
            {
                txt_kieu_trinh_bay.Text = "1";
            }
        }

        private void txt_kieu_trinh_bay_GotFocus(object sender, RoutedEventArgs e)
        {
            txt_kieu_trinh_bay.SelectAll();
        }
        #endregion

        /// <summary>
        /// The end-period fields have only select-all handlers here, so their ranges are enforced
        /// only when OK is pressed.
        /// </summary>
        private void txtKy2_GotFocus(object sender, RoutedEventArgs e)
        {

            txtKy2.SelectAll();
        }

        private void txtNam2_GotFocus(object sender, RoutedEventArgs e)
        {

            txtNam2.SelectAll();
        }
        #endregion
    }
}
