/*
 * A WPF filter dialog collects a year, a period, a unit code and cost-element, department,
 * production-order and material codes, checks them, and hands them to StartUp.CallGridReport. The
 * lookup boxes' lost-focus handlers read the matched row and show its name in a label, using the
 * Vietnamese column when M_LAN is "V" and the second-language column otherwise. DateChanged fills
 * a label with the period's date range. On OK the form hides, copies the trimmed inputs into
 * StartUp's static fields, sets the M_NAM and M_KY report properties, and then runs the report.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;
using SmReport;
using Infragistics.Windows.Editors;
using LorlaNor;

namespace COLSXBCPBNVL
{
	/// <summary>
	/// Interaction logic for FrmLoc.xaml
	/// </summary>
	public partial class FrmLoc :FormFilter
	{
		private DateTime _ngay_ct1, _ngay_ct2;
		/// <summary>
		/// Passed to CallGridReport and read in the OK handler's error path to decide whether the
		/// form closes.
		/// </summary>
		public bool  isFirstLoad = true;
		public static string vattu = "";
		public static string flag = "1";
        public FrmLoc()
        {
            this.InitializeComponent();
            // Field selection in the advanced filter grid is on only when the command setting
            // has_advfilter3 is "1".
            this.GridSearch.IsEnableSelectField = StartUp.commandInfo["has_advfilter3"].ToString() == "1";

        }
        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            this.GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            this.GridSearch.tableList = "COLSXBCPBNVL";
            this.txtYear.Value = DateTime.Today.Year;
            this.txtYear.Focus();
        }

        public bool validateInput()
        {
            int PERIOD = (int)txtPeriod.nValue;
            int YEAR = (int)txtYear.nValue;

            // Only zero is rejected here, so any other year goes on to the DateTime constructor
            // below.
            if (YEAR == 0)
            {
                ExMessageBox.Show(40, StartupBase.SysObj, "Năm từ 1900 đến 2079!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtYear.Focus();
                return false;
            }
            if (PERIOD == 0)
            {
                ExMessageBox.Show(1540, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtPeriod.Focus();
                return false;
            }

            try
            {
                // Building the first day of the period doubles as a range check. For example, new
                // DateTime(2024, 13, 1) throws, and the catch reports an invalid period. A year
                // outside 1 to 9999 also throws and is reported the same way.
                _ngay_ct1 = new DateTime(YEAR, PERIOD, 1);

            }
            catch (Exception )
            {
                ExMessageBox.Show(1545, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtPeriod.Focus();
                return false;
            } 
            // The unit code must pass the control's own lost-focus check before the report can
            // run.
            if (!txtMDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(63, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMDVCS.Focus();
                return false;
            }
            return true ;

        }
        /// <summary>
        /// Returns the constant condition " 1=1 ", which matches every row.
        /// </summary>
        public string getCondition()
        {
            string p = " 1=1 ";
            return p;
        }
        public string getFilter()
        {
            string p = " 1=1 ";

            return p;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!validateInput()) return;
                string pONTRA =  getFilter();
                // The form is hidden before the report runs, so IsVisible is false when the catch
                // block checks it.
                this.Hide();
                StartUp.g_ma_dvcs = txtMDVCS.Text.Trim(); 
                StartUp.g_ma_ytcp = txtMa_ytcp.Text.Trim(); 
                StartUp.g_ma_bpht = txtma_bpht.Text.Trim(); 
                StartUp.g_so_lsx = txtSo_lsx.Text.Trim(); 
                StartUp.g_ma_vt = txtma_vt.Text.Trim();
                 StartUp.g_nam = (int)txtYear.nValue; 
                StartUp.g_thang = (int)txtPeriod.nValue;

                Report.Properties["M_NAM"] = txtYear.Value;
                Report.Properties["M_KY"] = txtPeriod.Value;

                // cbMau_bc.Value must render as "True" or "False". Any other text makes
                // Boolean.Parse throw, and the catch below handles it.
                StartUp.CallGridReport(isFirstLoad, StartUp.g_ma_dvcs, StartUp.g_ma_ytcp, StartUp.g_ma_bpht, StartUp.g_so_lsx, StartUp.g_ma_vt, StartUp.g_nam, StartUp.g_thang, Boolean.Parse(cbMau_bc.Value.ToString()));
            }
            catch (Exception loi)
            {
                ErrorLog.CatchMessage(loi);   
                // The form closes only when the first run fails while it is hidden. On later runs
                // it stays open.
                if (isFirstLoad && !IsVisible) Close();
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        private void DateChanged()
        {
            DataTable dtSource = DataContext as DataTable;
            
            int PERIOD = (int)txtPeriod.nValue;
            int YEAR = (int)txtYear.nValue;
            // Nothing is computed for a period outside 1 to 12 or a year before 1900, and the
            // label keeps its old text.
            if( PERIOD <= 0 || PERIOD > 12 || YEAR <1900)
                return;
            try
            {
                _ngay_ct1 = NgayTC.StartOfPeriod(YEAR, PERIOD);
                _ngay_ct2 = NgayTC.EndOfPeriod(YEAR, PERIOD);
            }
            catch (Exception)
            {
                return;
            }

            // Takes the first ten characters of each culture-formatted date. In a dd/MM/yyyy
            // culture, "01/03/2024 00:00:00" becomes "01/03/2024", giving "01/03/2024 ->
            // 31/03/2024".
            lblNgay_ct1.Text = _ngay_ct1.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10) + " -> " +
                _ngay_ct2.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10);
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }
       
        private void txtMa_ytcp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When no row matched, both the name label and the loai_cp box are cleared.
            if (txtMa_ytcp.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lblTen_ytcp.Text = txtMa_ytcp.RowResult["ten_ytcp"].ToString();
                else
                    
                    lblTen_ytcp.Text = txtMa_ytcp.RowResult["ten_ytcp2"].ToString();
                txtloai_cp.Text = txtMa_ytcp.RowResult["loai_cp"].ToString();
            }
            else
            {
                lblTen_ytcp.Text = "";
                txtloai_cp.Text = "";
            }
        }

        private void txtSo_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows the order's ngay_lkh as dd-MM-yyyy. The label is blank when the code is empty,
            // no row matched, or the date is DBNull.
            if (!string.IsNullOrEmpty(txtSo_lsx.Text.Trim()) && txtSo_lsx.RowResult != null)
            {
                if (txtSo_lsx.RowResult["ngay_lkh"] == DBNull.Value)
                    lblTen_lsx.Text = "";
                else
                    lblTen_lsx.Text = ((DateTime)txtSo_lsx.RowResult["ngay_lkh"]).Date.ToString("dd-MM-yyyy");
            }
            else
                lblTen_lsx.Text = "";
        }

        private void txtbpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // SearchInit is called before RowResult is read, and a null result clears the label.
            txtma_bpht.SearchInit();
            lblten_bpht.Text = txtma_bpht.RowResult == null ? "" :
                StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"?
                txtma_bpht.RowResult["ten_bpht"].ToString():
                txtma_bpht.RowResult["ten_bpht2"].ToString();
        }

        private void txtvt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtma_vt.SearchInit();
            lblten_vt.Text = txtma_vt.RowResult == null ? "" :
                StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ?
                txtma_vt.RowResult["ten_vt"].ToString() :
                txtma_vt.RowResult["ten_vt2"].ToString();
        }
	}
}
