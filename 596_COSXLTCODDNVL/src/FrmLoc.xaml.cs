using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmReport;

namespace COSXLT.CODDNVL
{
    /// <summary>
    /// Filter of the material norm list: year, period and workshop, the @Nam, @ky and @Mapx of
    /// the command's procedure. OK keeps them in StartUp (the reload passes them again) and calls
    /// StartUp.CallGridVouchers. Written after the COSXLSX sibling CODDNVL's FrmLoc, with the
    /// period and workshop this version's StartUp takes.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isClose = false;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            BindingSysObj = StartupBase.SysObj;
            txtYear.Value = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtKy.Value = Convert.ToDateTime(M_NGAY_CT1).Month.ToString();
            txtYear.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int nam, ky;
            if (!int.TryParse(txtYear.Text.Trim(), out nam) || nam < 1900 || nam > 2078)
            {
                ExMessageBox.Show(1705, StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            if (nam < NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1))
            {
                ExMessageBox.Show(1700, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            if (!int.TryParse(txtKy.Text.Trim(), out ky) || ky < 1 || ky > 12)
            {
                ExMessageBox.Show(1695, StartupBase.SysObj, "Kỳ lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return;
            }

            StartUp.nYear = nam;
            StartUp.nKy = ky;
            StartUp.sMapx = txtPx.Text.Trim();
            // Old report tables are cleared before the load for the new period.
            StartUp.DataSourceReport.Tables.Clear();
            this.Hide();
            StartUp.CallGridVouchers(true, StartUp.nYear, StartUp.nKy, StartUp.sMapx);
        }

        private void txtPx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenPx.Text = (string.IsNullOrEmpty(txtPx.Text.Trim()) || txtPx.RowResult == null) ? "" : txtPx.RowResult["dien_giai"].ToString();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }
    }
}
