using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;
using SmReport;

namespace Glthuebk4TT119
{
    /// <summary>
    /// The filter of the purchase list (after 069_Glthuebk4's FrmGLTHUEBK4): year and periods give
    /// the dates; declaration types, tax nature code, order, voucher grouping, unit, report form and
    /// the detail filter. OK hides it and hands the values to StartUp.CallGridGLTHUEBK3A; Ctrl+L
    /// shows it again (isFirstLoad false) for a reload.
    /// </summary>
    public partial class FrmGLTHUEBK3A : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmGLTHUEBK3A()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtma_tc.Text = StartUp.M_MA_TC;
            txtYear2_LostFocus(null, null);
            txtYear2.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
        }

        public bool validateInput()
        {
            if (Convert.ToString(txtTuNgay.Value) == "")
            {
                ExMessageBox.Show(2680, StartupBase.SysObj, "Chưa vào từ ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            if (!txtTuNgay.IsValueValid)
            {
                ExMessageBox.Show(2685, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            if (Convert.ToString(txtDenNgay.Value) == "")
            {
                ExMessageBox.Show(2690, StartupBase.SysObj, "Chưa vào đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            if (!txtDenNgay.IsValueValid)
            {
                ExMessageBox.Show(2695, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
            {
                ExMessageBox.Show(2705, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            return true;
        }

        /// <summary>The unit prefix and the detail filter, each as " and ..." after " and 1=1 ".</summary>
        public string GetCondition()
        {
            string condi = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                condi += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                condi += " and " + GridSearch.arrStrFilter[0];
            return condi;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Keyboard.FocusedElement is TextBoxAutoComplete)
                {
                    TextBoxAutoComplete txtTBA = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (txtTBA.ParentControl != null && !txtTBA.ParentControl.CheckLostFocus()) return;
                }
                if (!validateInput())
                    return;

                string condi = GetCondition();
                StartUp.dtInfo.Rows[0]["StartDate"] = txtTuNgay.Value;
                StartUp.dtInfo.Rows[0]["EndDate"] = txtDenNgay.Value;
                StartUp.dtInfo.Rows[0]["M_MA_THUE"] = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                StartUp.dtInfo.Rows[0]["M_MA_NT0"] = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();

                string loai_kk = cbLoai_kk.GetListValue();
                if (loai_kk == "" || loai_kk.Split(',').Contains("*")) loai_kk = "*";

                Hide();
                StartUp.CallGridGLTHUEBK3A(isFirstLoad, txtTuNgay.Value, txtDenNgay.Value, int.Parse(cbNhom_ct.Value.ToString()),
                    txtma_tc.Text.Trim(), condi, Convert.ToInt16(cbmau_bc.Value.ToString()), (cbOrder.SelectedIndex + 1).ToString(), loai_kk);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>"Tất cả" (item 0) and the single types exclude each other.</summary>
        private void cbLoai_kk_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).Tag.ToString() == "0")
            {
                for (int i = 1; i < cbLoai_kk.Items.Count; i++)
                    (cbLoai_kk.Items[i] as ExComboBoxDataItem).IsChecked = false;
            }
            else
                (cbLoai_kk.Items[0] as ExComboBoxDataItem).IsChecked = false;
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod1.Value == null || txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            txtTuNgay.Value = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod1.nValue, 1);
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == null || txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            txtDenNgay.Value = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear2.Value == null || txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
                txtYear2.Text = DateTime.Now.Year.ToString();
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
