/*
 * Collects a unit code and a date as a report filter, then hands them to StartUp. On load it fills
 * both fields from system values and shows the unit's name. OK validates the date, clears report
 * tables, hides the form, stores the filter, sets a read-only flag and calls
 * CallGridVouchers(true); Cancel marks isClose and closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace COXLLKNVL
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Set true only by Cancel, telling callers a close apart from OK's hide.
        /// </summary>
        public bool isClose = false;
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            BindingSysObj = JalroTra.StartupBase.SysObj;
            txtNgayKy1.Value = Convert.ToDateTime(JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
            txtMaDVCS.IsFocus = true;
            txtMaDVCS.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;
            txtMaDVCS.SearchInit();
            // Called directly so the name label is filled on load; the handler never reads its
            // event argument.
            txtMaDVCS_PreviewLostFocus(txtMaDVCS, null);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgayKy1.IsValueValid)
            {
                txtNgayKy1.Focus();
                return;
            }

            StartUp.DataSourceReport.Tables.Clear();

            Hide();

            StartUp.ma_dvcs_FrmLoc = txtMaDVCS.Text.Trim();
            StartUp.ngay_FrmLoc = (DateTime)txtNgayKy1.Value;

            // Year is ignored: 15 Mar 2023 against 15 Mar 2024 still sets read-only.
            if (StartUp.M_ngay_dn.Day == StartUp.ngay_FrmLoc.Day && StartUp.M_ngay_dn.Month == StartUp.ngay_FrmLoc.Month)
            {
                StartUp.isreadonly = true;
            }
            else
                StartUp.isreadonly = false;

            StartUp.CallGridVouchers(true);
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        private void txtMaDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()) && txtMaDVCS.RowResult != null)
            {
                // Language "V" shows ten_dvcs; any other language shows ten_dvcs2.
                if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
            else lblTenDVCS.Text = "";
        }
    }
}
