/*
 * Collects the filter for an account report: account, unit code, a date range, an opening-book
 * date, a report template and account-level options, then starts the report through
 * StartUp.CallReport. When the window loads, it copies the start date into the opening-book date
 * and fills in the name of any preset account. OK runs CheckValid first, then hides the window and
 * passes the values on. A flag set by txtngay_ct1_ValueChanged and read by
 * txtngay_ct1_PreviewLostKeyboardFocus copies a changed start date into the opening-book date.
 * Other handlers keep the account-name labels and the txtBac_tk editor in step with the account
 * and txttk_sc fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using JalroTra;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;

namespace GLGSSO4T
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Registered as "ReadOnlyMaDVCS" with owner type Window and a default of true; MaDVCS
        /// below reads and writes it.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty = DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        /// <summary>
        /// Passed unchanged as the first argument of StartUp.CallReport.
        /// </summary>
        public bool isFirstLoad = true;
        public bool MaDVCS
        {
            set
            {
                SetValue(MaDVCSProperty, value);
            }//end set
            get
            {
                return (bool)GetValue(MaDVCSProperty);
            }//end get
        }
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the opening-book date start out equal to the first filter date.
            M_NGAY_MS = M_NGAY_CT1;

            // A preset account code is looked up with SearchInit so its name shows at once. The
            // Vietnamese name (ten_tk) is used when M_LAN is "V", otherwise ten_tk2.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
                }
            }
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtngay_ct1.Focus();
        }

        /// <summary>
        /// Starts with " 1=1 " so that each filter can always be appended with " and ". Doubling
        /// single quotes keeps the typed text inside the SQL literal. The account filter is a
        /// prefix match: "111" gives " 1=1  and rtrim(ltrim(tk)) like '111%'". An empty field adds
        /// nothing.
        /// </summary>
        public string getCondition()
        {
            string strCondition = " 1=1 ";

            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
                strCondition += " and rtrim(ltrim(tk)) like '" + txttk.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                strCondition += " and rtrim(ltrim(ma_dvcs)) = '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "'";

            return strCondition;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Reads the selected report template as a 16-bit integer; a non-numeric value
                // makes Convert throw.
                int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
                this.Hide();

                // A blank opening-book date is passed on as an empty string.
                if (!string.IsNullOrEmpty(txtngay_ms.Text))
                    StartUp.ngay_mo_so = txtngay_ms.Text;
                else
                    StartUp.ngay_mo_so = "";

                StartUp.CallReport(isFirstLoad, txttk.Text, txtMaDVCS.Text, tblten_tk.Text, tblten_tk2.Text, txtngay_ct1.Value, txtngay_ct2.Value, mau_bc, 0, txttk_sc.Text, txtBac_tk.Text);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a message and
        /// puts focus on the field. Both dates must be present and valid, and the start date must
        /// not be after the end date. An empty opening-book date passes. A unit code passes when it
        /// is empty or when SearchInit finds a row whose trimmed ma_dvcs equals the trimmed text.
        /// </summary>
        private bool CheckValid()
        {
            bool Valid = true;

            if (Valid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1885, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                Valid = false;
                txtngay_ct1.Focus();
                return false;
            }
            if (Valid && txtngay_ct1.IsValueValid == false)
            {
                ExMessageBox.Show(1890, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                Valid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
                return false;
            }
            if (Valid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1900, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                Valid = false;
                txtngay_ct2.Focus();
                return false;
            }
            if (Valid && txtngay_ct2.IsValueValid == false)
            {
                ExMessageBox.Show(1905, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                Valid = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
                return false;
            }
            // Both dates are known to be non-null and valid at this point, so the casts to
            // DateTime are reached only after those checks.
            if (Valid && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1910, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                Valid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
                return false;
            }
            if (Valid && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1910, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!");
                Valid = false;
                txtngay_ms.Focus();
                txtngay_ms.SelectAll();
                return false;
            }
            if (Valid && !string.IsNullOrEmpty(txtngay_ms.Text) && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(17, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                Valid = false;
                txtngay_ms.Focus();
                txtngay_ms.SelectAll();
                return false;
            }
            // SearchInit refreshes RowResult from the current text, so the two checks below test
            // the latest lookup.
            txtMaDVCS.SearchInit();
            if (txtMaDVCS.RowResult != null)
            {
                if (txtMaDVCS.Text.Trim() != txtMaDVCS.RowResult["ma_dvcs"].ToString().Trim())
                {
                    ExMessageBox.Show(7, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!");
                    Valid = false;
                    txtMaDVCS.IsFocus = true;
                    return false;
                }
            }
            // Text that finds no lookup row is rejected, even though an empty code is allowed.
            if (txtMaDVCS.RowResult == null && txtMaDVCS.Text != "")
            {
                ExMessageBox.Show(8, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!");
                Valid = false;
                txtMaDVCS.IsFocus = true;
                return false;
            }
            return Valid;
        }

        /// <summary>
        /// With no lookup row both labels are cleared. Otherwise tblten_tk follows the interface
        /// language, and tblten_tk2 always holds the ten_tk2 name, which is also passed to the
        /// report.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null)
            {
                tblten_tk.Text = "";
                tblten_tk2.Text = "";
            }
            else
            {
                tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString(); ;
                tblten_tk2.Text = txttk.RowResult["ten_tk2"].ToString();
            }
        }

        private void txtngay_ms_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txttk_sc_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank level field falls back to "1".
            if (txttk_sc.Text.Trim() == "") txttk_sc.Text = "1";
        }

        private void txtBac_tk_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // SelectAll is queued at ApplicationIdle so it runs after the pending focus and input
            // work. Errors are shown in a message box instead of escaping the dispatcher callback.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                   new Action(
                                       () =>
                                       {
                                           try
                                           {
                                               if (txtBac_tk.IsInEditMode)
                                                   txtBac_tk.SelectAll();
                                           }
                                           catch (Exception xE)
                                           {
                                               MessageBox.Show(xE.Message);
                                           }
                                       }));

        }

        private void txttk_sc_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check covers the case where this handler runs before txtBac_tk has been
            // created. A value of "1" disables the level editor and clears it to DBNull; any other
            // value enables it.
            if (this.txtBac_tk != null)
                if (txttk_sc.Text == "1")
                {
                    txtBac_tk.IsEnabled = false;
                    txtBac_tk.Value = System.DBNull.Value;
                }
                else txtBac_tk.IsEnabled = true;
        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }

        /// <summary>
        /// Set by any change to the start date and cleared each time that field loses focus.
        /// Tabbing through without a change therefore leaves a hand-edited opening-book date alone.
        /// </summary>
        bool isvaluechanged = false;
        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (isvaluechanged)
            {
                txtngay_ms.dValue = txtngay_ct1.dValue;
            }
            isvaluechanged = false;
        }
    }
}
