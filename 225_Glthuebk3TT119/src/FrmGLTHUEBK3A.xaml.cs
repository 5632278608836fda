using System;
using System.Windows;
using System.Windows.Input;
using SmErrorLib;
using JalroTra;
using SmReport;

namespace Glthuebk3TT119
{
    /// <summary>
    /// Filter window of the TT119 sales-invoice register, in the pattern of the family's
    /// 069_Glthuebk4 FrmGLTHUEBK4: year and periods give the dates, OK hands them, the invoice
    /// form codes (txtma_tc, F11 picks them in Glthuebk4's FrmMATCTHUE), grouping, report form, order and condition to
    /// StartUp.CallGridGLTHUEBK3A; Ctrl+L shows it again with isFirstLoad false.
    /// </summary>
    public partial class FrmGLTHUEBK3A : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmGLTHUEBK3A()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear2_LostFocus(null, null);
            txtYear2.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
        }

        public bool validateInput()
        {
            if (Convert.ToString(txtTuNgay.Value) == "" || !txtTuNgay.IsValueValid)
            {
                ExMessageBox.Show(2685, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            if (Convert.ToString(txtDenNgay.Value) == "" || !txtDenNgay.IsValueValid)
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

        /// <summary>
        /// " and 1=1 " followed by the unit prefix and the detail filter, each as " and ...".
        /// </summary>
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
                if (validateInput())
                {
                    string condi = GetCondition();
                    StartUp.dtInfo.Rows[0]["StartDate"] = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod1.nValue, 1);
                    StartUp.dtInfo.Rows[0]["EndDate"] = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
                    StartUp.dtInfo.Rows[0]["M_MA_THUE"] = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                    StartUp.dtInfo.Rows[0]["M_MA_NT0"] = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                    this.Hide();
                    StartUp.CallGridGLTHUEBK3A(isFirstLoad, txtTuNgay.Value, txtDenNgay.Value, Int32.Parse(cbNhom_ct.Value.ToString()), txtma_tc.Text.Trim(), condi,
                        Convert.ToInt16(cbmau_bc.Value.ToString()), (cbOrder.SelectedIndex + 1).ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod1.Value == null || txtPeriod1.Value == DBNull.Value || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            txtTuNgay.Value = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod1.nValue, 1);
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == null || txtPeriod2.Value == DBNull.Value || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            txtDenNgay.Value = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear2.Value == null || txtYear2.Value == DBNull.Value || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
                txtYear2.Text = DateTime.Now.Year.ToString();
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }

        private void txtma_tc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11)
            {
                // Whatever the lookup leaves in strMatc replaces the text, even if the lookup is
                // closed without a pick.
                var frm = new Glthuebk4.FrmMATCTHUE(txtma_tc.Text.Trim().ToString());
                frm.ShowDialog();
                txtma_tc.Text = frm.strMatc;
            }
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
