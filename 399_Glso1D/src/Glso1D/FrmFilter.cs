/*
 * Filter dialog that collects an account, a unit code, a document date range, an opening date, a
 * report template and a grouping option, then hands them to StartUp.CallReport. On load it
 * resolves any prefilled account to show its name, fills the unit code and copies the start date
 * into the opening date. Later edits to the start date are copied into the opening date when the
 * start-date box loses focus. OK runs CheckValid first, and the window is only hidden and the
 * report called when every check passes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;

namespace Glso1D
{
    public partial class FrmFilter : SmReport.FormFilter
    {
        #region Khai bao

        /// <summary>
        /// Registered under the name "ReadOnlyMaDVCS" with owner type Window and default true; the
        /// MaDVCS property reads and writes this value.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty = DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));
        /// <summary>
        /// Passed unchanged to StartUp.CallReport on every OK; nothing in this form changes it.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Set by any change to the start date and cleared when that box loses focus, so the
        /// opening date is overwritten only after an actual edit.
        /// </summary>
        private Boolean isvaluechanged = false;
        #endregion

        #region init
        public FrmFilter()
        {
            InitializeComponent();            
        }
        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }
        #endregion

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // tài khoản
            if (!String.IsNullOrEmpty(txttk.Text.Trim()))
            {
                // SearchInit resolves the prefilled account so RowResult can supply its name; if
                // no row is found the name label is left as it was.
                this.txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    // M_LAN "V" selects column ten_tk; any other language value selects ten_tk2.
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
                }
            }
            GridSearch.SysObj = StartupBase.SysObj;
            this.GridSearch.tableList = StartUp.TableList;
            this.txttk.IsFocus = true;

            DataTable SysDtb = StartupBase.SysObj.DmdvcsInfo;
            // Takes the unit code from the first row only; an empty table leaves the box
            // unchanged.
            if(SysDtb.Rows.Count > 0) txtMaDVCS.Text = SysDtb.Rows[0]["ma_dvcs"].ToString();

            // The opening date starts equal to the start date; later syncing happens in the
            // lost-focus handler.
            txtngay_ms.dValue = txtngay_ct1.dValue;
        }
        public string Ten_tk
        {
            get
            {
                string pTen_Tk = "";
                // Without a resolved row this falls back to the label text, so Ten_tk and Ten_tk2
                // can both return the same displayed name.
                if (txttk.RowResult != null)
                    pTen_Tk = txttk.RowResult["ten_tk"].ToString();
                else
                    pTen_Tk = tblten_tk.Text;
                return pTen_Tk;
            }
        }
        public string Ten_tk2
        {
            get
            {
                string pTen_Tk = "";
                if (txttk.RowResult != null)
                    pTen_Tk = txttk.RowResult["ten_tk2"].ToString();
                else
                    pTen_Tk = tblten_tk.Text;
                return pTen_Tk;
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Throws if the template value is null or not a whole number within Int16 range.
                int pMauBC = Convert.ToInt16(cbmau_bc.Value.ToString());                
                // The window is hidden, not closed, before the report is called.
                this.Hide();
                    StartUp.CallReport(isFirstLoad, txttk.Text, txtMaDVCS.Text, Ten_tk, Ten_tk2, txtngay_ct1.Value, txtngay_ct2.Value,
                                       txtngay_ms.Value, pMauBC, cbGop_tk.Text);
            }
        }

        /// <summary>
        /// Checks run in order, and each account and date check is skipped once one has failed, so
        /// only the first failure shows a message and takes focus. The opening-date check always
        /// runs first, and the unit-code check always runs last whatever happened before it.
        /// </summary>
        private Boolean CheckValid()
        {
            Boolean valid = true;
            if (!txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1013, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.txtngay_ms.Focus();
                this.txtngay_ms.SelectAll();
            }
            //tk
            if (valid && txttk.Text == "")
            {
                ExMessageBox.Show(1001, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.txttk.IsFocus = true;
            }
            if (valid && !this.txttk.CheckLostFocus())
            {
                ExMessageBox.Show(1002, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.txttk.IsFocus = true;
            }
            if (valid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1003, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtngay_ct1.Focus();
            }
            if (valid && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1004, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.txtngay_ct1.Focus();
                this.txtngay_ct1.SelectAll();
            }
            if (valid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1006, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtngay_ct2.Focus();
            }
            if (valid && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1007, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.txtngay_ct2.Focus();
                this.txtngay_ct2.SelectAll();
            }
            // The casts are reached only after both dates were checked as non-null and valid; a
            // start date later than the end date fails here.
            if (valid && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1008, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.txtngay_ct1.Focus();
                this.txtngay_ct1.SelectAll();
            }

            //dvcs
            if (!txtMaDVCS.CheckLostFocus())
            {
                // Không thể để trống đvct
                ExMessageBox.Show(4013, StartupBase.SysObj, "Mã đơn vị cơ sở không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                // This check is not gated by valid, so after an earlier failure a second message
                // can appear and focus moves to the unit code.
                valid = false;
                txtMaDVCS.Focus();
            }

            return valid;
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An unresolved account clears the name label, so Ten_tk then returns an empty string.
            if (txttk.RowResult == null)
            {
                tblten_tk.Text = "";
            }
            else
                tblten_tk.Text = StartupBase.M_LAN == "V" ? this.txttk.RowResult["ten_tk"].ToString() : this.txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (isvaluechanged)
            {
                txtngay_ms.dValue = txtngay_ct1.dValue;
            }
            isvaluechanged = false;
        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.isvaluechanged = true;
        }

        private void cbGop_tk_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied grouping box is reset to value "0" rather than being left blank.
            if (String.IsNullOrEmpty(cbGop_tk.Text))
                cbGop_tk.Value = "0";
        }



    }
}
