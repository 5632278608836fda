/*
 * Shows a filter dialog that collects a month, a year and a unit code, and turns them into the SQL
 * fragment StartUp.preFilter that StartUp.Run later appends to its query. When focus leaves the
 * month or year editor, ShowDay fills txtBlockPeriod with the start of that period. The OK handler
 * adds the period clauses only when txtBlockPeriod holds a value. A successful OK clears isClose
 * and hides the window; any other way of closing leaves isClose true, and the caller treats that
 * as a cancel.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Threading;
using DalnoLio;
using SmReport4;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace Gldmpbdk
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : FormFilter
    {
        /// <summary>
        /// Stays true unless OK passes every check, so Run can tell after ShowDialog whether to go
        /// on loading data.
        /// </summary>
        public bool isClose = true;
        public StartFrm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered under the name "ReadOnlyMaDVCS" with Window as owner and a default of true;
        /// MaDVCS is its wrapper property.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty = DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));

        public bool MaDVCS
        {
            get { return (bool)this.GetValue(MaDVCSProperty); }
            set { this.SetValue(MaDVCSProperty, value); }
        }

        
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMonth.Focus();
            txtma_dvcs.SearchInit();
            // Uses the "ten_dvcs" column when M_LAN is "V" and "ten_dvcs2" otherwise, so the label
            // follows the UI language.
            if (txtma_dvcs.RowResult != null) lbTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var thang = Sys.Data.ToInt(txtMonth.Value);
            var nam = Sys.Data.ToInt(TxtYear.Value);
            // Checks run in order year, month, unit, and the first failure focuses its own field
            // and stops; the year must lie in 1900–2070 inclusive.
            if (nam < 1900 || nam > 2070)
            {
                ExMessageBox.Show(110,"Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtYear.Focus();
            }
            else if (thang < 1 || thang > 12)
            {
                ExMessageBox.Show(3001, "Hiệu lực từ kỳ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMonth.Focus();
            }
            else if (!txtma_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(302,"Chưa vào mã đơn vị cơ sở!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_dvcs.SetFocus();
            }
            else
            {
                // Reset on every OK so clauses from an earlier attempt never pile up; the leading
                // 1=1 lets each later clause start with AND.
                StartUp.preFilter = " 1=1 ";
                // Prefix match with single quotes doubled, so unit A1 yields " 1=1  AND ma_dvcs
                // like 'A1%'".
                if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim())) StartUp.preFilter += " AND ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";

                DateTime to = txtBlockPeriod.dValue;
                // txtBlockPeriod is set by ShowDay, so the period clauses depend on the month and
                // year editors having lost focus with valid values.
                if (txtBlockPeriod.Value != null && txtBlockPeriod.Value != System.DBNull.Value)
                {
                    // Periods are compared as year*12+month: 2023 month 5 gives 24281, and a row
                    // is kept when its start period is at or before that number and its end period
                    // is at or after it.
                    StartUp.preFilter += " and nam_bd * 12 + ky_bd <= " + string.Format("{0} * 12 + {1}", nam, thang);
                    StartUp.preFilter += " and nam_kt * 12 + ky_kt >= " + string.Format("{0} * 12 + {1}", nam, thang);
                }

                isClose = false;
                // Hide ends the modal ShowDialog while keeping the controls alive, so Run can
                // still read the month, year and unit from them.
                this.Hide();
            }
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_dvcs.RowResult != null) lbTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            else lbTenDVCS.Text = "";
        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Background priority delays the select-all until focus handling has finished, so the
            // editor's own caret placement does not undo the selection.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                XamMaskedEditor t = sender as XamMaskedEditor;
                t.SelectionStart = 0;
                t.SelectionLength = t.Text.Length + 1;
            }));
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var s = sender as XamMaskedEditor;
            if (s.Value == null)
                return;

            // A value of "0" does not refresh the period date.
            if (!s.Value.ToString().Equals("0"))
                ShowDay();
        }
        private void ShowDay()
        {
            // Both fields must be non-blank before a date is built.
            if (TxtYear.Text.Trim() == "" || txtMonth.Text.Trim() == "") return;
            // A parse failure or an invalid period is swallowed, leaving txtBlockPeriod unchanged.
            try
            {
                int nam = Convert.ToInt32(TxtYear.Text);
                int thang = Convert.ToInt32(txtMonth.Text);
                DateTime ngay1 = NgayTC.StartOfPeriod(nam, thang);
                txtBlockPeriod.Value = ngay1;
            }
            catch (Exception)
            { }
        }

    }
}
