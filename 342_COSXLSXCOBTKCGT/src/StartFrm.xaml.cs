/*
 * Startup filter dialog that collects a year, a period, a unit code, a txtMa_bpht code and a
 * txtSo_lsx number. On load it fills defaults and fills the description labels from the lookup
 * rows. OK validates the year and period, then copies the values into static StartUp fields and
 * hides the window. Cancel, or Escape in the year box, closes the window, and Form_Closed then
 * shuts down the whole application.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SmReport;
using JalroTra;
using LorlaNor;

namespace COSXLSX.COBTKCGT
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : FormFilter
    {
        public static bool flag = false;
        public StartFrm() { InitializeComponent(); }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The year defaults to the current calendar year.
            txtNam.Value = DateTime.Now.Year;
            txtNam.Focus();
            txtMa_bpht.SearchInit();
            // The handlers are called directly with null arguments, which they never read, so the
            // labels are filled before the user moves focus.
            txtMa_bpht_PreviewLostFocus(null, null);
            // An empty period is filled with the current month; for example, in March it becomes
            // "3" and lblKyDes shows that period's start and end dates.
            txtKy_LostFocus(null,null);
            txtMDVCS.Text = StartUp.M_MA_DVCS;
            txtMDVCS.SearchInit();
            // The unit name comes from ten_dvcs when StartupBase.M_LAN is "V", and from ten_dvcs2
            // otherwise.
            if (txtMDVCS.RowResult != null)
                lblTen_dvcs.Text = StartupBase.M_LAN == "V" ? txtMDVCS.RowResult["ten_dvcs"].ToString() : txtMDVCS.RowResult["ten_dvcs2"].ToString();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            if (CheckValidNam_Ky())
            {
                // Non-numeric text would already have thrown in CheckValidNam_Ky's Int32.Parse,
                // before these decimal.Parse calls.
                StartUp.nam = decimal.Parse(txtNam.Text.Trim());
                StartUp.ky = decimal.Parse(txtKy.Text.Trim());
                StartUp.Ma_dvcs = txtMDVCS.Text.Trim();
                StartUp.Ma_bpht = txtMa_bpht.Text.Trim();
                StartUp.so_lsx = txtSo_lsx.Text.Trim();
                // The window is only hidden, not closed, so this path does not go through the
                // Close call that the cancel and Escape handlers make.
                Hide();
            }
            else
            {
                return;
            }

        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {

            EscToClose = true;
            // Ends the entire application, not just this dialog.
            Application.Current.Shutdown();
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            
            if (string.IsNullOrEmpty(txtKy.Text.Trim().ToString()))
            {
                txtKy.Text = (DateTime.Now).Month.ToString();
            }
            // Int32.Parse throws on non-numeric text; a period outside 1..12 leaves the date-range
            // label unchanged.
            if (Int32.Parse(txtKy.Text.Trim()) > 0 && Int32.Parse(txtKy.Text.Trim()) < 13)
                lblKyDes.Text = string.Format("{0} -> {1}", NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString(),
                                                            NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString());
            else
                return;
        }

        /// <summary>
        /// Returns false when the period is outside 1..12, or when the period's end date falls on
        /// or before StartUp.M_NGAY_DONG_SO; each failure shows a message first.
        /// </summary>
        public bool CheckValidNam_Ky()
        {
            int nam = Int32.Parse(txtNam.Text.Trim().ToString());
            int ky = Int32.Parse(txtKy.Text.Trim().ToString());
            DateTime d = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            if (ky < 1 || ky > 12)
            {
                ExMessageBox.Show(1610, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Focus returns to the period box so the user can correct it.
                txtKy.Focus();
                return false;
            }
            else
            {
                DateTime DEndOfPeriod = NgayTC.EndOfPeriod(nam, ky);
                if (DEndOfPeriod <= StartUp.M_NGAY_DONG_SO)
                {
                    ExMessageBox.Show(1606, StartupBase.SysObj, "Số liệu đã khóa sổ, không thể kết chuyển được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets typing replace the old value.
            txtKy.SelectAll();
        }

        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtMa_bpht_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_bpht or ten_bpht2 depending on the M_LAN option, or an empty string when
            // no row is selected.
            lbten_bpht.Text = txtMa_bpht.RowResult == null ? "" : txtMa_bpht.RowResult[StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? "ten_bpht" : "ten_bpht2"].ToString();
        }

        private void txtSo_lsx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Copies ngay_lkh from the selected row; with no row, the date label keeps its
            // previous value.
            if (txtSo_lsx.RowResult != null)
                this.lblNgayLsx.Value = txtSo_lsx.RowResult["ngay_lkh"];
        }

    }
}
