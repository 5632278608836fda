using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;

namespace Glgsbkct
{
    /// <summary>
    /// Filter window of the list of journal vouchers (CTGS): dates (bound to the filter row), CTGS
    /// number range and unit, in the manner of the GL family's Loc windows. On the first show OK
    /// only closes with true; shown again with Ctrl+L, OK reruns the list through StartUp.Reload.
    /// </summary>
    public partial class GlgsdkctLoc : FormFilter
    {
        private bool bResult = false;
        public bool isFirstLoad = true;

        public GlgsdkctLoc()
        {
            InitializeComponent();
        }

        private void FrmGlgsdkctLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.Text = StartUp.Ma_dvcs;
            txtMa_dvcs.SearchInit();
            txtMa_dvcs_PreviewLostFocus(txtMa_dvcs, null);
            txtNgay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;

            bResult = true;
            if (!isFirstLoad) StartUp.Reload(isFirstLoad);
            Hide();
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

        private bool CheckValid()
        {
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value.ToString() == "" || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(965, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct1.Focus();
                return false;
            }
            if (txtNgay_ct2.Value == null || txtNgay_ct2.Value.ToString() == "" || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(980, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct2.Focus();
                return false;
            }
            if (Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
            {
                ExMessageBox.Show(990, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct1.Focus();
                return false;
            }
            if (txtMa_dvcs.Text.Trim() != "" && !txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(995, BindingSysObj, "Mã đơn vị không hợp lệ!");
                txtMa_dvcs.IsFocus = true;
                return false;
            }
            return true;
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_dvcs.RowResult == null || txtMa_dvcs.Text.Trim() == "")
                lblTen_dvcs.Text = "";
            else
                lblTen_dvcs.Text = txtMa_dvcs.RowResult[StartupBase.M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }
    }
}
