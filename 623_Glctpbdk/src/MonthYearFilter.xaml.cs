/*
 * Shows a modal dialog that collects a period and a year, checks them and writes them into the
 * report's properties. ShowDialog runs the base dialog and then returns bIsOK, which is set to
 * true only by the OK handler once the checks pass, just before the form hides. The focus handlers
 * select the text in a field when it is entered. Leaving a masked editor with a non-zero value
 * recomputes the period's start date into StartUp.Ngay_ct and txtBlockPeriod. On load, the unit
 * lookup is initialised and its name label is filled according to StartupBase.M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;
using Infragistics.Windows.Editors;
 
namespace Glctpbdk
{
    public partial class MonthYearFilter : FormFilter
    {
        /// <summary>
        /// Stays false unless the OK checks pass, so closing the dialog any other way makes
        /// ShowDialog return false.
        /// </summary>
        private bool bIsOK = false;
        public MonthYearFilter()
        {
            InitializeComponent();
        }
 
        public bool ShowDialog()
        {
            // Blocks until the form is hidden or closed; the Hide call after a successful OK is
            // what ends it with bIsOK true.
            base.ShowDialog();
            return bIsOK;
        }
         
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtMonth.Text.Trim() == "")
            {
                ExMessageBox.Show(3001, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMonth.Focus();
                txtMonth.SelectAll();
            }
            else if (TxtYear.Text.Trim() == "")
            {
                ExMessageBox.Show(3002, StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                TxtYear.Focus();
                TxtYear.SelectAll();
            }
            else
            {
                Int32 nYear = Convert.ToInt32(TxtYear.Text);
                Int32 nMonth = Convert.ToInt32(txtMonth.Text);
                // Only the period is range-checked here; for example, 13 is rejected and focus
                // returns to the period box with its text selected.
                if (nMonth <1 || nMonth>12)
                {
                    ExMessageBox.Show(3003, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtMonth.Focus();
                    txtMonth.SelectAll();
                }
                else
                {
                    Report.Properties["M_NAM"] = TxtYear.Text;
                    Report.Properties["M_KY"] = txtMonth.Text;
                    bIsOK = true;
                    Hide();
                }

            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtma_dvcs.SearchInit();
            // Called with null arguments to fill the name label for whatever value the lookup
            // starts with; the handler does not read its arguments.
            txtma_dvcs_PreviewLostFocus(null, null);
            txtMonth.Focus();
        }
        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as NumericTextBox;
            textBox.SelectAll();

        }
        private void txtMonth_GotFocus(object sender, RoutedEventArgs e)
        {
            txtMonth.SelectAll();
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_dvcs.RowResult != null)
            {
                // A language code of "V" shows ten_dvcs, and any other code shows ten_dvcs2.
                lbTenDVCS.Text = StartupBase.M_LAN == "V" ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            else
                lbTenDVCS.Text = "";
        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority, so the selection runs after pending higher-priority
            // dispatcher work such as the editor's own focus handling.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
           delegate
           {
               XamMaskedEditor txt = sender as XamMaskedEditor;
               txt.SelectionStart = 0;
               txt.SelectionLength = txt.Text.Length + 1;
           }
           ));
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        { if ((sender as XamMaskedEditor).Value == null) return;

            // A null value or a value of "0" skips recomputing the date.
            if (!((sender as XamMaskedEditor).Value).ToString().Equals("0"))
            {
                ShowDay();
            }

        }
        void ShowDay()
        {
            // Any exception from converting the text or from StartOfPeriod is caught and ignored,
            // which leaves Ngay_ct and txtBlockPeriod unchanged.
            try
            {
                Int32 year = Convert.ToInt32(TxtYear.Text);
                Int32 month = Convert.ToInt32(txtMonth.Text);
                DateTime day = NgayTC.StartOfPeriod(year, month);
                
                StartUp.Ngay_ct = day;
                txtBlockPeriod.Value = day;

            }
            catch (Exception)
            {

            }

        }
    }
}
