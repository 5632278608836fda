/*
 * Collects a fiscal year and a range of periods and checks them against the opening and locking
 * dates. On OK it builds a SQL filter fragment in StartUp.KeyFilter from the asset codes, the unit
 * prefix and the modified check box. It then stores the start period as a system variable and
 * hides the dialog with bResult set. Period start and end dates are recomputed and shown in labels
 * whenever a date box loses focus. F11 in the asset box opens a tick-list picker over an asset
 * table that is loaded at form load, so the picker relies on Loaded having run first.
 */
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using DalnoLio;
using static DalnoLio.Sys;
using LorlaNor;
using SysLib;
using System.Data.SqlClient;
using System;

namespace AccountingPeriodFilters
{
    /// <summary>
    /// Interaction logic for LedgerPeriodFilter.xaml
    /// </summary>
    public partial class LedgerPeriodFilter
    {
        /// <summary>
        /// These hold the computed period dates. OK sets both to start-of-period dates, while
        /// DateChanged sets the second one to the end of its period.
        /// </summary>
        private DateTime _ngay_ct1, _ngay_ct2;
        /// <summary>
        /// Set true only once OK has passed every check.
        /// </summary>
        public bool bResult = false;
        /// <summary>
        /// Asset list with a bool tag column that the F11 picker ticks. It is filled in the Loaded
        /// handler.
        /// </summary>
        private DataTable dtMa_ts;
        public LedgerPeriodFilter()
        {
            InitializeComponent();
        }

        #region Property
        public string Procedure { get; set; }
        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The checks run in the order year, from period, to period. The first failure shows a
            // message, focuses that box and stops.
            if (txtYear1.Value == System.DBNull.Value || !txtYear1.IsValueValid)
            {
                ExMessageBox.Show("Chưa nhập năm!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return;
            }
            if (txtPeriod1.Value == System.DBNull.Value || !txtPeriod1.IsValueValid)
            {
                ExMessageBox.Show("Chưa nhập từ kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return;
            }
            if (txtPeriod2.Value == System.DBNull.Value || !txtPeriod2.IsValueValid)
            {
                ExMessageBox.Show("Chưa nhập đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return;
            }

            var conn = DataContext as DataTable;
            int period1 = Data.ToInt(txtPeriod1.Value);
            int period2 = Data.ToInt(txtPeriod2.Value);
            int year = Data.ToInt(txtYear1.Value);

            // Only lower bounds are checked here, and any exception from building a date for an
            // out-of-range period is caught below. Focus goes to the first bad field, in the order
            // from period, to period, year.
            if (period1 <= 0 || year <= 1900 || period2 <= 0)
            {
                ExMessageBox.Show(11455, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (period1 <= 0)
                {
                    txtPeriod1.Focus(); return;
                }
                if (period2 <= 0)
                {
                    txtPeriod2.Focus(); return;
                }
                txtYear1.Focus(); return;
            }
            try
            {
                // Both ends use the start of their period, which is enough to compare their order.
                // For example, periods 3 to 1 give a start later than the end and are rejected
                // below.
                _ngay_ct1 = NgayTC.StartOfPeriod(year, period1);
                _ngay_ct2 = NgayTC.StartOfPeriod(year, period2);
            }
            catch (Exception)
            {
                ExMessageBox.Show(14, "Kỳ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus(); return;
            }

            // The start must not fall before Var.M_NGAY_KY1 or before the M_NGAY_KS date, and
            // either failure focuses the year box.
            if (_ngay_ct1 < Var.M_NGAY_KY1)
            {
                ExMessageBox.Show("Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus(); return;
            }
            if (_ngay_ct1 < Var.Val["M_NGAY_KS"].Date)
            {
                ExMessageBox.Show("Kỳ đã khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return;
            }
            // Equal periods pass, so a single-period range is allowed.
            if (_ngay_ct1 > _ngay_ct2)
            {
                ExMessageBox.Show(1161, "Từ kỳ đến kỳ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtPeriod1.Focus(); return;
            }

            // KeyFilter is rebuilt from empty on each OK. It adds asset codes through dbo.InList,
            // then a unit-code prefix match, then keeps only rows with sua_kh = 0 unless the
            // modified box is ticked. Single quotes are doubled. For example, codes A1,B2 and unit
            // 01 give " AND dbo.InList(so_the_ts, 'A1,B2', ',') = 1 AND ma_dvcs LIKE '01%'".
            StartUp.KeyFilter = string.IsNullOrEmpty(txtMaTs.Text) ? "" : $" AND dbo.InList(so_the_ts, '{txtMaTs.Text.Trim().Replace("'", "''")}', ',') = 1";
            StartUp.KeyFilter += string.IsNullOrEmpty(txtMa_dvcs.Text) ? "" : $" AND ma_dvcs LIKE '{txtMa_dvcs.Text.Trim().Replace("'", "''")}%'";
            if (modifiedCheck.IsChecked == false) StartUp.KeyFilter += " AND sua_kh = 0";

            // Only the start period is stored as M_THANG1, while the year and end period are not
            // stored here.
            StartupBase.SysObj.SetSysvar("M_THANG1", period1);

            bResult = true;
            DialogResult = true;
            Hide();
        }
        private void FrmPelmetroLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear1.Focus();
            // Runs once so the date labels show before any field is edited.
            DateChanged();

            // The unit lookup setup and name fill are deferred to background priority, after
            // loading finishes.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                txtMa_dvcs.SearchInit();
                txtMa_dvcs_LostFocus(txtMa_dvcs, null);
            }));

            // Every asset starts with tag false, and tag is the column the F11 picker ticks. Rows
            // are ordered by asset code.
            dtMa_ts = DalnoLio.Sql.ExcuteReader(new SqlCommand("SELECT CAST(0 as BIT) as tag, so_the_ts, ten_ts, ten_ts2, ma_dvcs FROM dmts ORDER BY so_the_ts")).Tables[0];
            // The asset box starts empty, which OK treats as no asset filter.
            txtMaTs.Text = "";
        }
        protected override bool IsEnterToPassObject(object sender)
        {
            // Returns true for combo editors, and every other control defers to the base rule.
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }
        protected override void OnClosed(EventArgs e)
        {
        }
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }
        private void DateChanged()
        {
            try
            {
                var conn = DataContext as DataTable;
                int thang1 = Data.ToInt(txtPeriod1.Value);
                int nam = Data.ToInt(txtYear1.Value);
                int thang2 = Data.ToInt(txtPeriod2.Value);
                // Unlike OK, both periods are limited to 1 to 12 and the year must be 1900 or
                // later. Out-of-range input, like any exception caught below, leaves the labels
                // unchanged.
                if (thang1 <= 0 || thang2 > 12 || thang1 > 12 || thang2 <= 0 || nam < 1900) return;
                _ngay_ct1 = NgayTC.StartOfPeriod(nam, thang1);
                // Here the end date is the end of the to-period, so periods 1 to 3 run from the
                // start of period 1 to the end of period 3.
                _ngay_ct2 = NgayTC.EndOfPeriod(nam, thang2);
                // The first 10 characters of the culture's date-time string are taken as the date,
                // which assumes the culture writes a 10-character date first.
                lblNgay_ct1.Text = _ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
                lblNgay_ct2.Text = _ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            }
            catch (Exception) { }
        }
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            ((XamMaskedEditor)sender).SelectAll();
        }
        private void txtDk_cl_LostFocus(object sender, RoutedEventArgs e)
        {
            var t = (MaskedTextBox)sender;
            // An empty masked box is reset to the first character of its input mask.
            if (t.Text.Trim() == "") t.Text = t.InputMask.Substring(0, 1);
        }

        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
        {
            var t = (MaskedTextBox)sender;
            // This is the same reset as in txtDk_cl_LostFocus.
            if (t.Text.Trim() == "") t.Text = t.InputMask.Substring(0, 1);
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = (AutoCompleteTextBox)sender;
            // When no lookup row matched, the unit name is cleared.
            if (txt.RowResult == null) {
                txtTen_dvcs.Text = "";
                return; 
            }

            txtTen_dvcs.Text = IsVie ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
        }

        private void txtMaTs_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // F11 opens the picker only when no modifier key is held, and other keys do nothing.
            if ((int)Keyboard.Modifiers == 0)
                switch (e.Key)
                {
                    case Key.F11:
                        OnF11();
                        break;
                    default:
                        break;
                }
        }
        /// <summary>
        /// Clears old ticks, ticks the assets already listed, shows the picker limited to the
        /// unit, then writes the ticked codes back.
        /// </summary>
        void OnF11()
        {
            foreach (DataRow row in dtMa_ts.Rows)
                row["tag"] = false;
            // Each comma-separated code, matched exactly as typed, ticks its rows.
            var Arr = txtMaTs.Text.Split(',');
            foreach (var item in Arr)
            {
                var rows = dtMa_ts.Select(string.Format("so_the_ts = '{0}'", item));
                foreach (var row in rows)
                    row["tag"] = true;
            }

            var dlg = new COTKTH2Dvcs();
            // The picker view shows all assets when the unit box is blank. Otherwise it matches
            // the typed code with a LIKE that, unlike OK's filter, has no trailing %.
            if (string.IsNullOrEmpty(txtMa_dvcs.Text.Trim())) dtMa_ts.DefaultView.RowFilter = "1 = 1";
            else dtMa_ts.DefaultView.RowFilter = "ma_dvcs LIKE '" + txtMa_dvcs.Text + "'";
            dlg.GrdCt.DataSource = dtMa_ts.DefaultView;
            dlg.ShowDialog();

            // Ticking every row of the whole table, not just the rows in the filtered view, leaves
            // the box empty, which OK reads as no asset filter. Otherwise the ticked codes are
            // joined with commas, as in A1,B2.
            var rs = dtMa_ts.Select("tag = 1");
            if (rs.Length == dtMa_ts.Rows.Count) txtMaTs.Text = "";
            else
            {
                string txtLicen = "";
                foreach (var row in rs)
                    txtLicen += ((txtLicen == "" ? "" : ",") + row["so_the_ts"].ToString().Trim());
                txtMaTs.Text = txtLicen;
            }
        }
    }
}
