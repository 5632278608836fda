using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;

namespace FABCKHTH2
{
    /// <summary>
    /// Filter of the depreciation report: year, period range, using department (StartUp.ma_bpts),
    /// expense account (tk_cp), group (nhom), the two depreciation flags (as 413_FABCKHBP2's
    /// FrmLoc), unit, report form and the search grid. OK hands year, periods, GetFilter and the
    /// form to StartUp.CallGridVouchers; Ctrl+L shows it again with isFirstLoad off. Laid out as the
    /// sibling FABCKHTH1's FrmLoc.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_dmts";
            if (txtnam.Value == null) txtnam.Value = DateTime.Now.Year;
            if (txtky1.Value == null) txtky1.Value = DateTime.Now.Month;
            if (txtky2.Value == null) txtky2.Value = DateTime.Now.Month;
            txtky1_LostFocus(null, null);
            txtky2_LostFocus(null, null);
            // The flags start from StartUp's values, "1" checking the box.
            chkThoi_kh_ck.IsChecked = StartUp.thoi_kh_ck == "1";
            chkHet_kh_ck.IsChecked = StartUp.het_kh_ck == "1";
            txtnam.Focus();
        }

        /// <summary>
        /// The "@advance": unit as a prefix and the search grid's condition, on " 1=1 ".
        /// </summary>
        public string GetFilter()
        {
            string sFilter = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                sFilter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                sFilter += " and " + GridSearch.arrStrFilter[0];
            return sFilter;
        }

        private bool ValidateInput()
        {
            int nam, ky1, ky2;
            if (!int.TryParse(txtnam.Text.Trim(), out nam) || nam < 1900 || nam > 2078)
            {
                ExMessageBox.Show(130, StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtnam.Focus();
                return false;
            }
            if (!int.TryParse(txtky1.Text.Trim(), out ky1) || ky1 < 1 || ky1 > 12)
            {
                ExMessageBox.Show(120, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtky1.Focus();
                return false;
            }
            if (!int.TryParse(txtky2.Text.Trim(), out ky2) || ky2 < 1 || ky2 > 12)
            {
                ExMessageBox.Show(125, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtky2.Focus();
                return false;
            }
            if (ky1 > ky2)
            {
                ExMessageBox.Show(115, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtky1.Focus();
                return false;
            }
            return true;
        }

        private void gridMain_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ValidateInput()) return;
                StartUp.ma_bpts = txtMaBPSD.Text.Trim();
                StartUp.tk_cp = txtTk_cp.Text.Trim();
                StartUp.nhom = cbNhom.Value.ToString();
                StartUp.thoi_kh_ck = chkThoi_kh_ck.IsChecked == true ? "1" : "0";
                StartUp.het_kh_ck = chkHet_kh_ck.IsChecked == true ? "1" : "0";
                string filter = GetFilter();
                // Form "1" (foreign currency) is kind 2 in StartUp; any other is kind 1.
                bool kind = !cbMauBaoCao2.Value.ToString().Equals("1");
                Hide();
                StartUp.CallGridVouchers(isFirstLoad, txtnam.Text.Trim(), txtky1.Text.Trim(), txtky2.Text.Trim(), filter, kind);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtnam_LostFocus(object sender, RoutedEventArgs e)
        {
            txtky1_LostFocus(null, null);
            txtky2_LostFocus(null, null);
        }

        private void txtky1_LostFocus(object sender, RoutedEventArgs e)
        {
            int nam, ky;
            if (int.TryParse(txtnam.Text.Trim(), out nam) && int.TryParse(txtky1.Text.Trim(), out ky) && ky >= 1 && ky <= 12)
                lblTuKyDes.Text = NgayTC.StartOfPeriod(nam, ky).ToShortDateString();
        }

        private void txtky2_LostFocus(object sender, RoutedEventArgs e)
        {
            int nam, ky;
            if (int.TryParse(txtnam.Text.Trim(), out nam) && int.TryParse(txtky2.Text.Trim(), out ky) && ky >= 1 && ky <= 12)
                lblDenKyDes.Text = NgayTC.EndOfPeriod(nam, ky).ToShortDateString();
        }

        private void txtMaBPSD_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblTenMaBPSD.Text = txtMaBPSD.RowResult == null ? "" : txtMaBPSD.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_bpts" : "ten_bpts2"].ToString();
        }

        private void txtTk_cp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblTenTk_cp.Text = txtTk_cp.RowResult == null ? "" : txtTk_cp.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }
    }
}
