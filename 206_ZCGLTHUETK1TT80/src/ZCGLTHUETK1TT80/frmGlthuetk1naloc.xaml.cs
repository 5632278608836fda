/*
 * Filter dialog that collects a period range and a year before a report runs, checks them, and
 * stores the chosen periods as system variables. On load it sets up the search grid and fills the
 * date-range boxes from the bound DataTable. The period and year lost-focus handlers replace
 * out-of-range input and recompute those dates from row 0 of that table. On OK, CheckValid must
 * pass before M_THANG1 and M_THANG2 are set and bResult becomes true, and ShowDialog hands that
 * flag back to the caller. AdvanceFilter exposes the SQL condition that the search grid builds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;
using LorlaNor;
namespace ZCGLTHUETK1TT80
{
    public partial class Glthuetk1nALoc : FormFilter
    {
        #region Khai báo biến
        /// <summary>
        /// Browse window whose grid source oBrowse_CTRL_R replaces.
        /// </summary>
        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Result returned by ShowDialog; it stays false unless OK passes validation, so closing
        /// the window any other way reports a cancel.
        /// </summary>
        private bool bResult = false;
        private static object[] arraySeletedCells = null;
        #endregion

        #region Funtion

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }
        public string AdvanceFilter
        {       
            get
            {
                // The grid's SQL is rebuilt on every read, so the first filter string reflects the
                // conditions entered at that moment.
                this.GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }        
        }
        /// <summary>
        /// Xử lý sự kiện lệnh Ok của Confirm Grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // When validation fails nothing is stored and the dialog stays open; CheckValid has
            // already shown the message and moved focus.
            if (CheckValid())
            {
                int nThang1 = (int)txtPeriod1.nValue;
                int nThang2 = (int)txtPeriod2.nValue;
                // The periods are saved as system variables before bResult is set, so the caller
                // can read them once ShowDialog returns true.
                BindingSysObj.SetSysvar("M_THANG1", nThang1);
                BindingSysObj.SetSysvar("M_THANG2", nThang2);
                bResult = true;
                // Hiding the window ends the modal ShowDialog call.
                this.Hide();
            }
        }
        /// <summary>
        /// Kiểm tra tính hợp lệ
        /// </summary>
        /// <returns></returns>
        private bool CheckValid()
        {
            // Checks guarded by bFineded are skipped after the first failure, so usually only one
            // message appears; the year-range and unit-code checks instead return false at once.
            bool bFineded = true;
            // The year and period of StartUp.M_ngay_ct0 form the lower bound, so a period in that
            // same year may not be earlier than it.
            int nYear = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int nPeriod = LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);

            // The start year and the end year are both read from txtYear2.
            int nNam1 = Convert.ToInt16(txtYear2.Value);
            int nKy1x = Convert.ToInt16(txtPeriod1.Value);
            // A zero period is rejected with message 3125.
            if (nKy1x == 0 && bFineded)
            {
                ExMessageBox.Show(3125, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bFineded = false;
                txtPeriod1.Focus();
            }
            if (bFineded && nNam1 == nYear && nKy1x < nPeriod)
            {
                ExMessageBox.Show(3130, BindingSysObj, "Kỳ phải lớn hơn hoặc bằng kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bFineded = false;
                txtPeriod1.Focus();
            }
            int nNam2 = Convert.ToInt16(txtYear2.Value);
            if (bFineded && (nNam2 == 0 || nNam2 < nYear))
            {
                ExMessageBox.Show(3135, BindingSysObj, "Năm phải lớn hơn hoặc bằng năm mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bFineded = false;
                txtYear2.Focus();
            }

            // This range check runs even after an earlier failure, so a second message can follow;
            // 1899 or 2079 fails here.
            if (nNam2 < 1900 || nNam2 > 2078)
            {
                ExMessageBox.Show(4925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }

            int nKy2 = Convert.ToInt16(txtPeriod2.Value);
            if (nKy2 == 0 && bFineded)
            {
                ExMessageBox.Show(3140, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bFineded = false;
                txtPeriod2.Focus();
            }
            if (bFineded && nNam2 == nYear && nKy2 < nPeriod)
            {
                ExMessageBox.Show(3145, BindingSysObj, "Kỳ phải lớn hơn hoặc bằng kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bFineded = false;
                txtPeriod2.Focus();
            }
            // Periods are compared as year*12+period: 2024 period 5 gives 24293 and 2024 period 3
            // gives 24291, so a range from 5 to 3 fails. This check is not guarded by bFineded.
            if (nNam2 * 12 + nKy2 < nNam1 * 12 + nKy1x)
            {
                ExMessageBox.Show(3150, BindingSysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bFineded = false;
                txtYear2.Focus();
            }
            // The unit code is optional, but a non-empty one must pass the lookup box's
            // CheckLostFocus.
            if (this.txtMaDVCS.Text != "")
            {
                if (!(this.txtMaDVCS.CheckLostFocus()))
                {
                    JalroTra.ExMessageBox.Show(5610, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtMaDVCS.IsFocus = true;
                    return false;
                }
            }
            return bFineded;
        }

        /// <summary>
        /// Show form lọc dữ liệu hiển thị trước khi thực hiện báo cáo
        /// </summary>
        /// <returns></returns>
        public bool ShowDialog()
        {
            // Returns after the window is hidden or closed; bResult tells the caller whether OK
            // succeeded.
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The search grid gets its system object, filter ID and table list here, before
            // AdvanceFilter is read.
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "ZCGLTHUETK1TT80";
            GridSearch.tableList = "ct00";
            // The handlers ignore their arguments, so calling them with null fills the date boxes
            // as soon as the form loads.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }
        protected override bool IsEnterToPassObject(object sender)
        {
            // Combo editors always answer true; every other sender falls back to the base rule.
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as NumericTextBox;
            // Selecting everything lets typed digits replace the current value; the sender is
            // assumed to be a NumericTextBox.
            txt.SelectAll();
        }
        private void FrmGlthuetk1nALoc_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
        #endregion

        #region Get data source
        // template
        private DataTable GetTemplate()
        {
            // Report template rows, ordered by stt.
            SqlCommand sqlCommand = new SqlCommand("select mau_bc, form, stt, ma_so0, ma_so, loai_ct, cach_tinh0, cach_tinh, chi_tieu, chi_tieu2,"
                                                 + " type, dbf, ma_thue, thue_suat, tk_no, tk_co, ds, thue, ds_05, ds_nt05, ds_nt, thue_nt, in_ck,"
                                                 + " bold, ids, iscal, auto, ma_so01, ma_so02, ma_ms "
                                                 + "from v_ZCGLTHUETK1TT80 order by stt");
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(sqlCommand);
            if ((ds == null) || (ds.Tables.Count == 0))
            {
                // With no result the whole application exits, except when running inside the
                // ZalnoVel process. Returning null makes the caller keep its current grid source.
                if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                    Application.Current.Shutdown(0);
                return null;
            }
            return ds.Tables[0];
        }
        #endregion

        #region Event
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // A null template means the query failed, so the grid keeps its current source.
            DataTable tbl = GetTemplate();

            if (tbl == null)
                return;
            // cập nhập DataSource mới cho DataGrid
            oBrowse.DataGrid.DataSource = tbl.DefaultView;
        }
        #endregion

        #region kiểm tra ngày kì cua thang
        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // tháng
            if (txtPeriod1.Value == DBNull.Value ||
                txtPeriod1.Value.ToString() == "0" ||
                Convert.ToInt16(txtPeriod1.Value) < 1 ||
                Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                // An empty, zero or out-of-range month is replaced by the current month, so 13
                // becomes today's month.
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }
            // ngày ct
            {
                // The dates are taken from row 0 of the bound DataTable (nam2 and ky1), not from
                // the text just corrected; the int casts require those columns to hold Int32
                // values.
                DataTable drct = DataContext as DataTable;
                int nam1 = (int)drct.Rows[0]["nam2"];
                int thang1 = (int)drct.Rows[0]["ky1"];
                txtNgay_ct11.Value = LorlaNor.NgayTC.StartOfPeriod(nam1, thang1);
                txtNgay_ct12.Value = LorlaNor.NgayTC.EndOfPeriod(nam1, thang1);
            }

        }
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            // tháng
            if (txtPeriod2.Value == DBNull.Value ||
                txtPeriod2.Value.ToString() == "0" ||
                Convert.ToInt16(txtPeriod2.Value) < 1 ||
                Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            }
            // ngày ct
            {
                // Same as the first period, but using the ky2 column for the end of the range.
                DataTable drct = DataContext as DataTable;
                int nam2 = (int)drct.Rows[0]["nam2"];
                int thang2 = (int)drct.Rows[0]["ky2"];
                txtNgay_ct21.Value = LorlaNor.NgayTC.StartOfPeriod(nam2, thang2);
                txtNgay_ct22.Value = LorlaNor.NgayTC.EndOfPeriod(nam2, thang2);
            }
        }
        



        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Kiểm tra năm 
            if (txtYear2.Value == DBNull.Value ||
                txtYear2.Value.ToString() == "0" ||
                Convert.ToInt32(txtYear2.Value) < 1900 ||
                Convert.ToInt32(txtYear2.Value) > 2078)
            {
                // A year that is empty, zero or outside 1900 to 2078 falls back to the current
                // year, matching HasValidYearValue.
                txtYear2.Text = DateTime.Now.Year.ToString();
            }

            DataTable dtct = DataContext as DataTable;
            int nam2 = (int)dtct.Rows[0]["nam2"];
            int ky1 = (int)dtct.Rows[0]["ky1"];
            int ky2 = (int)dtct.Rows[0]["ky2"];

            // Month bounds are computed directly as the first day, then one month later minus one
            // day: nam2 2024 and ky1 2 give 1 Feb to 29 Feb 2024. A ky value outside 1 to 12 makes
            // the DateTime constructor throw.
            txtNgay_ct11.Value = new DateTime(nam2, ky1, 1);
            txtNgay_ct12.Value = new DateTime(nam2, ky1, 1).AddMonths(1).AddDays(-1);

            // The same calculation for the end period, e.g. ky2 12 in 2024 gives 1 Dec to 31 Dec.
            txtNgay_ct21.Value = new DateTime(nam2, ky2, 1);
            txtNgay_ct22.Value = new DateTime(nam2, ky2, 1).AddMonths(1).AddDays(-1);
        }
        #endregion

    }
}
