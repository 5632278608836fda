using System;
using System.Windows;
using JalroTra;

namespace APTTSD0
{
    /// <summary>
    /// Start window: the date range, supplier and unit of the opening invoices to list. OK hides
    /// it and opens the browse through StartUp.CallGridVoucher; Cancel closes.
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtNgayCT1.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            txtNgayCT2.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));
            txtma_dvcs.Text = StartUp.M_MA_DVCS;
            txtma_dvcs.SearchInit();
            txtma_dvcs_PreviewLostFocus(null, null);
            txtNgayCT1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgayCT1.IsValueValid)
            {
                ExMessageBox.Show(1545, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgayCT1.Focus();
                return;
            }
            if (!txtNgayCT2.IsValueValid)
            {
                ExMessageBox.Show(1550, StartupBase.SysObj, "Ngày kết thúc không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgayCT2.Focus();
                return;
            }
            // An empty date leaves that end of the range open.
            DateTime ngay1 = string.IsNullOrEmpty(txtNgayCT1.Text.Trim()) ? DateTime.MinValue : txtNgayCT1.dValue.Date;
            DateTime ngay2 = string.IsNullOrEmpty(txtNgayCT2.Text.Trim()) ? DateTime.MaxValue : txtNgayCT2.dValue.Date;
            if (ngay1 > ngay2)
            {
                ExMessageBox.Show(1555, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgayCT2.Focus();
                return;
            }
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()) && !txtMaKhach.CheckLostFocus()) return;
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()) && !txtma_dvcs.CheckLostFocus()) return;

            Hide();
            try
            {
                StartUp.CallGridVoucher(ngay1, ngay2, txtMaKhach.Text.Trim(), txtma_dvcs.Text.Trim());
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtMaKhach_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaKhach.RowResult != null && !string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                lblTenKhach.Text = txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
            else lblTenKhach.Text = "";
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_dvcs.RowResult != null)
                lbTenDVCS.Text = txtma_dvcs.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString();
            else lbTenDVCS.Text = "";
        }
    }
}
