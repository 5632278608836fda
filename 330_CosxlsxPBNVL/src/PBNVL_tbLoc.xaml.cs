/*
 * A modal filter dialog where the user picks a year, a period, a unit code and a txtMa_ytcp code
 * before StartUp runs its query. StartUp sets a one-row DataTable (ky1, nam1, so_the_ts) as the
 * DataContext. DateChanged reads that row to show the period's date range. The OK handler checks
 * the period against StartUp.M_ngay_ct0 and StartUp.M_NGAY_DONG_SO, saves the month to system
 * variable M_THANG1, then hides the window. Because it hides rather than closes, ShowDialog
 * returns true and StartUp can still read the controls before it closes the dialog. YearConverter
 * shifts an int up by one when displaying it and back down when storing it.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Shared;
using Infragistics.Windows.Themes;
using JalroTra;
using LorlaNor;
using SmReport;

namespace Cosxlsx.PBNVL {
    public partial class PBNVL_tbLoc : FormFilter {
        /// <summary>
        /// Start and end of the last period that computed without error; both DateChanged and the
        /// OK handler overwrite them.
        /// </summary>
        DateTime _ngay_ct1, _ngay_ct2;
        public PBNVL_tbLoc() {
            InitializeComponent();
        }

        /// <summary>
        /// Stays false unless the OK handler passes every check, so closing the window any other
        /// way makes ShowDialog return false.
        /// </summary>
        bool bResult = false;

        /// <summary>
        /// The SQL string has to be generated before arrStrFilter is read; otherwise element 0 is
        /// not filled from the current grid.
        /// </summary>
        public string AdvanceFilter {
            get {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private String procedure;

        public string Procedure {
            get { return procedure; }
            set { procedure = value; }
        }
        /// <summary>
        /// The checks run in order and stop at the first failure, which shows a message and puts
        /// focus back on the offending field: year zero, period zero, period bounds that throw, a
        /// year before the opening period's year, and a period start before the closing date.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            DataTable dtFilter = DataContext as DataTable;
            int nThang = (int)txtPeriod1.nValue;
            int nNam = (int)txtYear1.nValue;
            String sosothe = String.Format("{0}{1}", (dtFilter.Rows[0]["so_the_ts"].ToString().Trim()), "%");

            if (nNam == 0) {
                ExMessageBox.Show(40, JalroTra.StartupBase.SysObj, "Năm từ 1900 đến 2079!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return;
            }

            if (nThang == 0)
            {
                ExMessageBox.Show(1540, JalroTra.StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return;
            }
            // A period that NgayTC cannot turn into dates throws here; it is reported as an
            // invalid period instead of crashing the dialog.
            try {
                _ngay_ct1 = NgayTC.StartOfPeriod(nNam, nThang);
                _ngay_ct2 = NgayTC.EndOfPeriod(nNam, nThang);
            }
            catch (Exception) {
                ExMessageBox.Show(1545, JalroTra.StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return;
            }

            // The year must not be earlier than the year of M_NGAY_KY1, which StartUp loads into
            // M_ngay_ct0 before showing this dialog.
            if (int.Parse(txtYear1.Text) < NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)) {
                ExMessageBox.Show (1550, JalroTra.StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "", MessageBoxButton.OK,
                                   MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return;
            }

            // Periods starting before M_NGAY_DONG_SO are rejected as already closed.
            if (_ngay_ct1 < StartUp.M_NGAY_DONG_SO) {
                ExMessageBox.Show(1555, JalroTra.StartupBase.SysObj, "Số liệu đã khóa sổ không thể phân bổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return;
            }
            StartUp.KeyFilter = "";
            // StartUp reads M_THANG1 as the default period on its next run, so the chosen month is
            // offered again next time.
            BindingSysObj.SetSysvar("M_THANG1", nThang);
            bResult = true;
            // Hide ends the modal ShowDialog but keeps the controls alive, because StartUp reads
            // txtMa_ytcp and txtMDVCS afterwards.
            Hide();
        }

        /// <summary>
        /// Hides the base ShowDialog and turns the modal result into a plain bool taken from
        /// bResult.
        /// </summary>
        public Boolean ShowDialog() {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// The title uses the bar column after Cat_Dau when M_LAN is "V", and bar2 otherwise.
        /// </summary>
        private void FrmPelmetroLoc_Loaded(object sender, RoutedEventArgs e) {
            Title = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? LorlaNor.SysFunc.Cat_Dau(StartUp.drCommandInfo["bar"].ToString()) : StartUp.drCommandInfo["bar2"].ToString();

            txtYear1.Focus();

            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Cosxlsx_PBNVL";
            GridSearch.tableList = "dmvt";

            // Fills the date-range label from the default period that StartUp put in the filter
            // row.
            DateChanged();

            // Starts with the system's current unit code, then runs a lookup so the unit name
            // label can be filled from the matched row.
            txtMDVCS.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;
            txtMDVCS.SearchInit();
            if (txtMDVCS.RowResult != null)
            {
                lblTen_dvcs.Text = (JalroTra.StartupBase.M_LAN == "V" ? txtMDVCS.RowResult["ten_dvcs"].ToString() : txtMDVCS.RowResult["ten_dvcs2"].ToString());
            }

        }

        /// <summary>
        /// Enter on a XamComboEditor is passed on as for other inputs instead of being left to the
        /// combo.
        /// </summary>
        protected override Boolean IsEnterToPassObject(object sender) {
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e) {
            DateChanged();
        }

        /// <summary>
        /// Works from the bound row's ky1 and nam1 values, not from the controls, so it depends on
        /// the edits having been written back to the row. It returns silently when either value
        /// fails to parse, the month is outside 1–12, the year is below 1900, or NgayTC throws; the
        /// label then keeps its previous text.
        /// </summary>
        private void DateChanged() {
            DataTable dtFilter = DataContext as DataTable;
            int nThang = 0, nNam = 0;
            String sosothe;
            if (Int32.TryParse(dtFilter.Rows[0]["ky1"].ToString(), out nThang) && Int32.TryParse(dtFilter.Rows[0]["nam1"].ToString(), out nNam)) {
                sosothe = String.Format("{0}{1}", (dtFilter.Rows[0]["so_the_ts"].ToString().Trim()), "%");
                if (!(nThang > 0 && nThang <= 12 && nNam >= 1900)) return;
                try {
                    _ngay_ct1 = NgayTC.StartOfPeriod(nNam, nThang);
                    _ngay_ct2 = NgayTC.EndOfPeriod(nNam, nThang);
                }
                catch (Exception) {
                    return;
                }
                // Shows "start -> end" and keeps only the first 10 characters of each date
                // formatted in the current culture.
                lblNgay_ct1.Text = String.Format("{0} -> {1}", _ngay_ct1.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10), _ngay_ct2.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10));
            }
        }

        private void txtGotFocus(object sender, RoutedEventArgs e) {
            (sender as XamMaskedEditor).SelectAll();
        }

        /// <summary>
        /// When focus leaves, blank text is replaced by the first character of the input mask.
        /// </summary>
        private void txtDk_cl_LostFocus(object sender, RoutedEventArgs e) {
            MaskedTextBox mtxt = sender as MaskedTextBox;
            if (mtxt.Text.Trim() == "") mtxt.Text = mtxt.InputMask.Substring(0, 1);
        }

        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e) {
            MaskedTextBox mtxt = sender as MaskedTextBox;
            if (mtxt.Text.Trim() == "") mtxt.Text = mtxt.InputMask.Substring(0, 1);
        }

        private void txtSo_the_ts_LostFocus(object sender, RoutedEventArgs e) {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult != null) {
            }
        }

        /// <summary>
        /// Overload for handlers that receive RoutedPropertyChangedEventArgs; it refreshes the
        /// range just like the RoutedEventArgs version.
        /// </summary>
        private void txt_LostFocus(object sender, RoutedPropertyChangedEventArgs<object> e) {
            DateChanged();
        }

        /// <summary>
        /// Shows ten_ytcp or ten_ytcp2 depending on M_LAN when a lookup row matched, and clears the
        /// label when nothing matched.
        /// </summary>
        private void txtMa_ytcp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_ytcp.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN == "V") lblTen_ytcp.Text = txtMa_ytcp.RowResult["ten_ytcp"].ToString();
                else lblTen_ytcp.Text = txtMa_ytcp.RowResult["ten_ytcp2"].ToString();
            }
            else
            {
                lblTen_ytcp.Text = "";
            }
        }
    }

    /// <summary>
    /// Expects a boxed int when converting: for example, 2023 displays as 2024.
    /// </summary>
    [ValueConversion(typeof(int), typeof(int))]
    class YearConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return (int)value + 1;
        }

        /// <summary>
        /// Text that parses is shifted down, so "2024" is stored as 2023; text that does not parse
        /// is returned unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            int rValue;
            return int.TryParse(value.ToString(), out rValue) ? rValue - 1 : value;
        }
    }
}
