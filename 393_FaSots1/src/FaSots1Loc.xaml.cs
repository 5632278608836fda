/*
 * Filter dialog for the report, which gets the one-row filter table from StartUp as its
 * DataContext. On OK it validates the year and the department code, then hides itself and asks
 * StartUp to run the query. Loading fills default dates, points the advanced search grid at the
 * dmts table and resolves the department name. That name lookup also fills the static names
 * StartUp prints in the report header, so it has to run before CallReport reads them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Data;

namespace FaSots1
{
    public partial class FaSots1Loc : FormFilter
    {        
        /// <summary>
        /// Stays true until StartUp's Ctrl+L handler reopens the dialog; CallReport uses it to
        /// choose between building the browse window and refreshing its rows.
        /// </summary>
        public bool isFirstLoad = true;
        DateTime _ngay_ct1, _ngay_ct2;
        public FaSots1Loc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Regenerates the SQL condition from the search grid on every read and returns its first
        /// entry, so each read in CallReport rebuilds it.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                grdSearch._GenerateSQLString();
                return grdSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable dt = this.DataContext as DataTable;
            int year = (int)dt.Rows[0]["nam"];
            
            int.TryParse(txtYear.nValue.ToString(), out year);
            // Checks run in order and stop at the first failure, which focuses that field and
            // leaves the dialog open: the numeric year range, the year again as a decimal, then
            // the department code, which must pass its lookup and must not be blank.
            if (txtYear.nValue < 1900 || txtYear.nValue > 2079)
            {
                ExMessageBox.Show(870, JalroTra.StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
            }
            else if (Convert.ToDecimal(txtYear.Value) < 1900 || Convert.ToDecimal(txtYear.Value) > 2078)
            {
                ExMessageBox.Show(880, JalroTra.StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
            }
            else if (!txtMa_bpts.CheckLostFocus() || txtMa_bpts.Text.Trim() == "")
            {
                ExMessageBox.Show(895, JalroTra.StartupBase.SysObj, "Chưa nhập mã bộ phận sử dụng!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_bpts.IsFocus = true;
            }
            else
            {
                // Hidden rather than closed, so StartUp's Ctrl+L handler can show this same
                // instance again.
                this.Hide();
                Report.Properties["M_NAM"] = txtYear.Value;
                // With isFirstLoad true CallReport builds and shows the browse window; with false
                // it only reloads the rows of the existing one.
                StartUp.CallReport(this.isFirstLoad);
            }
        }

        private void FrmFaSots1Loc_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ms.Value = M_NGAY_CT1;

            grdSearch.SysObj = this.BindingSysObj;
            grdSearch.filterID = "FaSots1";
            grdSearch.tableList = "dmts";
            // First day of next month: on the 15th, subtracting 14 days gives the 1st, and adding
            // one month gives the 1st of the following month; the time of day is kept.
            txtNgay_giam_ts.Value = DateTime.Now.AddDays(-(DateTime.Now.Day - 1)).AddMonths(1);
            txtMa_bpts.SearchInit();
            // Called directly so the name box and StartUp's static names match the initial code
            // before any edit; the handler never reads sender or e.
            txtMa_bpts_LostFocus(null, null);
            txtYear.Focus();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            // The sender is cast without a check, so this handler depends on being attached to a
            // NumericTextBox.
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void txtMa_bpts_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no lookup row, all three names are cleared so the header cannot show a stale
            // department.
            if (txtMa_bpts.RowResult == null)
            {
                txtTen_bpts.Text = "";
                StartUp.sTen_bpts = "";
                StartUp.sTen_bpts_eng = "";
            }
            else
            {
                // The visible name follows the language (ten_bpts when M_LAN is "V", otherwise
                // ten_bpts2), while both variants go to StartUp for the two header languages.
                txtTen_bpts.Text = txtMa_bpts.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_bpts" : "ten_bpts2"].ToString();
                StartUp.sTen_bpts = txtMa_bpts.RowResult["ten_bpts"].ToString();
                StartUp.sTen_bpts_eng = txtMa_bpts.RowResult["ten_bpts2"].ToString();
            }
        }
        
    }

}
