/*
 * A filter dialog that collects the year, a from/to period, a unit code, an asset code and grid
 * conditions. On OK it checks the year, builds the filter text, hides itself, stores the year and
 * periods in the report properties, and calls StartUp.CallGridVouchers. StartUp's CTRL_L handler
 * sets isFirstLoad to false, so later OKs refresh the existing grid. The period boxes fill in the
 * current month when left empty and show the period's start or end date.
 */
using System;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using JalroTra;
namespace Fabktscbp
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// True until StartUp reopens the dialog from the grid, after which OK refreshes instead of
        /// opening a new grid.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts from " 1 = 1 " so each condition can be added with " and ". Codes are matched by
        /// prefix with single quotes doubled. For example, unit A'B gives " 1 = 1  and ma_dvcs LIKE
        /// 'A''B%'". With nothing entered the result is just " 1 = 1 ".
        /// </summary>
        public string GetFilter()
        {
            string advance = " 1 = 1 ";

            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                advance = advance + " and ma_dvcs LIKE '" + txtMa_dvcs.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtso_the_ts.Text))
            {
                advance = advance + " and so_the_ts LIKE '" + txtso_the_ts.Text.Replace("'", "''") + "%'";
            }
            // arrStrFilter is read only after it has been generated, and only its first entry is
            // added.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    advance = advance + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return advance;
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Grid conditions are built against v_dmts.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_dmts";

            // The year defaults to the year of M_NGAY_CT1.
            txtNam.Value = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtNam.Focus();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Accepts 1900 through 2078. Non-numeric input makes Convert throw, and the catch
                // logs it.
                if ((Convert.ToDecimal(txtNam.Value) < 1900) || (Convert.ToDecimal(txtNam.Value) > 2078))
                {
                    ExMessageBox.Show(275, StartupBase.SysObj, "Năm không hợp lệ!"
                       , "Xac nhan nhap lieu",
                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNam.Focus();
                    return;
                }
                string filter = GetFilter();
                // Hidden first because on the first load CallGridVouchers blocks while the browse
                // window is shown.
                this.Hide();
                bool KindReport = true;
                if (cbMauBaoCao2.Value.ToString().Equals("1")) KindReport = false;
                SmReport.Report.Properties["M_NAM"] = txtNam.Value;
                SmReport.Report.Properties["M_KY1"] = txtTuKy.Value;
                SmReport.Report.Properties["M_KY2"] = txtDenKy.Value;
                StartUp.CallGridVouchers(isFirstLoad, txtNam.Text, txtTuKy.Text, txtDenKy.Text, filter, KindReport);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTuKy.SelectAll();
        }

        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box becomes the current month, for example "3" in March.
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString()))
            {
                txtTuKy.Text = System.DateTime.Now.Month.ToString();
            }
            int tuKy, nam;
            // The date label changes only when both boxes parse and the period is 1 to 12;
            // otherwise the old text stays.
            if (int.TryParse(txtTuKy.Text.Trim(), out tuKy) && int.TryParse(txtNam.Text.Trim(), out nam) && tuKy > 0 && tuKy < 13)
            {
                DateTime tuNgay = LorlaNor.NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()));
                lblTuKyDes.Text = tuNgay.ToShortDateString();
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
            int denKy, nam;
            if (int.TryParse(txtDenKy.Text.Trim(), out denKy) && int.TryParse(txtNam.Text.Trim(), out nam) && denKy > 0 && denKy < 13)
            {
                // Shows the last date of the period, checked the same way as the start period.
                DateTime denNgay = LorlaNor.NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()));
                lblDenKyDes.Text = denNgay.ToShortDateString();
            }            
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        private void txtso_the_ts_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Hien ra gia tri ben ngoai
            if (txtso_the_ts.RowResult == null || string.IsNullOrEmpty(txtso_the_ts.Text.Trim())) return;
            // The name is taken from ten_ts when the language is V and from ten_ts2 otherwise.
            txtso_the_ts.IsShowGrid = false;

            if (StartupBase.M_LAN.ToUpper().Equals("V"))
                txtten_ts.Text = txtso_the_ts.RowResult["ten_ts"].ToString();
            else
                txtten_ts.Text = txtso_the_ts.RowResult["ten_ts2"].ToString();

        }
    }
}
