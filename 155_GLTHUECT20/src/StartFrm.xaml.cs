using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;

// The start window of GLTHUECT20, after the start windows of its family (GLThueLoaiKK's and
// GLTHUECT30's StartFrm): no copy of GLTHUECT20's own is in the source. Run shows it modally,
// then reads isClosed and the two dates; OK puts the unit filter in StartUp.preFilter.

namespace GLTHUECT20
{
    public partial class StartFrm : FormFilter
    {
        /// <summary>True until OK passes, so closing the window ends the command without loading.</summary>
        public bool isClosed = true;

        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtMa_dvcs.Text = StartupBase.SysObj.M_ma_dvcs;
            this.txtMa_dvcs.SearchInit();
            txtMa_dvcs_PreviewLostFocus(this.txtMa_dvcs, null);
            this.TxtStartDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!validateInput()) return;

            StartUp.preFilter = "1=1 ";
            // Quotes are doubled so a code that holds one stays inside its literal.
            if (!string.IsNullOrEmpty(this.txtMa_dvcs.Text.Trim()))
                StartUp.preFilter += " AND ma_dvcs = '" + this.txtMa_dvcs.Text.Trim().Replace("'", "''") + "'";
            isClosed = false;
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public bool validateInput()
        {
            if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(35, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
                return false;
            }
            if (!txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(302, "Chưa vào mã đơn vị cơ sở!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.lblTen_dvcs.Text = "";
            if (this.txtMa_dvcs.RowResult == null) return;
            this.lblTen_dvcs.Text = this.txtMa_dvcs.RowResult[StartupBase.M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }
    }
}
