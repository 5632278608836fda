/*
 * Filter dialog that collects a year, a period and several codes, checks them, and passes them to
 * StartUp. On OK it hides itself and copies the entries into StartUp's static fields and the
 * M_THANG2 system variable. It then builds a one-row tbInfo table of the chosen codes and their
 * looked-up names in StartUp.DataSource, sets report properties and calls StartUp.QueryData. The
 * public isFirstLoad flag, which this class never changes, decides whether an earlier tbInfo is
 * removed first and is also passed to QueryData. Focus handlers reset bad year or period entries
 * and fill name labels from lookup rows.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using Infragistics.Windows.Editors;
using System.Windows.Markup;
using LorlaNor;
using SmErrorLib;
using SmReport;

namespace COSXLSX.COTHE_GTSP_NK
{
    public partial class FrmLoc : FormFilter
    {
        string M_LAN;
        /// <summary>
        /// While true, OK adds tbInfo without removing an earlier one, and QueryData receives true
        /// as its first argument.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();
                InitializeComponent();

                this.GridSearch.tableList = "cosxlsx-cdspytcp";
                this.txtNam.Value = DateTime.Now.Date.Year;

                // Field selection in the search grid is enabled only when the command setting
                // has_advfilter3 is "1".
                this.GridSearch.IsEnableSelectField = StartUp.CommandInfo["has_advfilter3"].ToString() == "1";
            }
            catch (Exception Exc)
            {
                // Setup errors are shown in a message box and not rethrown, so the constructor
                // still completes.
                System.Windows.MessageBox.Show(Exc.Message);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.M_LAN = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString();
      
            // Gives the search grid the shared system object that App startup connected.
            this.GridSearch.SysObj = StartupBase.SysObj;
            this.txtNam.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Checks run in order: year not entered, year range, period range; the first failure
            // shows a message, returns focus to the field and stops before anything is stored.
            if (this.txtNam.Text.Trim() == "0")
            {
                ExMessageBox.Show(1070, StartupBase.SysObj, "Chưa vào năm báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNam.Focus();
                return;
            }
            // Accepted years are 1900 to 2078 inclusive; a rejected year is replaced with the
            // current year.
            if (Convert.ToInt16(this.txtNam.Value) < 1900 || Convert.ToInt16(this.txtNam.Value) > 2078)
            {
                ExMessageBox.Show(1075, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNam.Text = DateTime.Now.Year.ToString();
                this.txtNam.Focus();
                return;
            }
            // The period must be 1 to 12; a rejected one is reset to the current month.
            if (Convert.ToInt16(this.txtKy.Value) < 1 || Convert.ToInt16(this.txtKy.Value) > 12)
            {
                ExMessageBox.Show(1085, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtKy.Text = DateTime.Now.Month.ToString();
                this.txtKy.Focus();
                return;
            }

            try
            {
                bool ck = true;
                // ck is false only when the second template box holds "1", and goes to QueryData
                // as its second argument.
                if (this.cbMauBaoCao2.Value.ToString().Equals("1"))
                    ck = false;
                this.Hide();
                // Static fields on StartUp keep these values after this call returns.
                StartUp.Year = this.txtNam.Value;

                StartUp.Month = this.txtKy.Value;
                StartupBase.SysObj.SetSysvar("M_THANG2", StartUp.Month);

                StartUp.So_lsx = this.txtLenhSX.Text;
                StartUp.Ma_sp = this.txtMaSP.Text;
                StartUp.Ma_bpht = this.txtma_bpht.Text;
                StartUp.Doi_tuong_gt = this.txt_doi_tuong_gt.Text;
                StartUp.Ma_dvcs = this.txtMa_dvcs.Text;
                StartUp.Kieu_xem = this.txt_kieu_trinh_bay.Text;

                // Dùng để truyền thêm tham số
                {
                    // tbInfo holds one row of header values; name columns stay DBNull when the
                    // matching lookup box has no RowResult.
                    DataTable dtb = new DataTable("tbInfo");
                    dtb.Columns.Add("year");
                    dtb.Columns.Add("month");
                    dtb.Columns.Add("ma_sp");
                    dtb.Columns.Add("ten_sp");
                    dtb.Columns.Add("ten_sp2");

                    dtb.Columns.Add("so_lsx");
                    // Only ngay_lkh gets a DateTime type; the other columns use the default string
                    // type.
                    dtb.Columns.Add("ngay_lkh", typeof(DateTime));

                    dtb.Columns.Add("ma_bpht");
                    dtb.Columns.Add("ten_bpht");
                    dtb.Columns.Add("ten_bpht2");

                    DataRow row = dtb.NewRow();

                    row["year"] = StartUp.Year;
                    row["month"] = StartUp.Month;
                    row["ma_sp"] = StartUp.Ma_sp;
                    if(this.txtMaSP.RowResult != null)
                    {
                        row["ten_sp"] = this.txtMaSP.RowResult["ten_vt"];
                        row["ten_sp2"] = this.txtMaSP.RowResult["ten_vt2"];
                    }
                    row["so_lsx"] = StartUp.So_lsx;
                    if (this.txtLenhSX.RowResult != null)
                    {
                        row["ngay_lkh"] = this.txtLenhSX.RowResult["ngay_lkh"];
                    }
                    row["ma_bpht"] = StartUp.Ma_bpht;
                    if (this.txtma_bpht.RowResult != null)
                    {
                        row["ten_bpht"] = this.txtma_bpht.RowResult["ten_bpht"];
                        row["ten_bpht2"] = this.txtma_bpht.RowResult["ten_bpht2"];
                    }


                    dtb.Rows.Add(row);

                    // A DataSet rejects a second table with the same name, so on later runs the
                    // previous tbInfo has to be removed before the new one is added.
                    if (!isFirstLoad)
                        StartUp.DataSource.Tables.Remove("tbInfo");

                    StartUp.DataSource.Tables.Add(dtb);

                    Report.Properties["M_NAM"] = this.txtNam.Value;
                    Report.Properties["M_KY"] = this.txtKy.Value;
                }

                StartUp.QueryData(isFirstLoad, ck);

            }
            catch (Exception Exc)
            {
                // A failure in any step after Hide is passed to ErrorLog.CatchMessage, and the
                // form stays hidden.
                ErrorLog.CatchMessage(Exc);
            }
        }

        private void AutoCompleteTexBox_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // One handler serves three lookup boxes, told apart by control name.
            AutoCompleteTextBox code = sender as AutoCompleteTextBox;

            switch (code.Name)
            {
                case "txtMaSP":
                    if (txtMaSP.RowResult != null)
                    {
                        // A chosen product also fills its doi_tuong_gt code; with no product row
                        // that box is cleared.
                        this.txt_doi_tuong_gt.Value = txtMaSP.RowResult["doi_tuong_gt"].ToString();

                        // Language "V", after trimming and in any case, shows ten_vt; any other
                        // setting shows ten_vt2. The department label below follows the same rule.
                        if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                            lblTenSP.Text = txtMaSP.RowResult["ten_vt"].ToString();
                        else lblTenSP.Text = txtMaSP.RowResult["ten_vt2"].ToString();
                    }
                    else this.txt_doi_tuong_gt.Value = "";
                    break;

                case "txtLenhSX":
                    // The label is cleared first, so it stays empty when no order row is selected;
                    // otherwise it shows the order date in dd-MM-yyyy form.
                    lblTenLenhSX.Text = "";
                    if (txtLenhSX.RowResult != null)
                        lblTenLenhSX.Text = string.Format("{0:dd-MM-yyyy}",txtLenhSX.RowResult["ngay_lkh"]);
                    break;

                case "txtma_bpht":
                    if (txtma_bpht.RowResult != null)
                    {
                        if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                            lbTenBPHT.Text = txtma_bpht.RowResult["ten_bpht"].ToString();
                        else lbTenBPHT.Text = txtma_bpht.RowResult["ten_bpht2"].ToString();
                    }
                    else lbTenBPHT.Text = "";
                    break;

            }
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // A DBNull, zero or out-of-range period becomes the current month; DBNull is tested
            // first, so Convert never receives it.
            if (this.txtKy.Value == DBNull.Value || this.txtKy.Value.ToString() == "0" || Convert.ToInt16(this.txtKy.Value) < 1 || Convert.ToInt16(this.txtKy.Value) > 12)
            {
                this.txtKy.Text = DateTime.Now.Month.ToString();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // The same rule applies to the year, using the 1900 to 2078 range of the OK check.
            if (this.txtNam.Value == DBNull.Value || this.txtNam.Value.ToString() == "0" || Convert.ToInt32(this.txtNam.Value) < 1900 || Convert.ToInt32(this.txtNam.Value) > 2078)
            {
                this.txtNam.Text = DateTime.Now.Year.ToString();
            }
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects all text
            this.txtKy.SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects all text
            this.txtNam.SelectAll();
        }

        private void txt_kieu_trinh_bay_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank display type falls back to "1".
            if (string.IsNullOrEmpty(this.txt_kieu_trinh_bay.Text.Trim()))
            {
                this.txt_kieu_trinh_bay.Text = "1";
            }
        }

        private void txt_kieu_trinh_bay_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects all text
            this.txt_kieu_trinh_bay.SelectAll();
        }
    }
}
