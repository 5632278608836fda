/*
 * Filter window for a tax listing report. The user picks a year, a range of periods, a unit code,
 * tax codes and report options. On OK, after validation, these become report header values in
 * StartUp.dtInfo, a SQL condition and arguments for StartUp.CallGridGLTHUEBK2A. The year and
 * period LostFocus handlers keep the from and to date boxes in line with the chosen months; the
 * year handler also runs both period handlers. F11 in the tax-code box opens FrmMATCTHUE to tick
 * codes.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;
using SmReport4;
using Glthuebk3TT28;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace glthuebk2TT119
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK2A.xaml
    /// </summary>
    public partial class FrmGLTHUEBK2A : FormFilter
    {
        public FrmGLTHUEBK2A()
        {
            InitializeComponent();
            cbNhom_ct.SelectedItem = excbchon;
            // Starts from the tax codes held in StartUp.ds_ma_thue.
            txtma_thue.Text = StartUp.ds_ma_thue;
        }


        /// <summary>
        /// Passed to CallGridGLTHUEBK2A on every OK; nothing in this window changes it.
        /// </summary>
        public bool isFirstLoad = true;
        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Calling the year handler with null arguments checks the year and both periods and
            // fills the date boxes before the user edits anything.
            txtYear2_LostFocus(null, null);
            // Focus is queued at Background priority, so it runs after the queued loading work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtYear2.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            GridSearch.tableList = StartUp.tableList;

        }
        /// <summary>
        /// Stops at the first failed check, shows its message and focuses the field. The checks run
        /// in order: from date, to date, from after to, then unit code.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtTuNgay.Value.ToString()))
            {
                ExMessageBox.Show(2585, "Chưa vào từ ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            else if (!txtTuNgay.IsValueValid)
            {
                ExMessageBox.Show(2590, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(txtDenNgay.Value.ToString()))
            {
                ExMessageBox.Show(2595, "Chưa vào đến ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            else if (!txtDenNgay.IsValueValid)
            {
                ExMessageBox.Show(2600, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            if (txtTuNgay.Value.ToString() != "" && txtDenNgay.Value.ToString() != "")
            {
                // For example, a from date of 1 March with a to date of 28 February fails here.
                if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
                {
                    ExMessageBox.Show(2610, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTuNgay.Focus();
                    return false;
                }
            }
            // An empty unit code passes; only a non-empty one must pass CheckLostFocus.
            if (txtMaDVCS.Text != "" && txtMaDVCS.CheckLostFocus() == false)
            {
                ExMessageBox.Show(5610, "Mã ĐVCS không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.Focus();
                return false;
            }
            return true;
        }
        public string GetCondition()
        {
            // Starting with " and 1=1 " lets every later part be appended with a leading " and ".
            string filter = " and 1=1 ";
            // Quotes are doubled and '%' is appended, giving a prefix match: A'B becomes like
            // 'A''B%'.
            if (!string.IsNullOrEmpty(txtMaDVCS.Text)) filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            GridSearch._GenerateSQLString();
            // Only the first element produced by the grid search is added.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) filter = filter + " and " + GridSearch.arrStrFilter[0];
            }

            if (string.IsNullOrEmpty(txtma_thue.Text.Trim().ToString())) return filter;
            else
            {
                // "T1, T2" becomes "T1',' T2", then "T1','T2" once spaces are removed, giving "
                // and ma_thue in ('T1','T2')".
                string ma_thue = txtma_thue.Text.Trim().ToString().Replace("'", "''").Replace(",", "','");
                ma_thue = ma_thue.Replace(" ", "");
                filter += " and ma_thue in ('" + ma_thue + "')";
                return filter;
            }
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    // Company settings for the chosen unit; only M_MA_THUE from them is used
                    // below.
                    ComInfo reginfo = DalnoLio.Sys.RegInfo.LoadReginfo(txtMaDVCS.Text.Trim());


                    string filter = GetCondition();
                    // Header dates come from the year and periods, not from the date boxes:
                    // periods 1 to 3 give the 1st of January through 31 March of that year.
                    StartUp.dtInfo.Rows[0]["StartDate"] = new DateTime((int)txtYear2.nValue, (int)txtPeriod1.nValue, 1);
                    StartUp.dtInfo.Rows[0]["EndDate"] = new DateTime((int)txtYear2.nValue, (int)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
                    StartUp.dtInfo.Rows[0]["M_MA_THUE"] = reginfo.M_MA_THUE;
                    StartUp.dtInfo.Rows[0]["M_MA_NT0"] = StartupBase.M_MA_NT0;

                    // Hidden rather than closed, so this window object and its values stay alive
                    // during the report call.
                    Hide();
                    var ds_MaLoaiKK = cbLoai_kk.GetListValue();
                    // An empty list, or one that contains "*", collapses to "*": "01,*" becomes
                    // "*".
                    if (ds_MaLoaiKK == "" || ds_MaLoaiKK.Split(',').Contains("*")) ds_MaLoaiKK = "*";

                    // Unlike the header dates above, the date range passed here is the date box
                    // values as they stand.
                    StartUp.CallGridGLTHUEBK2A(isFirstLoad, txtTuNgay.Value, txtDenNgay.Value, int.Parse(cbNhom_ct.Value.ToString()), filter, Convert.ToInt16(cbmau_bc.Value), ds_MaLoaiKK);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void cbLoai_kk_OnValueChanged(object sender, RoutedEventArgs e)
        {
            // The box tagged "0" clears every item from index 1 on; any other box clears item 0,
            // so the two kinds of choice exclude each other.
            if ((sender as CheckBox).Tag.ToString() == "0")
            {
                for (int i = 1; i < cbLoai_kk.Items.Count; i++)
                {
                    ExComboBoxDataItem simItem = cbLoai_kk.Items[i] as ExComboBoxDataItem;
                    simItem.IsChecked = false;
                }
            }
            else
            {
                ExComboBoxDataItem simItem = cbLoai_kk.Items[0] as ExComboBoxDataItem;
                simItem.IsChecked = false;
            }
        }

        void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtma_thue_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F11)
            {
                // Current codes are passed in to be pre-ticked; the text is replaced only if the
                // picker was closed with OK.
                FrmMATCTHUE frmMATCTHUE = new FrmMATCTHUE(txtma_thue.Text.Trim().ToString());
                frmMATCTHUE.ShowDialog();
                if (frmMATCTHUE.isOk == true) txtma_thue.Text = frmMATCTHUE.strMatc;
            }
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty, zero or out-of-range month is replaced by the current month, then the from
            // date is set to day 1 of it.
            if (txtPeriod1.Value == null || txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }
            txtTuNgay.Value = new DateTime((int)txtYear2.nValue, (int)txtPeriod1.nValue, 1);
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == null || txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12) txtPeriod2.Text = DateTime.Now.Month.ToString();
            // Last day of the month is the first of the next month minus one day; period 2 gives
            // 28 or 29 February depending on the year.
            txtDenNgay.Value = new DateTime((int)txtYear2.nValue, (int)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {

            // A year outside 1900 to 2078 is replaced by the current year; both period handlers
            // then run again so the dates follow the year.
            if (txtYear2.Value == null || txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = DateTime.Now.Year.ToString();
            }
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
