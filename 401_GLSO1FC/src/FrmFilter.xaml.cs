/*
 * The report filter dialog. On load it fills its fields from StartUp's shared static state and
 * copies the from-date into the opening date. On OK it first validates the dates and keeps the
 * opening date no later than the from-date. It then stores the report type and opening date back
 * into StartUp, builds a "1=1 and ..." SQL condition from GridSearch, and hides itself. Finally it
 * passes everything to StartUp.CallReport. Several lost-focus and text-changed handlers keep
 * dependent fields consistent while the user edits.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace GLSO1FC
{
    public partial class FrmFilter
    {
        #region Public Member
        /// <summary>
        /// Passed unchanged as the first argument of StartUp.CallReport; nothing in this class
        /// changes it.
        /// </summary>
        public bool isFirstLoad = true; // lúc mới load form

        #endregion

        #region Public Properties

        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }

        /// <summary>
        /// Registered under the name "ReadOnlyMaDVCS" with Window as owner type, with a default of
        /// true. A XAML binding must use that registered name.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
            DependencyProperty.Register(
                "ReadOnlyMaDVCS",
                typeof(bool),
                typeof(Window),
                new PropertyMetadata(true));      
        #endregion

        public FrmFilter()
        {
            InitializeComponent();
        }

        #region Event
        /// <summary>
        /// The grid search needs StartUp.TableList before it can build a filter. The opening date
        /// starts equal to the from-date.
        /// </summary>
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            #region >>txtLoaibc.Text
            txtLoaibc.Text = StartUp.LoaiBC;
            #endregion
            #region >> txttk.Text, tblten_tk.Text
            // The account name is looked up only when an account is already filled in. M_LAN "V"
            // shows ten_tk, and any other language shows ten_tk2.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
            }
            #endregion
            #region >>GridSearch
            GridSearch.tableList = StartUp.TableList;
            #endregion
            #region >>  txtngay_ms.dValue
            txtngay_ms.dValue = txtngay_ct1.dValue;
            #endregion
            #region >> txtngay_ct1.Focus();
            txtngay_ct1.Focus();

            #endregion
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty report-type field falls back to "0".
            if (string.IsNullOrEmpty(txtLoaibc.Text)) txtLoaibc.Value = "0";
        }

        /// <summary>
        /// Returns "1=1" when the grid gives no condition, or "1=1 and &lt;condition&gt;" using
        /// only the first entry of arrStrFilter.
        /// </summary>
        public string getfilter()
        {
            GridSearch._GenerateSQLString();
            string sFilter = "1=1";
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) sFilter += " and " + GridSearch.arrStrFilter[0];
            return sFilter;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            #region Check Validation
            // Nothing below runs unless every date check passes; CheckValid has already shown the
            // message.
            if (CheckValid())
            {
                #region >>txtngay_ms.Text
                // The opening date may not be later than the from-date, so it is pulled back to
                // the from-date.
                if (txtngay_ms.dValue > txtngay_ct1.dValue) txtngay_ms.dValue = txtngay_ct1.dValue;
                #endregion
                #region kiem tra cac tham so cho store
                // The cbmau_bc value must be numeric text that fits a 16-bit integer.
                int iBy = Convert.ToInt16(cbmau_bc.Value.ToString());
                #endregion
                #region Object
                Hide();

                // The opening date is stored as dd-MM-yyyy text. An empty field leaves the
                // previous StartUp.ngay_mo_so in place.
                if (!string.IsNullOrEmpty(txtngay_ms.Text))
                    StartUp.ngay_mo_so = string.Format("{0:dd-MM-yyyy}", txtngay_ms.Value);

                StartUp.LoaiBC = txtLoaibc.Text.Trim();
                //sử dụng filter
                GridSearch._GenerateSQLString();
                string sFilter = "1=1";
                if (GridSearch.arrStrFilter != null)
                    if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) sFilter += " and " + GridSearch.arrStrFilter[0];

                string _parFilter = sFilter;
                string tkName = "", tkName2 = "";

                // The account lookup is refreshed from the current text. When nothing matches,
                // both names are passed as empty strings.
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    tkName = txttk.RowResult["ten_tk"].ToString();
                    tkName2 = txttk.RowResult["ten_tk2"].ToString();
                }               

                StartUp.CallReport(isFirstLoad, txttk.Text, txtMaDVCS.Text, tkName, tkName2, txtngay_ct1.Value, txtngay_ct2.Value, iBy,
                   0, txttk_sc.Text, txtBac_tk.Text, _parFilter);
                #endregion
            }
            #endregion
        }
        #endregion

        #region Control Event

        /// <summary>
        /// The checks run in order and stop at the first failure, because each one first tests
        /// valid. So at most one message is shown, and focus moves to the field at fault.
        /// </summary>
        private bool CheckValid()
        {
            bool valid = true;

            #region >>  txtngay_ct1.Value
            txtMaDVCS.SearchInit();
            if (valid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1885, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct1.Focus();
            }
            if (valid && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1890, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            #endregion
            #region >>  txtngay_ct2.Value
            if (valid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1900, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct2.Focus();
            }
            if (valid && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1905, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }

            #endregion

            #region >>  txtngay_ct1,txtngay_ct2.Value

            // The from-date must not be after the to-date; equal dates pass.
            if (valid && Convert.ToDateTime(txtngay_ct1.Value) > Convert.ToDateTime(txtngay_ct2.Value))
            {
                ExMessageBox.Show(1910, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            // The opening date is only checked for validity, so an empty opening date is not
            // rejected here.
            if (valid && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1910, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "",
                 MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ms.Focus();
                txtngay_ms.SelectAll();
            }


            #endregion
            return valid;
        }

        /// <summary>
        /// The name shown is cleared when the account lookup found no row.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null) tblten_tk.Text = "";
            else tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }      

        private void txttk_sc_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty txttk_sc becomes "0" when the field loses focus.
            if (txttk_sc.Text.Trim() == "") txttk_sc.Text = "0";
        }

        private void txtBac_tk_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // SelectAll is queued at ApplicationIdle priority so that it runs after focus handling
            // has finished, and that handling does not undo the selection.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                try
                {
                    if (txtBac_tk.IsInEditMode) txtBac_tk.SelectAll();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }));
        }

        private void txttk_sc_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The handler can fire before txtBac_tk has been created, so it exits early in that
            // case.
            if (txtBac_tk == null) return;

            // A value of "1" disables the level field and clears it; any other value enables it.
            txtBac_tk.IsEnabled = (sender as CustomTextBox).Text != "1";
            if (!txtBac_tk.IsEnabled) txtBac_tk.Text = "";
        }
        #endregion

        private void txtngay_ms_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the opening date field pulls a date later than the from-date back to it.
            if (txtngay_ms.dValue > txtngay_ct1.dValue) txtngay_ms.dValue = txtngay_ct1.dValue;
        }

        /// <summary>
        /// The same clamp as for the opening date runs when the from-date changes, so raising the
        /// opening date or lowering the from-date both keep the opening date no later than the
        /// from-date.
        /// </summary>
        private void txtngay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtngay_ms.dValue > txtngay_ct1.dValue) txtngay_ms.dValue = txtngay_ct1.dValue;
        }      
    }
}
