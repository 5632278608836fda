using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace Glgsso4
{
    /// <summary>
    /// Filter window of the ledger of one account, after the GLGSSO4T sibling's FrmFilter: account,
    /// dates, book opening date, unit and template. OK hides it and calls StartUp.CallReport;
    /// Ctrl+L shows it again with isFirstLoad false.
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            if (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "")
                txtngay_ct1.Value = M_NGAY_CT1;
            if (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "")
                txtngay_ct2.Value = M_NGAY_CT2;
            if (txtngay_ms.Value == null || txtngay_ms.Value.ToString() == "")
                txtngay_ms.Value = StartUp.M_NGAY_MS != DateTime.MinValue ? (object)StartUp.M_NGAY_MS : M_NGAY_CT1;
            txttk.SearchInit();
            txttk_PreviewLostFocus(txttk, null);
            txttk.IsFocus = true;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;

            return base.IsEnterToPassObject(sender);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;

            int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
            Hide();
            StartUp.CallReport(isFirstLoad, txttk.Text.Trim(), tblten_tk.Text.Trim(), txtngay_ct1.Value, txtngay_ct2.Value,
                mau_bc, txtngay_ms.Value, txtMaDVCS.Text.Trim());
        }

        private bool CheckValid()
        {
            // The report header reads the account's names from the lookup row.
            if (string.IsNullOrEmpty(txttk.Text.Trim()) || !txttk.CheckLostFocus() || txttk.RowResult == null)
            {
                ExMessageBox.Show(1880, StartupBase.SysObj, "Tài khoản không hợp lệ!");
                txttk.IsFocus = true;
                return false;
            }
            if (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1885, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtngay_ct1.Focus();
                return false;
            }
            if (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1900, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtngay_ct2.Focus();
                return false;
            }
            if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1910, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
                return false;
            }
            if (!string.IsNullOrEmpty(txtngay_ms.Text) && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1915, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!");
                txtngay_ms.Focus();
                txtngay_ms.SelectAll();
                return false;
            }
            if (txtMaDVCS.Text.Trim() != "" && !txtMaDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(8, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!");
                txtMaDVCS.IsFocus = true;
                return false;
            }
            return true;
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null || string.IsNullOrEmpty(txttk.Text.Trim()))
                tblten_tk.Text = "";
            else
                tblten_tk.Text = txttk.RowResult[StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"].ToString();
        }
    }
}
