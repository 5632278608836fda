/*
 * A filter dialog that collects an accounting period (month and year) plus lookup filters bound to
 * the DataTable in DataContext, and returns true from ShowDialog only once the period passes
 * validation. The constructor and Loaded handler hide rows based on StartUp flags and the
 * language, and shrink the window by the collapsed heights. DateChanged turns the period into a
 * start and end date shown in lblNgay_ct1, and the OK handler checks those dates against the
 * opening date and the lock date. Each lookup box's focus-loss handler copies the name column of
 * its selected row into a companion label, picking the "2" column when the language is not "V".
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using SmReport;

namespace Pelmetro
{
    public partial class PelmetroLoc : FormFilter
    {
        /// <summary>
        /// Start and end of the selected period, filled by both DateChanged and
        /// ConfirmGridView_OnOk from the period/year pair.
        /// </summary>
        private DateTime _ngay_ct1;
        private DateTime _ngay_ct2;

        /// <summary>
        /// Stays false until ConfirmGridView_OnOk passes every check; ShowDialog returns it.
        /// </summary>
        private bool bResult;

        /// <summary>
        /// The two settings are copied into their boxes before HideElement may collapse txtAppx's
        /// row.
        /// </summary>
        public PelmetroLoc()
        {
            InitializeComponent();
            txtGiavt.Text = StartUp.M_GIA_VT;
            txtAppx.Text = StartUp.M_AP_PX;
            HideElement();
        }

        private string o;
        public string Procedure
        {
            get { return o; }
            set { o = value; }
        }

        /// <summary>
        /// Collapses optional rows and subtracts their heights from the window, so the form shrinks
        /// instead of leaving blank space.
        /// </summary>
        private void HideElement()
        {
            var objElements = new UIElement[]
            {
                txtDk_cl, lblDk_cl2, lblDk_cl3, lblDk_cl4, txtNh_sc, lblNh_sc1, lblTk_cl_vt, txtTk_cl_vt, txtAppx
            };
            // Rows already counted, so each distinct row's height is subtracted once. For example,
            // txtDk_cl and a label sharing a 25-high row reduce sum_h by 25, not 50.
            var rows = new System.Collections.Generic.List<int>();
            int row = 0;
            double sum_h = 0;
            foreach (UIElement x in objElements)
            {
                // The guard sits inside the loop, so when M_TALBEMEX_CL_CK is not "1" nothing is
                // hidden and sum_h stays 0 for this part.
                if (StartUp.M_TALBEMEX_CL_CK != "1") break;
                x.Visibility = Visibility.Collapsed;
                row = System.Windows.Controls.Grid.GetRow(x);
                // The height is read here, before the next line zeroes it.
                if (!rows.Any(x1 => x1 == row)) { rows.Add(row); sum_h += Grid00.RowDefinitions[row].Height.Value; }
                Grid00.RowDefinitions[row].Height = new GridLength(0);
            }
            if (StartupBase.M_LAN == "V")
            {
                // With language "V" the row under lblGiavt2 is dropped. If the loop already
                // collapsed that row, its height is not counted again.
                row = System.Windows.Controls.Grid.GetRow(lblGiavt2) + 1;
                if (!rows.Any(x1 => x1 == row)) { rows.Add(row); sum_h += Grid00.RowDefinitions[row].Height.Value; }
                Grid00.RowDefinitions[row].Height = new GridLength(0);
            }
            else
                lblGiavt2.VerticalAlignment = VerticalAlignment.Top;
            // Window height drops by the total original height of every row collapsed above.
            Height -= sum_h;
        }

        /// <summary>
        /// Validates in order: month range, period-to-date conversion, the opening-date bound, the
        /// lock date, then the price-difference account. Only when all pass does it set bResult and
        /// hide.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var dtbUsage = DataContext as DataTable;
            var p = (int) dtbUsage.Rows[0]["ky1"];
            var y = (int) dtbUsage.Rows[0]["nam1"];
            var dk_cl = (int) dtbUsage.Rows[0]["dk_cl"];
            var tinh_giatb = (int) dtbUsage.Rows[0]["tinh_giatb"];
            // The text boxes override the DataTable values. A failed parse sets the value to 0, so
            // an empty period box gives p = 0 and the 1505 message.
            int.TryParse(txtPeriod1.nValue.ToString(), out p);
            int.TryParse(txtYear1.nValue.ToString(), out y);
            var ma_kho = dtbUsage.Rows[0]["ma_kho"].ToString().Trim() + "%";
            var ma_vt = dtbUsage.Rows[0]["ma_vt"].ToString().Trim() + "%";

          
            if (p < 1 || p > 12)
            {
                ExMessageBox.Show(1505, StartupBase.SysObj, "Kỳ từ 1 đến 12!",
                                  "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (p < 1 || p > 12) txtPeriod1.Focus();
            }
            else
            {
                try
                {
                    // Either call may throw for an unusable year/period. That case is reported as
                    // message 1520 and focus goes to the period box.
                    _ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(y, p);
                    _ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(y, p);
                }
                catch (Exception)
                {
                    ExMessageBox.Show(1520, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!",
                                      "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPeriod1.Focus();
                    return;
                }

                // The period may not start before the start date derived from M_ngay_ct0.
                if (_ngay_ct1 < LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct0))
                {
                    ExMessageBox.Show(1525, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!",
                                      "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtYear1.Focus();
                }
                else if (_ngay_ct1 < StartUp.M_ngay_ks)
                {
                    ExMessageBox.Show(1530, StartupBase.SysObj, "Số liệu đã khóa sổ không thể tính giá!",
                                      "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtYear1.Focus();
                }
                else
                {
                    // M_THANG1 is written before the account check, so it holds p even if the
                    // dialog then stays open on message 5075.
                    StartupBase.SysObj.SetSysvar("M_THANG1", p);
                    // The account is checked only while its box is visible; HideElement collapses
                    // it when M_TALBEMEX_CL_CK is "1".
                    if (txtTk_cl_vt.Visibility == Visibility.Visible && !txtTk_cl_vt.CheckLostFocus())
                    {
                        ExMessageBox.Show(5075, StartupBase.SysObj,
                          "Tài khoản ngầm định hạch toán chênh lệch giá tồn kho không hợp lệ!"
                          , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtTk_cl_vt.IsFocus = true;
                        return;
                    }
                    bResult = true;
                    // Hide keeps the instance alive, so ShowDialog can still return bResult.
                    Hide();
                }
            }
        }

        /// <summary>
        /// Runs the base dialog modally, then reports whether OK succeeded.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmPelmetroLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // With M_GIA_VT equal to "1", the warehouse box is read-only and skipped by Tab.
            if (StartUp.M_GIA_VT.Equals("1"))
            {
                txtMa_kho.IsReadOnly = true;
                txtMa_kho.IsTabStop = false;
            }
            // Deferred to Background priority so the lookups initialise and the name labels fill
            // after the window has loaded, then focus lands on the year.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_dvcs.SearchInit();
                // The handlers are called directly with null event args; they use only the sender.
                txtMa_dvcs_LostFocus(this.txtMa_dvcs, null);
                txtTk_cl_vt.SearchInit();
                txtTk_cl_vt_PreviewLostKeyboardFocus(txtTk_cl_vt, null);
                txtYear1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Shows the period range for the bound ky1/nam1 as soon as the form opens.
            DateChanged();
            // Without lot tracking the lot row is disabled and collapsed, and the window shrinks
            // by a fixed 25 regardless of that row's declared height.
            if (StartUp.M_QL_LOT_CK != "1")
            {
                txtMa_lot.IsReadOnly = true;
                txtMa_lot.IsEnabled = false;
                txtMa_lot.IsTabStop = false;
                var row = System.Windows.Controls.Grid.GetRow(txtMa_lot);
                Grid00.RowDefinitions[row].Height = new GridLength(0);
                Height -= 25;
            }

        }

        /// <summary>
        /// Completion message, left for the caller to invoke after processing.
        /// </summary>
        public void Success()
        {
            ExMessageBox.Show(1540, StartupBase.SysObj, "Chương trình đã thực hiện xong!",
                              "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Enter in a combo editor is treated as a pass-to-next-field key, before the base rule
            // applies.
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txtMa_kho_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            // No selected row clears the name label. A missing name column only logs the
            // exception, leaving the label's previous text.
            if (txt.RowResult == null)
            {
                txtTen_kho.Text = "";
                return;
            }
            try
            {
                txtTen_kho.Text = StartupBase.M_LAN.Equals("V")
                    ? txt.RowResult["ten_kho"].ToString()
                    : txt.RowResult["ten_kho2"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_vt.Text = "";
                return;
            }
            try
            {
                txtTen_vt.Text = StartupBase.M_LAN.Equals("V")
                    ? txt.RowResult["ten_vt"].ToString()
                    : txt.RowResult["ten_vt2"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }


        /// <summary>
        /// Recomputes the period's date range from the bound DataTable, not the text boxes, and
        /// exits silently on month outside 1..12, year below 1900, or a conversion error.
        /// </summary>
        private void DateChanged()
        {
            var dtbUsage = DataContext as DataTable;
            var p = (int) dtbUsage.Rows[0]["ky1"];
            var y = (int) dtbUsage.Rows[0]["nam1"];
            var ma_kho = dtbUsage.Rows[0]["ma_kho"].ToString().Trim() + "%";
            var ma_vt = dtbUsage.Rows[0]["ma_vt"].ToString().Trim() + "%";

            if (p <= 0 || p > 12 || y < 1900) return;
            try
            {
                _ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(y, p);
                _ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(y, p);
            }
            catch { return; }
            // Keeps the first ten characters of each culture-formatted date-time, which is the
            // date part under a dd/MM/yyyy pattern.
            lblNgay_ct1.Text = _ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10) +
                                       " -> " + _ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }


        private void txtDk_cl_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as MaskedTextBox;
            // An emptied masked box is reset to the first character of its InputMask, so the field
            // never stays blank.
            if (txt.Text.Trim() == "") txt.Text = txt.InputMask.Substring(0, 1);
        }

        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
        {
            {
                var txt = sender as MaskedTextBox;
                if (txt.Text.Trim() == "") txt.Text = txt.InputMask.Substring(0, 1);
            }
        }

        /// <summary>
        /// Fills the account name from ten_tk or ten_tk2, the same columns txtTk_cl_vt uses.
        /// </summary>
        private void txtTk_vt_PreviewLostKeyboardFocus(object sender,
            KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_tk.Text = "";
                return;
            }

            try
            {
                txtTen_tk.Text = StartupBase.M_LAN.Equals("V")
                    ? txt.RowResult["ten_tk"].ToString()
                    : txt.RowResult["ten_tk2"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void txtTk_cl_vt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_tk_cl.Text = "";
                return;
            }

            try
            {
                txtTen_tk_cl.Text = StartupBase.M_LAN.Equals("V")
                    ? txt.RowResult["ten_tk"].ToString()
                    : txt.RowResult["ten_tk2"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_vv.Text = "";
                return;
            }
            try
            {
                txtTen_vv.Text = StartupBase.M_LAN.Equals("V")
                    ? txt.RowResult["ten_vv"].ToString()
                    : txt.RowResult["ten_vv2"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void txtMa_lot_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_lot.Text = "";
                return;
            }
            try
            {
                txtTen_lot.Text = StartupBase.M_LAN.Equals("V")
                    ? txt.RowResult["ten_lot"].ToString()
                    : txt.RowResult["ten_lot2"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }


        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_dvcs.Text = "";
                return;
            }
            try
            {
                txtTen_dvcs.Text = StartupBase.M_LAN.Equals("V")
                    ? txt.RowResult["ten_dvcs"].ToString()
                    : txt.RowResult["ten_dvcs2"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void txtTinh_giatb_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The price-difference account and txtNh_sc are enabled only when tinh_giatb is "2"
            // and dk_cl is not "0". For example, tinh_giatb "1" disables both and clears the
            // account.
            txtTk_cl_vt.IsEnabled = txtTinh_giatb.Text.Trim() == "2" && txtDk_cl.Text.Trim() != "0";
            txtNh_sc.IsEnabled = txtTk_cl_vt.IsEnabled;
            if (txtTk_cl_vt.IsEnabled)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Runs after pending input settles: an empty account takes the StartUp
                    // default. The enabled state is re-evaluated because either text may have
                    // changed since the handler fired.
                    if (txtTk_cl_vt.Text.Trim() == "") txtTk_cl_vt.Text = StartUp.M_TK_CL_VT;
                    txtTk_cl_vt.IsEnabled = txtTinh_giatb.Text.Trim() == "2" && txtDk_cl.Text.Trim() != "0";
                }), System.Windows.Threading.DispatcherPriority.Background);
            else txtTk_cl_vt.Text = "";
        }
    }
}
