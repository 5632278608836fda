/*
 * Filter dialog for a period report: pressing OK validates year, period and unit, stores the
 * trimmed filter values in StartUp's static fields and asks StartUp to build the grid report.
 * Lookup fields fill their name labels when they lose focus, choosing the primary or alternate
 * name column by the M_LAN option. The product's doi_tuong_gt value drives ValidDoi_tuong_gt,
 * which locks or unlocks the lot and department fields and refreshes their labels by calling their
 * focus handlers directly.
 */
using System;

namespace COLSXBCPBNVL2
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        /// <summary>
        /// Passed to StartUp.CallGridReport on each OK; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;
        public static String vattu = "";
        /// <summary>
        /// Start and end of the selected period; DateChanged fills both from NgayTC, while
        /// validateInput overwrites the start with the first day of the calendar month.
        /// </summary>
        DateTime _ngay_ct1, _ngay_ct2;
        public static String flag = "1";
        public FrmLoc()
        {
            InitializeComponent();
            // Field selection in the search grid is enabled only when the command's has_advfilter3
            // option is the string "1".
            GridSearch.IsEnableSelectField = StartUp.commandInfo["has_advfilter3"].ToString() == "1" ? true : false;
        }
        private void frmLoc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The search grid shares the application-wide remoting object and uses this form's
            // table key; the year defaults to the current one.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "COLSXBCPBNVL2";
            this.txtYear.Value = DateTime.Today.Year;
            txtYear.Focus();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing a numbered message and
        /// focusing the failing control: year not zero, period not zero, a real calendar month,
        /// then the unit code.
        /// </summary>
        public bool validateInput()
        {
            int ky = (int)this.txtPeriod.nValue;
            int nam = (int)this.txtYear.nValue;
            if (nam == 0)
            {
                JalroTra.ExMessageBox.Show(40, JalroTra.StartupBase.SysObj, "Năm từ 1900 đến 2079!");
                this.txtYear.Focus();
                return false;
            }
            if (ky == 0)
            {
                JalroTra.ExMessageBox.Show(1540, JalroTra.StartupBase.SysObj, "Kỳ từ 1 đến 12!");
                this.txtPeriod.Focus();
                return false;
            }
            // Building the first day of month ky rejects periods outside 1 to 12; for example ky
            // 13 or a negative value throws and reports an invalid period.
            try
            {
                this._ngay_ct1 = new DateTime(nam, ky, 1);
            }
            catch (Exception)
            {
                JalroTra.ExMessageBox.Show(1545, JalroTra.StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!");
                this.txtPeriod.Focus();
                return false;
            }
            // A false CheckLostFocus from the unit control stops validation with the missing-unit
            // message.
            if (!this.txtMDVCS.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(44, JalroTra.StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!");
                this.txtMDVCS.IsFocus = true;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Both builders return the always-true clause " 1=1 ", so no extra condition is added.
        /// </summary>
        public String getCondition()
        {
            string condition = " 1=1 ";
            return condition;
        }

        public String getFilter()
        {
            string filter = " 1=1 ";
            return filter;
        }

        /// <summary>
        /// Any exception, including bool.Parse failing when cbMau_bc's value is not "True" or
        /// "False", is logged instead of leaving the click handler.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    String filter = this.getFilter();
                    // The dialog is hidden, not closed, before the report is built.
                    this.Hide();
                    // Trimmed values are kept in StartUp's static fields as well as passed
                    // directly, so code reading those fields sees the last accepted filter.
                    StartUp.g_ma_dvcs = txtMDVCS.Text.Trim();
                    StartUp.g_ma_ytcp = txtMa_ytcp.Text.Trim();
                    StartUp.g_ma_bpht = txtMa_bpht.Text.Trim();
                    StartUp.g_so_lsx = txtSo_lsx.Text.Trim();
                    StartUp.g_ma_vt = txtma_vt.Text.Trim();
                    StartUp.g_ma_sp = txtMa_sp.Text.Trim();
                    StartUp.g_nam = (int)txtYear.nValue;
                    StartUp.g_thang = (int)txtPeriod.nValue;
                    SmReport.Report.Properties["M_NAM"] = txtYear.Value;
                    SmReport.Report.Properties["M_KY"] = txtPeriod.Value;
                    StartUp.CallGridReport(isFirstLoad,StartUp.g_ma_dvcs ,StartUp.g_ma_ytcp,StartUp.g_ma_bpht,StartUp.g_so_lsx,StartUp.g_ma_vt,StartUp.g_ma_sp,StartUp.g_nam ,StartUp.g_thang,bool.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        private void txt_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            DateChanged();
        }

        /// <summary>
        /// Recomputes the period range label; a period outside 1 to 12, a year before 1900 or an
        /// exception from NgayTC leaves the label unchanged.
        /// </summary>
        void DateChanged()
        {
            System.Data.DataTable dt = this.DataContext as System.Data.DataTable;
            int ky = (int)this.txtPeriod.nValue;
            int nam = (int)this.txtYear.nValue;

            if (ky <= 0 || ky > 12 || nam < 1900) return;
            try
            {
                this._ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nam, ky);
                this._ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nam, ky);
            }
            catch (Exception)
            {
                return;
            }
            // Only the first ten characters of each culture-formatted value are shown, which for a
            // dd/MM/yyyy culture is the date without its time part.
            this.lblNgay_ct1.Text = this._ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10) + " -> " + this._ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);

        }

        private void txtGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        /// <summary>
        /// Shows ten_ytcp when M_LAN is "V" and ten_ytcp2 otherwise; no lookup result clears the
        /// label.
        /// </summary>
        private void txtMa_ytcp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_ytcp.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    this.lblTen_ytcp.Text = this.txtMa_ytcp.RowResult["ten_ytcp"].ToString();
                else
                    this.lblTen_ytcp.Text = this.txtMa_ytcp.RowResult["ten_ytcp2"].ToString();
            }
            else
            {
                this.lblTen_ytcp.Text = "";
            }
        }

        private void txtSo_lsx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The label shows the lot's ngay_lkh as dd-MM-yyyy only when text was entered and a
            // lookup row exists; a null date, empty text or no row blanks it.
            if (!String.IsNullOrEmpty(this.txtSo_lsx.Text.Trim()) && this.txtSo_lsx.RowResult != null)
            {
                if (this.txtSo_lsx.RowResult["ngay_lkh"] == DBNull.Value)
                    this.lblTen_lsx.Text = "";
                else
                    this.lblTen_lsx.Text = ((DateTime)this.txtSo_lsx.RowResult["ngay_lkh"]).Date.ToString("dd-MM-yyyy");
            }
            else
                this.lblTen_lsx.Text = "";
            return;
        }
        private void txtMa_bpht_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // SearchInit runs before RowResult is read; ValidDoi_tuong_gt also calls this handler
            // with null arguments to refresh the label after clearing the field.
            this.txtMa_bpht.SearchInit();
            this.lblten_bpht.Text = this.txtMa_bpht.RowResult == null ? "" :
                JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? this.txtMa_bpht.RowResult["ten_bpht"].ToString() : this.txtMa_bpht.RowResult["ten_bpht2"].ToString();
            return;
        }
        private void txtvt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Same lookup and language choice as the department handler, for the material code.
            this.txtma_vt.SearchInit();
            this.lblten_vt.Text = this.txtma_vt.RowResult == null ? "" :
                JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? this.txtma_vt.RowResult["ten_vt"].ToString() : this.txtma_vt.RowResult["ten_vt2"].ToString();
            return;
        }

        /// <summary>
        /// Copies the product's name and doi_tuong_gt into the form, then applies that value's
        /// field rules; focus moves to an unlocked field only when called from a real focus event,
        /// since a null event argument passes false.
        /// </summary>
        private void txtMa_sp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_sp != null)
            {
                if (this.txtMa_sp.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                        this.lblTenSp.Text = this.txtMa_sp.RowResult["ten_vt"].ToString();
                    else
                        this.lblTenSp.Text = this.txtMa_sp.RowResult["ten_vt2"].ToString();

                    this.txtDoi_tuong_gt.Text = this.txtMa_sp.RowResult["doi_tuong_gt"].ToString();
                    ValidDoi_tuong_gt(e == null ? false : true);
                }
            }
            else
            {
                this.lblTenSp.Text = "";
                this.txtDoi_tuong_gt.Text = "";
            }
        }


        private void txtDoi_tuong_gt_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }
        /// <summary>
        /// Maps doi_tuong_gt to the editable filters: 1 locks and clears both lot and department, 2
        /// locks department and opens lot, 3 locks lot and opens department, 4 opens both; any
        /// other value leaves them as they are.
        /// </summary>
        private void ValidDoi_tuong_gt(Boolean focus)
        {
            switch (txtDoi_tuong_gt.Text)
            {
                case "1":
                    txtSo_lsx.Text = "";
                    txtSo_lsx.IsReadOnly = true;
                    txtSo_lsx.IsTabStop = false;

                    txtMa_bpht.Text = "";
                    txtMa_bpht.IsReadOnly = true;
                    txtMa_bpht.IsTabStop = false;

                    // Each cleared field is re-initialised and its label handler run so the shown
                    // name matches the now empty code.
                    txtMa_bpht.SearchInit();
                    txtMa_bpht_PreviewLostFocus(txtMa_bpht, null);

                    txtSo_lsx.SearchInit();
                    txtSo_lsx_PreviewLostFocus(txtSo_lsx, null);
                    break;
                case "2":
                    txtMa_bpht.Text = "";
                    txtMa_bpht.IsReadOnly = true;
                    txtMa_bpht.IsTabStop = false;

                    txtSo_lsx.IsReadOnly = false;
                    txtSo_lsx.IsTabStop = true;
                    if (focus)
                        txtSo_lsx.IsFocus = true;

                    txtMa_bpht.SearchInit();
                    txtMa_bpht_PreviewLostFocus(txtMa_bpht, null);
                    break;
                case "3":
                    txtSo_lsx.Text = "";
                    txtSo_lsx.IsReadOnly = true;
                    txtSo_lsx.IsTabStop = false;

                    txtMa_bpht.IsReadOnly = false;
                    txtMa_bpht.IsTabStop = true;
                    if (focus)
                        txtMa_bpht.IsFocus = true;

                    txtSo_lsx.SearchInit();
                    txtSo_lsx_PreviewLostFocus(txtSo_lsx, null);
                    break;
                case "4":
                    txtMa_bpht.IsReadOnly = false;
                    txtMa_bpht.IsTabStop = true;
                    txtSo_lsx.IsReadOnly = false;
                    txtSo_lsx.IsTabStop = true;
                    // When both fields are opened, focus goes to the lot field.
                    if (focus)
                        txtSo_lsx.IsFocus = true;
                    break;
            }
        }
    }
}
