/*
 * Runs a filter dialog for a report: the user enters a txtMa_ytcp code, a period and a year, and a
 * unit code, and the dialog works out the start and end dates of that period. Picking a txtMa_ytcp
 * row copies its tk_no, tk_co, tk_dd and loai_cp values into their boxes, and every code box shows
 * a name from a ten_* column when the language setting is "V", otherwise from ten_*2. On OK the
 * input is checked, the period and year go to static fields on StartUp and to report properties,
 * and the dialog is hidden. Once isFirstLoad is false, OK also makes the StartUp held in XuLy
 * rebuild its SQL and refresh. DataContext must be a DataTable whose first row has ky1, nam1 and
 * so_the_ts columns, because DateChanged reads and writes them.
 */
using System;
using System.Windows;
using JalroTra;
using System.Data;
using LorlaNor;
using SmErrorLib;
using System.Threading;
using System.Windows.Input;
using Infragistics.Windows.Editors;

namespace COLSXBCTHNVL
{
    /// <summary>
    /// Interaction logic for COLSXBCTHNVLLoc.xaml
    /// </summary>

    public partial class COLSXBCTHNVLLoc : SmReport.FormFilter
    {
        public static string vattu = "";
        public static string flag = "1";
        private StartUp c;
        /// <summary>
        /// Starts false and is set true only after a successful OK; Cancel leaves it unchanged.
        /// </summary>
        public bool IsOK = false;
        /// <summary>
        /// While true, OK only stores the values and hides the dialog; once false, OK also calls
        /// GenSql and oBrowse_CTRL_R on XuLy.
        /// </summary>
        public bool isFirstLoad = true;

        public COLSXBCTHNVLLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Links GridSearch to the shared system object, fills the unit code only when it is blank,
        /// and computes the period dates once before the user edits anything.
        /// </summary>
        private void COLSXBCTHNVLLoc_Loaded(object sender, RoutedEventArgs e)
            {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "COLSXBCTHNVL";
            if (txtMDVCS.Text.Trim() == "")
                txtMDVCS.Text = StartupBase.SysObj.M_ma_dvcs;
                
            // Called with null arguments just to run DateChanged, so the date boxes and lblNgay
            // match the starting period and year.
            txt_LostFocus(null, null);
            txtMa_ytcp.IsFocus = true;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first one that fails focuses its field and returns
        /// false. A failed txtMa_ytcp check returns with no message from this method.
        /// </summary>
        public bool validateInput()
        {
            bool f = txtMa_ytcp.CheckLostFocus();
            if (!f) return false;

            // A period or year that DateChanged rejects leaves the previous dates in place.
            if ((int)txtPeriod1.nValue <= 0 || (int)txtPeriod1.nValue > 12)
            {
                ExMessageBox.Show(940, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return false;
            }
            // A period of 0 or 13 is caught by the check above; a year of 1899 is caught here.
            if ((int)txtYear1.nValue < 1900)
            {
                ExMessageBox.Show(945, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return false;
            }

            // The from-date may equal the to-date; only a from-date later than the to-date is
            // rejected.
            f = (DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value;
            if (f)
            {
                ExMessageBox.Show(940, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
                return false;
            }

            // Only the from-date's year is range-checked, from 1900 through 2078 inclusive.
            f = ((DateTime)txtNgay_ct1.Value).Year >= 1900 && ((DateTime)txtNgay_ct1.Value).Year <= 2078;
            if (!f)
            {
                ExMessageBox.Show(945, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return false;
            }

            // The unit code is checked last, so any period or date error is reported before a
            // missing unit code.
            f = txtMDVCS.CheckLostFocus();
            if (!f)
            {
                ExMessageBox.Show(66, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở! ", "Xac nhan nhap lieu", MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtMDVCS.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The StartUp instance that OK calls once isFirstLoad is false; it must be set before
        /// then.
        /// </summary>
        public StartUp XuLy
        {
            get { return c; }
            set { c = value; }
        }
        // nhấn nút Ok
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!validateInput()) return;
                IsOK = true;
                // These values are stored before XuLy is called, so they already hold the new
                // period and year when GenSql runs.
                StartUp._ky1 = (int)txtPeriod1.nValue;
                StartUp._nam1 = (int)txtYear1.nValue;
                SmReport.Report.Properties["M_NAM"] = txtYear1.Value;
                SmReport.Report.Properties["M_KY"] = txtPeriod1.Value;
                if (isFirstLoad == false)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                // Hide rather than Close keeps the instance and its field values, so it can be
                // shown again. If an exception is thrown first, the dialog stays open and the
                // error is only logged.
                this.Hide();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            // Closes without touching IsOK or the static period fields.
            this.Close();
        }
        /// <summary>
        /// Shows the selected row's ngay_lkh as dd-MM-yyyy. The label is cleared when the box is
        /// blank, no row is selected, or the date is DBNull.
        /// </summary>
        private void txtSo_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtSo_lsx.Text.Trim()) && txtSo_lsx.RowResult != null)
            {
                if (txtSo_lsx.RowResult["ngay_lkh"] == DBNull.Value)
                    lblTen_lsx.Text = "";
                else lblTen_lsx.Text = ((DateTime)txtSo_lsx.RowResult["ngay_lkh"]).Date.ToString("dd-MM-yyyy");
            }
            else lblTen_lsx.Text = "";
        }
        private void txtbpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtma_bpht.SearchInit();
            // Reads the language from GetOption("M_LAN"), while the other handlers read
            // StartupBase.M_LAN.
            lblten_bpht.Text = txtma_bpht.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtma_bpht.RowResult["ten_bpht"].ToString() : txtma_bpht.RowResult["ten_bpht2"].ToString();
        }
        private void txtMa_ytcp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_ytcp.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lblTen_ytcp.Text = txtMa_ytcp.RowResult["ten_ytcp"].ToString();
                else
                    lblTen_ytcp.Text = txtMa_ytcp.RowResult["ten_ytcp2"].ToString();
                // Selecting a code overwrites whatever the user typed in the account and loai_cp
                // boxes; having no selected row clears them all.
                txttk_no.Text = txtMa_ytcp.RowResult["tk_no"].ToString();
                txttk_co.Text = txtMa_ytcp.RowResult["tk_co"].ToString();
                txttk_dd.Text = txtMa_ytcp.RowResult["tk_dd"].ToString();
                txtloai_cp.Text = txtMa_ytcp.RowResult["loai_cp"].ToString();

            }
            else
            {
                lblTen_ytcp.Text = "";
                txttk_no.Text = "";
                txttk_co.Text = "";
                txttk_dd.Text = "";
                txtloai_cp.Text = "";
            }

            // Each account box is re-initialised and its handler is called directly, so the name
            // labels match the codes just copied in without the user visiting those boxes.
            txttk_no.SearchInit();
            txttk_no_PreviewLostFocus(txttk_no, null);

            txttk_co.SearchInit();
            txttk_co_PreviewLostFocus(txttk_co, null);

            txttk_dd.SearchInit();
            txttk_dd_PreviewLostFocus(txttk_dd, null);

            
        }
        /// <summary>
        /// Despite the indentation, the last else belongs to the language test: no row gives an
        /// empty label, "V" gives ten_tk, and any other language gives ten_tk2.
        /// </summary>
        private void txttk_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk_no.RowResult == null)
                tbltentk_no.Text = "";
            else
                if (StartupBase.M_LAN == "V")
                tbltentk_no.Text = txttk_no.RowResult["ten_tk"].ToString();
            else
                tbltentk_no.Text = txttk_no.RowResult["ten_tk2"].ToString();
        }
        /// <summary>
        /// Same rule as the tk_no handler, applied to the tk_co box and its label.
        /// </summary>
        private void txttk_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk_co.RowResult == null)
                tblTentk_co.Text = "";
            else
                if (StartupBase.M_LAN == "V")
                tblTentk_co.Text = txttk_co.RowResult["ten_tk"].ToString();
            else
                tblTentk_co.Text = txttk_co.RowResult["ten_tk2"].ToString();
        }
        /// <summary>
        /// Same rule as the tk_no handler, applied to the tk_dd box and its label.
        /// </summary>
        private void txttk_dd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk_dd.RowResult == null)
                tblTentk_dd.Text = "";
            else
                if (StartupBase.M_LAN == "V")
                tblTentk_dd.Text = txttk_dd.RowResult["ten_tk"].ToString();
            else
                tblTentk_dd.Text = txttk_dd.RowResult["ten_tk2"].ToString();
        }
        #region Ngày đầu kỳ, cuối kỳ
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }
        /// <summary>
        /// Writes the period and year into the DataContext row, reads them back as integers, and
        /// only then works out the dates. If the period or year is out of range or a period-date
        /// call throws, it returns before touching lblNgay.
        /// </summary>
        private void DateChanged()
        {
            DataTable tablee = DataContext as DataTable;
            int ky1, nam1;
            DateTime denngay1, tungay1;
            ky1 = (int)txtPeriod1.nValue;
            nam1 = (int)txtYear1.nValue;
            // Assumes the DataContext row already exists; these writes happen before any range
            // check, so even a rejected period or year is stored in the row.
            tablee.Rows[0]["ky1"] = ky1;
            tablee.Rows[0]["nam1"] = nam1;

            // Xuất giả trị mặc định ra form
            if (Int32.TryParse(tablee.Rows[0]["ky1"].ToString(), out ky1) && Int32.TryParse(tablee.Rows[0]["nam1"].ToString(), out nam1))
            {
                string so_the_ts = tablee.Rows[0]["so_the_ts"].ToString().Trim() + "%";
                if (ky1 <= 0 || ky1 > 12 || nam1 < 1900)
                    return;

                try
                {
                    // From-date and to-date come from NgayTC for the given year and period, not
                    // from calendar months computed here.
                    tungay1 = NgayTC.StartOfPeriod(nam1, ky1);
                    denngay1 = NgayTC.EndOfPeriod(nam1, ky1);
                    txtNgay_ct1.Value = tungay1;
                    txtNgay_ct2.Value = denngay1;                    
                }
                catch (Exception)
                {
                    return;
                }
                // Keeps the first ten characters of each culture-formatted date-time, which is the
                // date part when the culture writes a two-digit day, a two-digit month and a
                // four-digit year.
                lblNgay.Text = tungay1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10) +
                               " -> " + denngay1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            }
        }
        #endregion
        /// <summary>
        /// Selects the whole content when a masked editor gains focus, so typing replaces the old
        /// value.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }
        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {

        }
       
    }
}
