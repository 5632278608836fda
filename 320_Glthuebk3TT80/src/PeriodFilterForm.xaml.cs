/*
 * Filter dialog that takes a month range, a unit-code prefix and report options, then starts the
 * report. On OK, a focused auto-complete box first gets to run its own check. Next, validateInput
 * checks the years and months and GetCondition builds the SQL filter text. The dates then go into
 * row 0 of StartUp.dtInfo and into the Report properties, and StartUp.CallGridGlthuebk3TT80 is
 * called. The form hides itself before that call, and isFirstLoad decides whether a failure closes
 * it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using DalnoLio;
using static DalnoLio.Sys;
using System.Windows.Input;
using SmErrorLib;
using SmReport4;
namespace Glthuebk3TT80
{
    /// <summary>
    /// Interaction logic for PeriodFilterForm.xaml
    /// </summary>
    public partial class PeriodFilterForm : FormFilter
    {
        /// <summary>
        /// Passed to CallGridGlthuebk3TT80, and used in the catch block to close the hidden form
        /// when that first run fails.
        /// </summary>
        public bool isFirstLoad = true;
        public PeriodFilterForm()
        {
            InitializeComponent();
        }
        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is queued at Background priority so it runs after loading has finished.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtPeriod1.Focus();
            }), DispatcherPriority.Background);
            GridSearch.tableList = StartUp.tableList;
        }
        public bool validateInput()
        {
            // Convert.ToInt16 returns 0 for a null value, so an empty year fails the range check
            // below. Text that is not a number throws out of this method.
            int iYear1 = Convert.ToInt16(txtYear1.Value);
            if (iYear1 < 1900 || iYear1 > 2078)
            {
                ExMessageBox.Show(3925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus(); return false;
            }
            int iPeriod1 = Convert.ToInt16(txtPeriod1.Value);
            if (iPeriod1 == 0)
            {
                ExMessageBox.Show(4125,"Tháng từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus(); return false;
            }
            int iYear2 = Convert.ToInt16(txtYear2.Value);
            if (iYear2 < 1900 || iYear2 > 2078)
            {
                ExMessageBox.Show(4925,"Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus(); return false;
            }
            int iPeriod2 = Convert.ToInt16(txtPeriod2.Value);
            if (iPeriod2 == 0)
            {
                ExMessageBox.Show(4140,"Tháng từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus(); return false;
            }
            // Each year and month is turned into one month count so the two can be compared. For
            // example, 2023/12 gives 24288 and 2024/3 gives 24291, so that range passes, while the
            // reverse order is rejected.
            if (iYear2 * 12 + iPeriod2 < iYear1 * 12 + iPeriod1)
            {
                ExMessageBox.Show(4150, "Từ tháng phải nhỏ hơn hoặc bằng đến tháng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus(); return false;
            }

            return true;
        }
        public string GetCondition()
        {
            // The constant true clause lets every later part be appended with a leading " and ".
            string sFilter = " and 1=1 ";
            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
                sFilter += " and ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            // arrStrFilter is filled by this call, so it must run before element 0 is read.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    sFilter += " and " + GridSearch.arrStrFilter[0];
            return sFilter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // If a focused auto-complete box fails its own lost-focus check, the whole OK is
                // dropped.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    var autoControl = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (autoControl.ParentControl != null)
                    {
                        if (!autoControl.ParentControl.CheckLostFocus())
                            return;
                    } 
                }
                if (!validateInput()) return;
                string sFilter = GetCondition();
                // The range covers whole months: from the 1st of the start month to the last day
                // of the end month. For example, 2/2024 gives 1 Mar 2024 minus one day, which is
                // 29 Feb 2024.
                DateTime dbFrom = new DateTime((int)(txtYear1.nValue),
                    (int)(txtPeriod1.nValue), 1);
                DateTime dtTo = new DateTime((int)(txtYear2.nValue),
                    (int)(txtPeriod2.nValue), 1).AddMonths(1).AddDays(-1);
                var reg=RegInfo.LoadReginfo(txtMaDVCS.Text.Trim());


                // Downstream code reads the range, the tax code for the chosen unit and the base
                // currency from this single shared row.
                StartUp.dtInfo.Rows[0]["StartDate"] = dbFrom;
                StartUp.dtInfo.Rows[0]["EndDate"] = dtTo;
                StartUp.dtInfo.Rows[0]["M_MA_THUE"] = reg.M_MA_THUE;
                StartUp.dtInfo.Rows[0]["M_MA_NT0"] =StartupBase.M_MA_NT0;

                // The form is hidden rather than closed, so it still exists when the report runs
                // and can be shown again.
                Hide();
                Report.Properties["M_NAM1"] = txtYear1.Value;
                Report.Properties["M_NAM2"] = txtYear2.Value;
                Report.Properties["M_THANG1"] = (int)txtPeriod1.nValue;
                Report.Properties["M_THANG2"] = (int)txtPeriod2.nValue;
                string sloai_kk = cbLoai_kk.GetListValue();
                // If "*" is among the checked values, the whole list is replaced by "*" alone.
                if (sloai_kk.Split(',').Contains("*")) sloai_kk = "*";
                // The order option is sent as a one-based string, from SelectedIndex + 1.
                StartUp.CallGridGlthuebk3TT80(isFirstLoad,dbFrom, dtTo, int.Parse(cbNhom_ct.Value.ToString()), txtma_tc.Text.ToString().Trim(),
                    sFilter, System.Convert.ToInt16(cbmau_bc.Value.ToString()), (cbOrder.SelectedIndex + 1).ToString(), cbCt_mh.Value.ToString(),sloai_kk);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                // A failure on the first run while the form is already hidden closes it, so no
                // invisible window is left open.
                if (isFirstLoad && !IsVisible) Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

    

        private void txtma_tc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11)
            {
                // F11 opens FrmMATCTHUE with the current code and then overwrites the field with
                // its strMatc.
                var frm = new FrmMATCTHUE(txtma_tc.Text.Trim().ToString());
                frm.ShowDialog();
                txtma_tc.Text = frm.strMatc;
            }
        }

 
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        /// <summary>
        /// Keeps the item tagged "0" and the other items exclusive. Checking it unchecks all items
        /// from index 1 on, and checking any other item unchecks item 0.
        /// </summary>
        private void cbLoai_kk_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).Tag.ToString() == "0")
            {
                for (int i = 1; i < cbLoai_kk.Items.Count; i++)
                {
                    var itm = cbLoai_kk.Items[i] as ExComboBoxDataItem;
                    itm.IsChecked = false;
                }
            }
            else
            {
                var itm = cbLoai_kk.Items[0] as ExComboBoxDataItem;
                itm.IsChecked = false;
            }

        }
    }
}
