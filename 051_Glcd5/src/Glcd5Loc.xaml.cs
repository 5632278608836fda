using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace Glcd5
{
    /// <summary>
    /// Filter window of the job (vụ việc) ledger: job, dates (bound to M_NGAY_CT1/M_NGAY_CT2),
    /// unit and report form (M_MAU_BC_NT). StartUp reads them after ShowDialog returns true; when
    /// shown again with Ctrl+L, OK reruns the query through Xuly.
    /// </summary>
    public partial class Glcd5Loc : FormFilter
    {
        bool bResult = false;

        public bool isFirstLoad = true;

        public StartUp Xuly { get; set; }

        public Glcd5Loc()
        {
            InitializeComponent();
        }

        private void FrmGlcd5Loc_Loaded(object sender, RoutedEventArgs e)
        {
            txtma_vv.SearchInit();
            txtma_vv_PreviewLostFocus(txtma_vv, null);
            txtMaDVCS.SearchInit();
            txtma_vv.IsFocus = true;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;

            return base.IsEnterToPassObject(sender);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // StartUp reads the job's names from RowResult, so a job that the lookup knows is
            // required.
            if (string.IsNullOrEmpty(txtma_vv.Text.Trim()) || !txtma_vv.CheckLostFocus() || txtma_vv.RowResult == null)
            {
                ExMessageBox.Show(160, "Mã vụ việc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_vv.IsFocus = true;
            }
            else if (txtNgay_ct1.Value is DBNull || txtNgay_ct1.Value == null || !txtNgay_ct1.IsValueValid || txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(165, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct1.Focus();
            }
            else if (txtNgay_ct2.Value is DBNull || txtNgay_ct2.Value == null || !txtNgay_ct2.IsValueValid || txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(170, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
            }
            else if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(180, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
            }
            else
            {
                bResult = true;
                // After the first load the browse is already open: rebuild the query and refresh.
                if (!isFirstLoad)
                {
                    Xuly.GenSql();
                    Xuly.oBrowse_CTRL_R(null, null);
                }
                Hide();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// True once OK has been accepted.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void txtma_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtma_vv.Text.Trim()) && txtma_vv.RowResult != null)
                lblten_vv.Text = txtma_vv.RowResult[StartupBase.M_LAN == "V" ? "ten_vv" : "ten_vv2"].ToString();
            else
                lblten_vv.Text = "";
        }
    }
}
