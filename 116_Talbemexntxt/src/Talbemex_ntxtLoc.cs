/*
 * Runs a filter dialog that collects a year and period, lookup codes such as unit, item, warehouse
 * and account, and a start date for pricing outgoing vouchers, before a price calculation. On
 * load, and whenever a date field loses focus, the period's start and end are computed and shown,
 * and the pricing date is set to the day after the period ends. Pressing OK validates that date,
 * saves it to the options table, then checks the period against the opening date and the
 * book-closing date. ShowDialog reports true only when every check passes. Lookup boxes fill their
 * name labels according to the language flag.
 */
namespace Talbemex_ntxt
{
    #region Using directives

    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Input;
    using System.Diagnostics;
    using System.Threading;

    using SmReport;
    using LorlaNor;

    using Britevex.Windows;
    using JalroTra;

    using Infragistics.Windows.Editors;
    #endregion

    /// <summary>
    /// Interaction logic for Talbemex_ntxtLoc.xaml
    /// </summary>
    public partial class Talbemex_ntxtLoc : FormFilter
    {
        /// <summary>
        /// Period bounds filled by DateChanged and recomputed in OnOk. _ngay_ct1 is the start date
        /// that the opening and closing checks compare against.
        /// </summary>
        private DateTime _ngay_ct1, _ngay_ct2;
        public string Procedure { get; set; }
        /// <summary>
        /// Outcome returned by ShowDialog. It is set true only at the end of a fully validated OnOk
        /// and is never reset to false in this class.
        /// </summary>
        private bool bResult = false;
        // constructor
        public Talbemex_ntxtLoc()
        {
            InitializeComponent();
            base.ActiveMainForm = false;
            // Pre-fills the price box from the M_GIA_NTXT option when the dialog is created.
            txtGiaNTXT.Text = StartUp.SysObj.GetOption("M_GIA_NTXT").ToString().Trim();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A malformed date is rejected first, so no option is written.
            if (!txtNgay_gia_px.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(1545, "Ngày bắt đầu áp giá phiếu xuất tức thời không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_gia_px.Focus();
                return;
            }
            // An empty date (null or DBNull) leaves the stored option unchanged.
            if (!(txtNgay_gia_px.Value is DBNull) && txtNgay_gia_px.Value != null)
            {
                string sqlstr = "UPDATE options SET value = @Ngay_px WHERE name = 'M_NGAY_GIA_PX'";
                System.Data.SqlClient.SqlCommand s = new System.Data.SqlClient.SqlCommand(sqlstr);
                // Stored as text in the current culture's short date pattern. This runs before the
                // period checks below, so the update persists even if a later check stops the
                // dialog.
                s.Parameters.Add("@Ngay_px", System.Data.SqlDbType.VarChar).Value = txtNgay_gia_px.dValue.ToString("d"); JalroTra.Sql.ExcuteNonQuery(s);
            }

            DataTable row = DataContext as DataTable;
            int nYear = Convert.ToInt32(txtYear.Value);
            int nPeriod = Convert.ToInt32(txtYear.Value);
            int tinh_giatb = (int)row.Rows[0]["tinh_giatb"];
            // These overwrite the Convert results. When parsing fails, TryParse sets the value to
            // 0, so a non-numeric period is caught by the 1 to 12 check.
            int.TryParse(txtPeriod1.nValue.ToString(), out nPeriod);
            int.TryParse(txtYear.nValue.ToString(), out nYear);
            string pma_vt = row.Rows[0]["ma_vt"].ToString().Trim() + "%";
            if (nPeriod < 1 || nPeriod > 12)
            {
                ExMessageBox.Show(1460, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus(); return;
            }
            
            // && binds tighter than ||, so this blocks a period at or before the closing period of
            // the closing year, or any period in an earlier year. Example: if books are closed in
            // period 6 of a year, period 6 of that year is blocked and period 7 passes.
            if (nYear == NgayTC.GetYearOfDate(StartUp.M_NGAY_DONG_SO) &&
                nPeriod <= NgayTC.GetPeriodOfDate(StartUp.M_NGAY_DONG_SO) || nYear < NgayTC.GetYearOfDate(StartUp.M_NGAY_DONG_SO))
            {
                ExMessageBox.Show(1475, string.Format("Số liệu đã khóa sổ không thể tính giá được!"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus(); return;
            }
            
            try
            {
                // A period the calendar cannot resolve makes StartOfPeriod throw. That is reported
                // as an invalid period instead of escaping the handler.
                _ngay_ct1 = NgayTC.StartOfPeriod(nYear, nPeriod);
            }
            catch (Exception)
            {
                ExMessageBox.Show(1480, "Kỳ tính giá không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus(); return;
            }
            
            // A period starting before the opening date is refused. The next check repeats the
            // comparison against the start of the closing date.
            if (_ngay_ct1 < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(1485, "Kỳ tính giá không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus(); return;
            }
            
            if (_ngay_ct1 < NgayTC.GetStartDate(StartUp.M_NGAY_DONG_SO))
            {
                ExMessageBox.Show(1490, "Số liệu đã khóa sổ không thể tính giá!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus(); return;
            }
            bResult = true;
            // Hiding ends the modal ShowDialog while leaving the window and its field values in
            // place for the caller.
            Hide();
        }

        public bool ShowDialog()
        {
            // Hides the base ShowDialog so it can return the validation outcome. The base call
            // blocks until OnOk hides the window or the window is closed some other way.
            base.ShowDialog();
            return bResult;
        }

        private void FrmTalbemex_ntxtLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.SearchInit();
            // Called directly with a null event argument so the unit name label is filled for the
            // initial code. The handler only uses sender.
            txtMa_dvcs_LostFocus(txtMa_dvcs, null);
            txtYear.Focus();
            DateChanged();
            // When option M_AP_GIA_CK is "0", the pricing-date field is disabled. OnOk still
            // validates and saves whatever value DateChanged put there.
            if (StartUp.SysObj.GetOption("M_AP_GIA_CK").ToString().Equals("0")) txtNgay_gia_px.IsEnabled = false;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Enter on a XamComboEditor is treated as passing focus to the next input. Every other
            // control defers to the base rule.
            if (sender is XamComboEditor) return true; return base.IsEnterToPassObject(sender);
        }

        private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            // No lookup match clears the name. Otherwise M_LAN "V" picks ten_vt and any other
            // value picks ten_vt2. A missing column only writes to debug output and leaves the old
            // name shown. The warehouse, unit and account handlers follow the same pattern.
            if (txt.RowResult == null) txtTen_vt.Text = "";
            else
                try
                {
                    txtTen_vt.Text = StartupBase.M_LAN.Equals("V") ?
                                            txt.RowResult["ten_vt"].ToString() : txt.RowResult["ten_vt2"].ToString();
                }
                catch (Exception sql) { System.Diagnostics.Debug.WriteLine(sql.Message); }
        }

        private void txtMa_kho_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null) txtTen_kho.Text = "";
            else
                try
                {
                    txtTen_kho.Text = StartupBase.M_LAN.Equals("V") ?
                                            txt.RowResult["ten_kho"].ToString() : txt.RowResult["ten_kho2"].ToString();
                }
                catch (Exception sql) { System.Diagnostics.Debug.WriteLine(sql.Message); }
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        private void DateChanged()
        {
            var row = DataContext as DataTable;
            // Convert.ToInt32 gives 0 for a null value, and the range check below then turns that
            // into a silent return.
            int nYear = Convert.ToInt32(txtYear.Value);
            int nPeriod = Convert.ToInt32(txtPeriod1.Value);
            string pma_vt = row.Rows[0]["ma_vt"].ToString().Trim() + "%";
            // Unlike OnOk, this shows no message; incomplete input just leaves the label and
            // pricing date as they were.
            if (nPeriod <= 0 || nPeriod > 12 || nYear < 1900) return;
            try
            {
                _ngay_ct1 = NgayTC.StartOfPeriod(nYear, nPeriod);
                _ngay_ct2 = NgayTC.EndOfPeriod(nYear, nPeriod);
                // Pricing starts the day after the period ends. For example, a period ending on
                // the last day of a month gives the first day of the next month.
                txtNgay_gia_px.Value = _ngay_ct2.AddDays(1);
            }
            catch (Exception)
            {
                return;
            }
            // Shows the first ten characters of each culture-formatted date, relying on the date
            // part filling exactly those characters.
            lblNgay_ct1.Text = _ngay_ct1.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10) +
                " -> " + _ngay_ct2.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10);
        }

        public void Success()
        {
            ExMessageBox.Show(1495, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as MaskedTextBox;
            // A blank masked box is reset to the first character of its input mask rather than
            // left empty.
            if (txt.Text.Trim() == "") txt.Text = txt.InputMask.Substring(0, 1);
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null) txtTen_dvcs.Text = "";
            else
                try
                {
                    txtTen_dvcs.Text = StartupBase.M_LAN.Equals("V") ?
                                            txt.RowResult["ten_dvcs"].ToString() : txt.RowResult["ten_dvcs2"].ToString();
                }
                catch (Exception sql) { System.Diagnostics.Debug.WriteLine(sql.Message); }
        }

        private void txtTk_vt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null) txtTen_tk.Text = "";
            else
                try
                {
                    txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ?
                                            txt.RowResult["ten_tk"].ToString() : txt.RowResult["ten_tk2"].ToString();
                }
                catch (Exception sql) { System.Diagnostics.Debug.WriteLine(sql.Message); }
        }
    }
}
