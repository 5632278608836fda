/*
 * Filter dialog for the report. It is bound to StartUp's filter table and checks the year and the
 * department code; on OK it hides itself and calls StartUp.CallReport. On load it fills default
 * dates and sets up the advanced-filter grid. The department lookup writes both language versions
 * of the department name into StartUp statics, which CallReport puts in the report header. The
 * same instance is shown again from the browse with IsFirstLoad false, so a later OK refreshes the
 * open browse instead of opening a new one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;

using LorlaNor;
using SmReport;
using JalroTra;
using Infragistics.Windows.Editors;

#pragma warning disable 109
namespace FxSocc1
{
    public partial class FaSots1Loc : FormFilter
    {
        // utilies
        public bool IsFirstLoad = true;
        public FaSots1Loc()
        {
            InitializeComponent();
        }

        public string AdvanceFilter
        {
            // Each read rebuilds the filter SQL from the grid and returns its first string, so
            // callers that read it several times trigger several rebuilds.
            get { grdSearch._GenerateSQLString(); return grdSearch.arrStrFilter[0]; }
        }

        DateTime _ngay_ct1;
        DateTime _ngay_ct2;

        bool bResult = false;

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable dt = this.DataContext as DataTable; Int32 nYear = (int)dt.Rows[0]["nam"];
            Int32.TryParse(txtYear.nValue.ToString(), out nYear);
            // The year must lie in 1900..2079 as nValue and in 1900..2078 as the converted Value.
            // On either failure the dialog shows a message, refocuses the year box and stays open.
            if (txtYear.nValue < 1900 || txtYear.nValue > 2079)
            {
                ExMessageBox.Show(870, StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }

            if (Convert.ToDecimal(txtYear.Value) < 1900 || Convert.ToDecimal(txtYear.Value) > 2078)
            {
                ExMessageBox.Show(880, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }

            if (txtMa_bpts.CheckLostFocus() == false || txtMa_bpts.Text.Trim() == "")
            {
                ExMessageBox.Show(895, StartupBase.SysObj, "Chưa nhập mã bộ phận sử dụng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_bpts.IsFocus = true;
                return;
            }

            // bResult becomes true only once every check has passed. The form is hidden rather
            // than closed, so the browse can show it again with Ctrl+L.
            bResult = true; this.Hide();
            SmReport.Report.Properties["M_NAM"] = txtYear.Value;
            StartUp.CallReport(IsFirstLoad);
        }

        public bool ShowDialog()
        {
            base.ShowDialog(); return bResult;
        }

        private void FrmFaSots1Loc_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ms.Value = this.M_NGAY_CT1;
            grdSearch.SysObj = base.BindingSysObj;
            grdSearch.filterID = "FxSocc1";
            grdSearch.tableList = "v_dmcc0";
            // This is the first day of next month, with the current time of day kept. For example,
            // on 15 March: AddDays(-14) gives 1 March, then AddMonths(1) gives 1 April.
            txtNgay_giam_ts.Value = DateTime.Now.AddDays(-(DateTime.Now.Day - 1)).AddMonths(1);
            txtMa_bpts.SearchInit();
            // Runs the lookup handler once so the name box and the StartUp name fields match the
            // initial code.
            txtMa_bpts_LostFocus(null, null);
            txtYear.Focus();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox; txt.SelectAll();
        }

        private void txtMa_bpts_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_bpts.RowResult == null)
            {
                txtTen_bpts.Text = ""; StartUp.sTen_bpts = ""; StartUp.sTen_bpts_eng = "";
            }
            else
            {
                txtTen_bpts.Text = txtMa_bpts.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_bpts" : "ten_bpts2"].ToString();
                StartUp.sTen_bpts = txtMa_bpts.RowResult["ten_bpts"].ToString();
                StartUp.sTen_bpts_eng = txtMa_bpts.RowResult["ten_bpts2"].ToString();
            }
        }

        private void txtdetail_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied detail box falls back to "1", the level that keeps every column in
            // CallReport.
            if(string.IsNullOrEmpty(this.txtdetail.Text)) this.txtdetail.Value = "1";
        }

    }
}
