using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using SmReport;
using LorlaNor;

namespace glthuebk2TT156TT
{
    public partial class FrmGLTHUEBK2A : FormFilter
    {
        public bool isFirstLoad = true;
        
        public FrmGLTHUEBK2A()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {            
            // Runs the year handler first so the year is clamped before both periods and both
            // dates are derived from it.
            txtYear2_LostFocus(null, null);
            txtYear2.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;

            txtTaiKhoan.SearchInit();           
            if (txtTaiKhoan.RowResult != null) txtTen_tk.Text = StartupBase.M_LAN == "V" ? txtTaiKhoan.RowResult["ten_tk"].ToString() : txtTaiKhoan.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows its message, focuses that
        /// field and returns false.
        /// </summary>
        public bool validateInput()
        {            
            if (String.IsNullOrEmpty(txtTuNgay.Value.ToString()))
            {
                JalroTra.ExMessageBox.Show(2585, StartupBase.SysObj, "Chưa vào từ ngày!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            else if (!(txtTuNgay.IsValueValid))
            {
                JalroTra.ExMessageBox.Show(2590, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            else if (String.IsNullOrEmpty(txtDenNgay.Value.ToString()))
            {
                JalroTra.ExMessageBox.Show(2595, StartupBase.SysObj, "Chưa vào đến ngày!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            else if (!(txtDenNgay.IsValueValid))
            {
                JalroTra.ExMessageBox.Show(2600, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            else
            {
                if (txtTuNgay.Value.ToString() != "" && txtDenNgay.Value.ToString() != "")
                {
                    if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
                    {
                        JalroTra.ExMessageBox.Show(2610, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        txtTuNgay.Focus();
                        return false;
                    }
                }

                // The unit code is optional and is checked only when something was typed.
                if (txtMaDVCS.Text != "" && !txtMaDVCS.CheckLostFocus())
                {
                    JalroTra.ExMessageBox.Show(5610, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtMaDVCS.Focus();
                    return false;
                }
                return true;
            }
        }

        public string GetCondition()
        {
            // Starting with "1=1" lets every later clause begin with " and ".
            string Conditions = " and 1=1 ";
            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Prefix match with quotes doubled, so "01" also matches "011".
                Conditions = Conditions + " and ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }


            if (!String.IsNullOrEmpty(txtTaiKhoan.Text))
            {
                Conditions = Conditions + " and tk_thue_co like '" + txtTaiKhoan.Text.Replace("'", "''") + "%'";
            }



            #region Detail

            // Must run before arrStrFilter is read, and only its first entry is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    Conditions = Conditions + " and " + GridSearch.arrStrFilter[0];
                }
            }
            #endregion
            
            // With no tax codes there is no ma_thue clause at all.
            if (txtma_thue.Text.Trim() == "")
                return Conditions;
            // A comma list becomes a quoted IN list. For example, "A, B" becomes "A','B" once the
            // spaces are removed, giving in ('A','B').
            string temp = txtma_thue.Text.Trim().Replace("'", "''").Replace(",", "','");
            temp = temp.Replace(" ", "");
            Conditions = Conditions + " and ma_thue in ('" + temp + "')";
                        
            return Conditions;
        }

        #region "Convert Data To SQL"
        public String ConvertDataToSql(object value, Type ValueType)
        {
            string name = null;
            switch (ValueType.ToString())
            {
                case "System.String":
                    name = string.Format("'{0}'", ((string)value).Replace("'", "''"));
                    break;

                case "System.DateTime":
                    // Dates are sent as yyyyMMdd, for example 31 Jan 2024 becomes '20240131'.
                    name = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;

                default:
                    name = string.Format("'{0}'", value);
                    break;
            }
            return name;
        }        
        #endregion
        	
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {              
                if (validateInput())
                {                    
                    string Condition = GetCondition();
                    // StartDate and EndDate are rebuilt from the year and period boxes, while the
                    // grid call gets the date boxes. The two differ if the dates were typed
                    // directly.
                    StartUp.dtInfo.Rows[0]["StartDate"] = new DateTime(Int32.Parse(txtYear2.nValue.ToString()), Int32.Parse(txtPeriod1.nValue.ToString()), 1);
                    StartUp.dtInfo.Rows[0]["EndDate"] = new DateTime(Int32.Parse(txtYear2.nValue.ToString()), Int32.Parse(txtPeriod2.nValue.ToString()), 1).AddMonths(1).AddDays(-1);
                    StartUp.dtInfo.Rows[0]["M_MA_THUE"] = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                    StartUp.dtInfo.Rows[0]["M_MA_NT0"] = StartUp.M_ma_nt0;

                    // Hide keeps the window and its field values, unlike Cancel, which closes it.
                    this.Hide();
                    // gọi hàm show lên lưới ở đây
                    StartUp.CallGridGLTHUEBK2A(isFirstLoad, txtTuNgay.Value, txtDenNgay.Value, Int32.Parse(cbNhom_ct.Value.ToString()), Condition, Convert.ToInt16(cbmau_bc.Value));
                }
            }
            catch (Exception ex)
            {
                // Parse and grid errors are logged, not rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }       

        private void txtma_thue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11)
            {
                // F11 opens the tax code picker seeded with the current text. The box changes only
                // when the picker returns OK.
                Glthuebk3TT28.FrmMATCTHUE frm = new Glthuebk3TT28.FrmMATCTHUE(txtma_thue.Text.Trim().ToString());
                frm.ShowDialog();
                if (frm.isOk)
                    txtma_thue.Text = frm.strMatc;
            }
        }
        
        private void txtTaikhoan_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Language "V" shows ten_tk, and any other language shows ten_tk2.
            if (txtTaiKhoan.RowResult != null) txtTen_tk.Text = StartupBase.M_LAN == "V" ? txtTaiKhoan.RowResult["ten_tk"].ToString() : txtTaiKhoan.RowResult["ten_tk2"].ToString();
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // The null and DBNull checks come first so Convert never sees them. An empty or
            // out-of-range month falls back to the current month.
            if (txtPeriod1.Value == null || txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = System.DateTime.Now.Month.ToString();
            }
            txtTuNgay.Value = new DateTime(Int32.Parse(txtYear2.nValue.ToString()), Int32.Parse(txtPeriod1.nValue.ToString()), 1);

        }
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == null || txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = System.DateTime.Now.Month.ToString();
            }
            // Last day of the end month. For example, year 2024 and period 2 give 1 Mar minus one
            // day, which is 29 Feb 2024.
            txtDenNgay.Value = new DateTime(Int32.Parse(txtYear2.nValue.ToString()), Int32.Parse(txtPeriod2.nValue.ToString()), 1).AddMonths(1).AddDays(-1);
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // A year outside 1900 to 2078 falls back to the current year.
            if (txtYear2.Value == null || txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || System.Convert.ToInt32(txtYear2.Value) < 1900 || System.Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = System.DateTime.Now.Year.ToString();
            }
            // Both dates depend on the year, so a year change re-derives them.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
        
             
    }
}
