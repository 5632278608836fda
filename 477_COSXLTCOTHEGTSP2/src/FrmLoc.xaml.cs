/*
 * Filter dialog for a period report: the user picks a year, a period from 1 to 12 and an optional
 * code in txtMa_px, which is looked up through the grid search. Focus-loss handlers keep the year
 * in range, turn an empty period into 1 and show the period's date span. On OK the dialog checks
 * the period and hides itself. It then stores the chosen values as a one-row info table on StartUp
 * and passes the year, period, filter and layout choice to StartUp.CallGridVouchers, which later
 * closes it.
 */
#region namespace

using System;
using System.Windows;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.Editors;
using System.Windows.Input;
using System.Data;
using LorlaNor;
using SmErrorLib;
using BindingErrorTraceListener = DalnoLio.BindingErrorTraceListener;

#endregion namespace

namespace COSXLT.COTHE_GTSP2
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        #region Members

        /// <summary>
        /// Filled in Form_Loaded from the M_LAN option.
        /// </summary>
        private string M_LAN;

        #endregion Members

        /// <summary>
        /// Defaults the period and year boxes to today's month and year; any failure during setup
        /// is shown in a message box rather than thrown.
        /// </summary>
        public FrmLoc()
        {
            try
            {
                BindingErrorTraceListener.SetTrace();
                InitializeComponent();
                SysFunc.LoadIcon(this);
                BindingSysObj = StartupBase.SysObj;
                txtKy.Value = DateTime.Now.Date.Month;
                txtNam.Value = DateTime.Now.Date.Year;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            GridSearch.SysObj = StartupBase.SysObj;
            // Restricts the code lookup to this table.
            GridSearch.tableList = "cosxlt-cdspytcp";
            // Called with null arguments so the period date label is filled for the default period
            // as soon as the form appears.
            txtKy_LostFocus(null, null);
            txtNam.Focus();
        }

        public Boolean CheckValid()
        {
            // Accepts 1 to 12 inclusive; text that isn't a number makes Int32.Parse throw, and the
            // OK handler's catch logs it.
            if(Int32.Parse(txtKy.Text.ToString()) >= 1 && Int32.Parse(txtKy.Text.ToString()) <= 12)
            {
                return true;
            }
            // On failure the period box gets focus with its text selected, so the user can retype
            // it at once.
            ExMessageBox.Show(3155, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            txtKy.Focus();
            txtKy.SelectAll();
            return false;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CheckValid()) return;
                Boolean KindReport = true;
                // Combo value "1" gives KindReport false, which StartUp turns into layout 2; any
                // other value gives layout 1.
                if (cbMauBaoCao2.Value.ToString().Equals("1")) KindReport = false;
                string AdvFilter = GetAdvFilter();
                if(AdvFilter == null)
                {
                    AdvFilter = " 1=1 ";
                }
                // Hidden rather than closed: StartUp reads its boxes again on Ctrl+R and closes it
                // after the browse window returns.
                Hide();

                #region Create TableInfo

                // One-row table with the chosen year, period, code and both name forms; StartUp
                // appends a copy of it to each data set it loads.
                StartUp.tbInfo = new DataTable("tbInfo");
                StartUp.tbInfo.Columns.Add("year");
                StartUp.tbInfo.Columns.Add("month");
                StartUp.tbInfo.Columns.Add("ma_px");
                StartUp.tbInfo.Columns.Add("ten_px");
                StartUp.tbInfo.Columns.Add("ten_px2");
                // ten_px2 comes from the lookup row when one was matched, otherwise it is empty.
                string ten_px2 = txtMa_px.RowResult == null
                                     ? ""
                                     : txtMa_px.RowResult["ten_px2"].ToString();
                StartUp.tbInfo.Rows.Add(txtNam.Value, txtKy.Value ,txtMa_px.Text, lblTen_px.Text,ten_px2);
                #endregion

                StartUp.CallGridVouchers(true, txtNam.Value, txtKy.Value, AdvFilter, KindReport);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        public string GetAdvFilter()
        {
            // Starts from an always-true condition so clauses can be appended with AND. Example:
            // code AB'C gives " 1 = 1   AND ma_px LIKE 'AB''C'", with the quote doubled.
            string Filter = " 1 = 1 ";

            if (!string.IsNullOrEmpty(txtMa_px.Text))
            {
                Filter = Filter + "  AND ma_px LIKE '" + txtMa_px.Text.Replace("'", "''") + "'";
            }
            return Filter;
        }
        private void txtNamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        #region Validate data
        private void txtMa_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label shows ten_px when the language is V and ten_px2 otherwise; it is cleared
            // when the box is blank or no lookup row matched.
            if (!string.IsNullOrEmpty(txtMa_px.Text.Trim()) && txtMa_px.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTen_px.Text = txtMa_px.RowResult["ten_px"].ToString();
                }
                else
                {
                    lblTen_px.Text = txtMa_px.RowResult["ten_px2"].ToString();
                }
            }
            else lblTen_px.Text = "";
        }
        #endregion Validate data

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty or zero period becomes 1 before the label is built, so Convert.ToInt32
            // below gets a usable number.
            if (string.IsNullOrEmpty(txtKy.Text) || txtKy.Text.Equals("0"))
            {
                txtKy.Value = 1;
            }
            // The label reads "first date -> last date" of the period, both taken from NgayTC for
            // the current year and period.
            lblKyDes.Text = NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString() + " -> " + NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())).ToShortDateString();
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            int year;
            // Text that doesn't parse leaves year at 0, which falls outside 1900 to 2078 and
            // resets the box to the current year.
            Int32.TryParse(txtNam.Text.ToString(), out year);
            if (!(year >= 1900 && year <= 2078))
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }
        }
    }
}
