/*
 * Filter dialog for the report. It collects a year, a period, a unit code, a ma_ytcp code, grid
 * search conditions and a report-style flag. It checks them and hands them to StartUp.CallReport.
 * The form hides itself instead of closing, so StartUp can reuse the same instance: it reads the
 * form's fields on a Ctrl+R refresh and shows the form again on Ctrl+L. The isFirstLoad flag tells
 * CallReport whether to build and open the grid or only refresh an open one.
 */
namespace COSXLSX.BKTHCPHS
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Infragistics.Windows;
    using JalroTra;
    using SmReport;
    using LorlaNor.SM;

    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        // Tham so
        public int mNam;
        public int mDauCuoi;

        public int mKy;
        public int mMauBC;
        string dau_cuoi = "1";

        /// <summary>
        /// True sends OK down CallReport's first-load path, which runs the query and opens the
        /// grid. StartUp's Ctrl+L handler sets it false, so later OKs only refresh the grid that is
        /// already open.
        /// </summary>
        public bool isFirstLoad = true;

        
        int _nammax = 0;
        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch needs the system object and the view named in StartUp.sqlTableView before
            // getFilter can build conditions against that view.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            // The starting period comes from the system variable M_THANG1, which btnNhan_Click
            // writes back. The form therefore reopens on the last period that was used.
            txtKy.Value = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_THANG1").ToString());
            txtNam.Value = DateTime.Now.Year;
            // Called directly so the date-range label is filled for the initial values; the
            // handler ignores its sender and arguments.
            txtKy_LostFocus(txtNam, null);
            txtma_ytcp.IsFocus = true;
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {

            // Checks run in order: year 1900–2078, then period 1–12, then a non-empty unit code.
            // The first failure shows its message, moves focus to that field and stops, so nothing
            // is stored or run.
            if (string.IsNullOrWhiteSpace(this.txtNam.Text) || Convert.ToDecimal(this.txtNam.Text) < 1900 || Convert.ToDecimal(this.txtNam.Text) > 2078)
            {
                ExMessageBox.Show(1655, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtNam.Focus();
            }
            else if (string.IsNullOrWhiteSpace(this.txtKy.Text) || Convert.ToDecimal(this.txtKy.Text) < 1 || Convert.ToDecimal(this.txtKy.Text) > 12)
            {
                ExMessageBox.Show(1660, StartupBase.SysObj, "Kỳ không hợp lệ!", "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtKy.Focus();
            }
            else if (string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                ExMessageBox.Show(2000, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "Xac nhan nhap lieu",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_dvcs.IsFocus = true;
            }
            else
            {                
                // Hide keeps the instance alive for StartUp, which still uses it after the grid
                // opens; Close would end it.
                Hide();

                StartUp.nam = int.Parse(this.txtNam.Text);
                StartUp.ky = int.Parse(this.txtKy.Text);
                // Stores the period so the next Loaded starts from it.
                StartupBase.SysObj.SetSysvar("M_THANG1", int.Parse(this.txtKy.Text));
                Report.Properties["M_NAM"] = StartUp.nam;
                Report.Properties["M_KY"] = StartUp.ky;
                // cbMau_bc's value must parse as "True" or "False". CallReport turns true into
                // KindStyleReport 0 and false into 1.
                StartUp.CallReport(isFirstLoad,txtma_ytcp.Text.Trim(), txtMa_dvcs.Text.Trim(), getFilter(), bool.Parse(this.cbMau_bc.Value.ToString()));
            }
        }
        /// <summary>
        /// Starts from " 1=1 " so any condition can be appended with " and ", and only the first
        /// entry of arrStrFilter is used. For example, "ma_sp = 'A'" gives " 1=1  and ma_sp = 'A'".
        /// With no condition the result is just " 1=1 ".
        /// </summary>
        public string getFilter()
        {
            string where = " 1=1 ";
            // Must run first, since it fills arrStrFilter from the grid's current entries.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    where += " and " + GridSearch.arrStrFilter[0];
                }
            }
            
            return where;
        }
        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                Close();
        }

        private void XamMaskedEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaves the label unchanged when the period is outside 1–12 or the year is before
            // 1900, so partial input does not reach the period calculation.
            if((int)txtKy.nValue <= 0 || (int)txtKy.nValue > 12 || (int)txtNam.nValue <1900)
                return;
            DateTime dtBD = LorlaNor.NgayTC.StartOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
            DateTime dtEN = LorlaNor.NgayTC.EndOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
            // Shows the period's first and last dates as "start -> end" in the short date format.
            lblNgayThang.Text = dtBD.ToShortDateString() + " -> " + dtEN.ToShortDateString();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        private void txtma_ytcp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(txtma_ytcp.RowResult != null)
            {
                // RowResult is the looked-up row. The name comes from ten_ytcp when the language
                // is "V" and from ten_ytcp2 otherwise, and the label is cleared when no row was
                // found.
                lbTenYTCP.Text= (StartupBase.M_LAN.Equals("V")) ? txtma_ytcp.RowResult["ten_ytcp"].ToString() : txtma_ytcp.RowResult["ten_ytcp2"].ToString();
            }
            else
            {
                lbTenYTCP.Text = "";
            }
        }
    }
}
