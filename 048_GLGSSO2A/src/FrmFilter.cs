/*
 * Collects report filter settings: a year and period pair for each end of a range, two dates, the
 * text bounds txtTu_so_CTGS and txtDen_so_CTGS, txtMaDVCS and a report template choice. While the
 * user edits, each year/period pair is shown beside it as a start-to-end date string built by
 * strText. On OK, CheckValid runs first. If it passes, both periods are stored as system
 * variables, the dialog hides, and the dates and trimmed texts go to StartUp.QueryData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

using JalroTra;
using SmErrorLib;
using System.Data.SqlClient;
using LorlaNor;


namespace GLGSSO2A
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter
    {
        /// <summary>
        /// Set to the current calendar year on load and used only to seed both year boxes.
        /// </summary>
        int NowYear;
        /// <summary>
        /// Public so the caller can read the chosen dates after OK. Both are filled from the date
        /// boxes just before the query runs.
        /// </summary>
        public DateTime ngay_ct1;
        public DateTime ngay_ct2;
        public FrmFilter()
        {
            // BindingSysObj and DisplayLanguage are assigned after InitializeComponent, so the
            // controls already exist when the base form receives them.
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Both year boxes default to today's year, while the periods come from
            // StartUp.M_THANG1/M_THANG2, the same values OK later writes back through SetSysvar.
            NowYear = DateTime.Now.Year;
            txtYear1.Value = NowYear;
            txtYear2.Value = NowYear;
            txtPeriod1.Value = StartUp.M_THANG1;
            txtPeriod2.Value = StartUp.M_THANG2;
            txtPeriod11.Text = strText(txtYear1.Value, txtPeriod1.Value);
            txtPeriod21.Text = strText(txtYear2.Value, txtPeriod2.Value);
            // GridSearch needs the system object and table list before the user can search from
            // it.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            this.txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The periods are saved before the query runs, so they persist even if QueryData
                // fails.
                BindingSysObj.SetSysvar("M_THANG1", txtPeriod1.Value);
                BindingSysObj.SetSysvar("M_THANG2", txtPeriod2.Value);
                // Convert.ToInt16 throws OverflowException for values beyond the Int16 range
                // (above 32767).
                int nyear1 = Convert.ToInt16(txtYear1.Value);
                int nyear2 = Convert.ToInt16(txtYear2.Value);
                int nperiod1 = Convert.ToInt16(txtPeriod1.Value);
                int nperiod2 = Convert.ToInt16(txtPeriod2.Value);
                this.Hide();
                ngay_ct1 = this.txtngay_ct1.dValue; ngay_ct2 = this.txtngay_ct2.dValue;
                // Convert.ToByte throws when the template value is outside 0 to 255.
                StartUp.ReportKindStyle = Convert.ToByte(this.cbmau_bc.Value);
                StartUp.QueryData(true, ngay_ct1, ngay_ct2,
                     txtTu_so_CTGS.Text.Trim(), txtDen_so_CTGS.Text.Trim(), txtMaDVCS.Text.Trim()
                    , this.cbmau_bc.SelectedIndex);
            }
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocusWithin keeps the label from being rebuilt while focus is still inside the
            // period box itself.
            if (!txtPeriod1.IsFocusWithin)
            {
                // A zero in either box clears the label instead of asking NgayTC for the dates of
                // period 0.
                if (Convert.ToString(txtPeriod1.Value) == "0" || Convert.ToString(txtYear1.Value) == "0")
                    txtPeriod11.Text = "";
                else txtPeriod11.Text = strText(txtYear1.Value, txtPeriod1.Value);
            }
        }

        /// <summary>
        /// Builds the date-range label. With year 2024 and period 3, it joins
        /// NgayTC.StartOfPeriod(2024, 3) and NgayTC.EndOfPeriod(2024, 3) as short dates with "
        /// -&gt; " between them.
        /// </summary>
        private string strText(Object year, Object month)
        {
            string result = "";
            // Convert.ToString turns a null value into an empty string, so an unset box shows the
            // dash placeholder.
            if (Convert.ToString(month) == "" || Convert.ToString(year) == "")
                result = " - -  ->  - - ";
            else
            {
                DateTime dstart = NgayTC.StartOfPeriod(Convert.ToInt32(year), Convert.ToInt32(month));
                DateTime dend = NgayTC.EndOfPeriod(Convert.ToInt32(year), Convert.ToInt32(month));
                result = dstart.ToShortDateString() + " -> " + dend.ToShortDateString();
            }
            return result;
        }
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtPeriod2.IsFocusWithin)
            {
                if (Convert.ToString(txtPeriod2.Value) == "0" || Convert.ToString(txtYear2.Value) == "0")
                    txtPeriod21.Text = "";
                else txtPeriod21.Text = strText(txtYear2.Value, txtPeriod2.Value);
            }
        }

        /// <summary>
        /// Returns false when either period is zero. It shows one message and moves focus to the
        /// first failing box, and the check flag stops the second message from also appearing.
        /// </summary>
        private bool CheckValid()
        {
            bool check = true;
            int yearnow = NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int periodnow = NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);
            int nyear1 = Convert.ToInt16(txtYear1.Value);
            int nperiod1 = Convert.ToInt16(txtPeriod1.Value);
            if (nperiod1 == 0 && check)
            {
                ExMessageBox.Show(1205, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                this.txtPeriod1.Focus();
            }
            int nyear2 = Convert.ToInt16(txtYear2.Value);
            int nperiod2 = Convert.ToInt16(txtPeriod2.Value);
            if (nperiod2 == 0 && check)
            {
                ExMessageBox.Show(1225, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                this.txtPeriod2.Focus();
            }
            return check;
        }

        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtYear1.IsFocusWithin)
            {
                if (Convert.ToString(txtPeriod1.Value) == "0" || Convert.ToString(txtYear1.Value) == "0")
                    txtPeriod11.Text = "";
                else txtPeriod11.Text = strText(txtYear1.Value, txtPeriod1.Value);
            }
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtYear2.IsFocusWithin)
            {
                if (Convert.ToString(txtPeriod2.Value) == "0" || Convert.ToString(txtYear2.Value) == "0")
                    txtPeriod21.Text = "";
                else txtPeriod21.Text = strText(txtYear2.Value, txtPeriod2.Value);
            }
        }

        private void txtYear1_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        private void txtPeriod1_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        /// <summary>
        /// Expects sender to be a NumericTextBox. Selecting all of its text on focus lets the user
        /// type over the old value.
        /// </summary>
        private void SelectAll(object sender)
        {
            NumericTextBox mNum = sender as NumericTextBox;
            mNum.SelectAll();
        }

        private void txtYear2_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        private void txtPeriod2_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        /// <summary>
        /// The handler has an empty body, so leaving txtMaDVCS has no effect.
        /// </summary>
        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
