/*
 * A WPF filter dialog that collects a period and a year, checks them, and passes them to the
 * report through the shared SmReport.Report.Properties. The ShowDialog override blocks in the
 * modal loop and then returns the flag that only the OK handler sets. When the form loads, it
 * initializes the search box and fills its name label. When a masked editor loses focus holding a
 * non-zero value, the start of the chosen period is computed and both shown and stored in
 * StartUp.Ngay_ct.
 */
using JalroTra;
using Sm;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace PeriodFilterDialogs
{
    /// <summary>
    /// Interaction logic for glctkcloc.xaml
    /// </summary>
    public partial class PeriodFilterForm : SmReport.FormFilter
    {
        /// <summary>
        /// Only the OK handler sets this, after every check passes; closing the window any other
        /// way leaves it false.
        /// </summary>
        bool bIsOK; //decide answer OK to view data or Cancel
        public PeriodFilterForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Hides the base ShowDialog so that callers receive bIsOK instead of the window's own
        /// result.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }
        /// <summary>
        /// The checks run in order: empty period, empty year, then period range. A failure shows a
        /// message, refocuses that box with its text selected, and returns without storing
        /// anything. Example: month "13" passes the empty check but fails the 1–12 range.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtMonth.Text.Trim() == "")
            {
                ExMessageBox.Show(3001, StartUp.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtMonth.Focus();
                txtMonth.SelectAll();
                return;
            }
            if (TxtYear.Text.Trim() == "")
            {
                ExMessageBox.Show(3002, StartUp.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                TxtYear.Focus();
                TxtYear.SelectAll();
                return;
            }
            var iNam = Convert.ToInt32(TxtYear.Text);
            var iKy = Convert.ToInt32(txtMonth.Text);
            if (iKy < 1 || iKy > 12)
            {
                ExMessageBox.Show(3003, StartUp.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtMonth.Focus();
                txtMonth.SelectAll();
                return;
            }
            // Stores the raw text, not the parsed integers, for the report to read.
            SmReport.Report.Properties["M_NAM"] = TxtYear.Text;
            SmReport.Report.Properties["M_KY"] = txtMonth.Text;

            // Set before Hide so that the ShowDialog override returns true once the modal loop
            // ends.
            bIsOK = true;
            Hide();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtma_dvcs.SearchInit();
            // Called with null arguments, which the handler never reads, so the label matches the
            // initial search result.
            txtma_dvcs_PreviewLostFocus(null, null);
            txtMonth.Focus();
        }
        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }
        private void txtMonth_GotFocus(object sender, RoutedEventArgs e)
        {
            txtMonth.SelectAll();
        }
        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When StartUp.M_LAN equals "V", the label uses ten_dvcs; any other value uses
            // ten_dvcs2. With no row, the label is empty.
            if (txtma_dvcs.RowResult != null)
                lbTenDVCS.Text = (StartUp.M_LAN.Equals("V") ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString());
            else
                lbTenDVCS.Text = "";
        }
        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selection is queued at Background priority so it runs after higher-priority work
            // from the focus change.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    var txt = sender as Infragistics.Windows.Editors.XamMaskedEditor;
                    txt.SelectionStart = 0;
                    txt.SelectionLength = txt.Text.Length+1;
            }));
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // A null or "0" value skips recomputation and keeps the previously shown date.
            if ((sender as Infragistics.Windows.Editors.XamMaskedEditor).Value == null)
                return;
            if ((sender as Infragistics.Windows.Editors.XamMaskedEditor).Value.ToString().Equals("0"))
                return;
            ShowDay();
        }
        private void ShowDay()
        {
            // Any parse or StartOfPeriod exception is swallowed, leaving StartUp.Ngay_ct and the
            // displayed date unchanged.
            try
            {
                var iNam = Convert.ToInt32(TxtYear.Text);
                var iKy = Convert.ToInt32(txtMonth.Text);

                var v = LorlaNor.NgayTC.StartOfPeriod(iNam, iKy);
                
                StartUp.Ngay_ct = v;
                txtBlockPeriod.Value = v;
            }
            catch (Exception)
            {
            }
        }
    }
}
