/*
 * Collects the year, period and unit code that later report steps read from StartUp. On load it
 * focuses the year, fills a default period with its date range, and looks up the unit name.
 * Pressing OK runs CheckValidNam_Ky. Only after it passes are the values copied into StartUp, and
 * then the form is hidden rather than closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;

namespace COSXLSX.COBTPBCP
{

    public partial class StartFrm : SmReport4.FormFilter
    {
        public StartFrm()
        {
            InitializeComponent();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNam.Focus();

            // Called directly so that a default period and its date range label exist before the
            // user edits anything.
            txtKy_LostFocus(null, null);

            txtMDVCS.SearchInit();

            // The language flag picks which name column is shown.
            if (txtMDVCS.RowResult != null)
                lblTen_dvcs.Text = StartupBase.M_LAN == "V" ? txtMDVCS.RowResult["ten_dvcs"].ToString() : txtMDVCS.RowResult["ten_dvcs2"].ToString();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValidNam_Ky())
            {
                StartUp.nam = Decimal.Parse(txtNam.Text.Trim());
                StartUp.ky = Decimal.Parse(txtKy.Text.Trim());
                StartUp.Ma_dvcs = txtMDVCS.Text.Trim();
                // Hide keeps the form instance alive for the caller after OK.
                Hide();
            }
        }
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {

            // An empty period becomes the current month number, so in March it becomes "3".
            if (String.IsNullOrEmpty(txtKy.Text.Trim().ToString()))
                txtKy.Text = Convert.ToString(DateTime.Now.Month);

            // The range label is updated only for periods 1 to 12. For example, 13 leaves the old
            // label in place, and non-numeric text makes int.Parse throw.
            if (int.Parse(txtKy.Text.Trim()) > 0 && int.Parse(txtKy.Text.Trim()) < 13)
                lblKyDes.Text = string.Format("{0} -> {1}", NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString(),
                  NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString());          
        }

        /// <summary>
        /// Checks run in order: period range, then the closing date, then the unit code. The first
        /// failure shows a message, moves focus to the offending field and returns false.
        /// </summary>
        public bool CheckValidNam_Ky()
        {
            var nam = int.Parse(txtNam.Text.Trim().ToString());
            var Ky = int.Parse(txtKy.Text.Trim().ToString());
            DateTime M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

            if (Ky < 1 || Ky > 12)
            {
                ExMessageBox.Show(1610, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return false;
            }

            var ngay_ky2 = NgayTC.EndOfPeriod(nam, Ky);

            // A period whose end date is on or before StartUp.M_NGAY_DONG_SO is rejected, and
            // equality also counts as closed.
            if (ngay_ky2 <= StartUp.M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(1606, "Số liệu đã khóa sổ, không thể kết chuyển được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return false;
            }

            if (!txtMDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(166, "Chưa vào mã đơn vị cơ sở!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMDVCS.IsFocus = true;
                return false;
            }

            return true;
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtdvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtMDVCS.SearchInit();

            // The label is cleared when no unit matches. Otherwise the language option read
            // through GetOption picks the name column.
            lblTen_dvcs.Text = txtMDVCS.RowResult == null ?
                "" : DalnoLio.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMDVCS.RowResult["ten_dvcs"].ToString() : txtMDVCS.RowResult["ten_dvcs2"].ToString();
        }

        public static bool flag = false;
    }
}
