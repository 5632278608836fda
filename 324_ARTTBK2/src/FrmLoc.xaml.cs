using System;
using System.Windows;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using SmReport;
using JalroTra;

namespace ARTTBK2
{
    /// <summary>
    /// Filter window: OK checks the dates, builds the filter and hands everything to
    /// StartUp.CallGridVouchers; Ctrl+L on the browse shows it again with isFirstLoad false.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtKieuXem.Value = "1";
            txtNgayDuocTT.Value = DateTime.Now;
            TxtStartDateTime.Value = StartUp.M_ngay_ct0;
            TxtEndDateTime.Value = DateTime.Now;
            txtInHDdatattoan.Value = "0";
            txtKieuXem.Focus();
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;

            return base.IsEnterToPassObject(sender);
        }

        public string GetFilter()
        {
            string cKey = " 1=1";

            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                cKey += " and ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
                cKey += " and ma_kh LIKE '" + txtCustomer.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtTK.Text.Trim()))
                cKey += " and tk in (select tk from dmtk where tk_cn = 1) and tk like '" + txtTK.Text.Trim().Replace("'", "''") + "%'";

            if (cbMauBaoCao2.Value.ToString().Equals("0"))
                cKey += " and ma_nt LIKE '" + StartUp.M_ma_nt0.Replace("'", "''") + "'";
            else
                cKey += " and ma_nt NOT LIKE '" + StartUp.M_ma_nt0.Replace("'", "''") + "'";

            return cKey;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!txtNgayDuocTT.IsValueValid || txtNgayDuocTT.Value == null || txtNgayDuocTT.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2529, StartupBase.SysObj, "Ngày báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgayDuocTT.Focus();
                }
                else if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2460, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2465, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2485, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
                else
                {
                    string filter = GetFilter();
                    Hide();
                    bool KindReport = !cbMauBaoCao2.Value.ToString().Equals("1");
                    StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, txtNgayDuocTT.Value,
                        txtInHDdatattoan.Text.Trim(), txtKieuXem.Text.Trim(), filter, KindReport);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtKieuXem_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtKieuXem.Text))
                txtKieuXem.Value = "1";
        }

        private void txtInHDdatattoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtInHDdatattoan.Text))
                txtInHDdatattoan.Value = "0";
        }

        private void txtTK_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTK.Text.Trim()) && txtTK.RowResult != null)
                lblTenTk.Text = txtTK.RowResult[StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            else lblTenTk.Text = "";
        }

        private void txtCustomer_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
                lblNameCustomer.Text = txtCustomer.RowResult[StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
            else lblNameCustomer.Text = "";
        }
    }
}
