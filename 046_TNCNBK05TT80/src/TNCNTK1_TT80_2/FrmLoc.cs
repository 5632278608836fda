/*
 * Collects a year, a from-period and a to-period (months 1 to 12), an optional supplement number
 * and several codes, then starts the report. On load the year and period editors are bound to
 * properties of frmLoc, and the period focus handlers run once. That fills empty periods with the
 * current month and sets StartUp.tungay and StartUp.denngay to the first day of the from-month and
 * the last day of the to-month. Leaving any of these editors recomputes those dates. On OK,
 * validateInput gates the run, and the chosen values go into Report.Properties and StartUp before
 * StartUp.CallGridReport is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SmErrorLib;
using DalnoLio;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using SmLib4;
using Infragistics.Windows.DataPresenter;
using SmReport4;
using System.Data.OleDb;
using Microsoft.Win32;

namespace TNCNTK1_TT80_2
{
    /// <summary>
    /// FrmLoc.xaml the interaction logic
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Passed as-is to StartUp.CallGridReport; this form only reads it.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Shares StartUp's table list with GridSearch before any lookup is used.
            GridSearch.tableList = StartUp.tableList;
            txtNam.SetBinding(XamMaskedEditor.ValueProperty, new Binding("M_NAM_THANG") { Source = frmLoc });
            txtTuKy.IsReadOnly = txtDenKy.IsReadOnly = false;
            txtTuKy.SetBinding(XamMaskedEditor.ValueProperty, new Binding("M_THANG1") { Source = frmLoc });
            txtDenKy.SetBinding(XamMaskedEditor.ValueProperty, new Binding("M_THANG2") { Source = frmLoc });
            // Calling both handlers directly with null arguments fills empty periods and sets
            // StartUp.tungay and StartUp.denngay before the user edits anything; the handlers
            // ignore sender and e.
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);
            txtNam.Focus();


        }


        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message, focuses the
        /// editor and returns false. The from-period must not exceed the to-period, each period
        /// must be 1 to 12, and the year must be 1900 to 2078. Because the order check comes first,
        /// from 13 and to 5 reports the order error rather than the range error. Non-numeric period
        /// text makes int.Parse throw, and ConfirmGridView_OnOk catches and logs that.
        /// </summary>
        public bool validateInput()
        {
            if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
            {
                DalnoLio.ExMessageBox.Show(770, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            if (int.Parse(txtTuKy.Text.Trim()) < 1 || int.Parse(txtTuKy.Text.Trim()) > 12)
            {
                DalnoLio.ExMessageBox.Show(775, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            if (int.Parse(txtDenKy.Text.Trim()) < 1 || int.Parse(txtDenKy.Text.Trim()) > 12)
            {
                DalnoLio.ExMessageBox.Show(780, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtDenKy.Focus();
                txtDenKy.SelectAll();
                return false;
            }

            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                DalnoLio.ExMessageBox.Show(785, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus();
                return false;
            }

           

            return true;
        }

        /// <summary>
        /// Turns a value into a quoted SQL literal by its runtime type name. Strings get embedded
        /// single quotes doubled, so a'b becomes 'a''b'. A DateTime becomes 'yyyyMMdd', e.g.
        /// '20240315'. Anything else is written as its default text inside quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string result = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    result = string.Format("'{0}'", ((value as string).Replace("'", "''")));
                    break;
                case "System.DateTime":
                    result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = string.Format("'{0}'", value);
                    break;

            }
            return result;
        }

        /// <summary>
        /// Any exception from validation, parsing or report building goes to ErrorLog.CatchMessage
        /// instead of propagating.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            try
            {
                if (validateInput())
                {
                    // The form is hidden, not closed, before the report runs.
                    this.Hide();
                    // dfrom is day 1 of the from-month and dto is the last day of the to-month;
                    // year 2024 with periods 2 to 2 gives 2024-02-01 to 2024-02-29 through
                    // DaysInMonth.
                    DateTime dfrom = new DateTime(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()), 1);
                    DateTime dto = new DateTime(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()), DateTime.DaysInMonth(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim())));

                    int k1 = int.Parse(txtTuKy.Text.Trim());
                    int k2 = int.Parse(txtDenKy.Text.Trim());

                    Report.Properties["M_NAM"] = txtNam.Value;
                    Report.Properties["M_THANG1"] = txtTuKy.Value;
                    Report.Properties["M_THANG2"] = txtDenKy.Value;

                    // The cast to int drops any fraction; txtLanBosung_LostFocus turns an empty
                    // entry into 0.
                    StartUp.nLanbosung = (int)txtLanBosung.nValue;

                    // The last argument parses cbMau_bc's value text as a boolean, so that text
                    // must read True or False.
                    StartUp.CallGridReport(isFirstLoad, int.Parse(txtNam.Text.Trim()), k1, k2, dfrom, dto, txtMa_ns.Text.Trim(), txtMa_bpns.Text.Trim(), txtMaDVCS.Text.Trim(),bool.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception exx)
            {
                ErrorLog.CatchMessage(exx);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTuKy.SelectAll();
        }

        /// <summary>
        /// An empty from-period becomes the current month. Only a value from 1 to 12 sets
        /// StartUp.tungay to that month's first day in the entered year and shows it; out-of-range
        /// values leave the previous date in place.
        /// </summary>
        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString()))
            {
                txtTuKy.Text = DateTime.Now.Month.ToString();
            }
            if (int.Parse(txtTuKy.Text.Trim()) > 0 && int.Parse(txtTuKy.Text.Trim()) < 13)
            {
                DateTime dfrom = new DateTime(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()), 1);
                StartUp.tungay = dfrom;
                lblTuKyDes.Text = dfrom.ToShortDateString();
            }
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }


        /// <summary>
        /// Works like txtTuKy_LostFocus but for the end of the range: StartUp.denngay becomes the
        /// last day of the to-month, e.g. period 4 gives the 30th.
        /// </summary>
        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim().ToString()))
            {
                txtDenKy.Text = DateTime.Now.Month.ToString();
            }
            if (int.Parse(txtDenKy.Text.Trim()) > 0 && int.Parse(txtDenKy.Text.Trim()) < 13)
            {
                DateTime dto = new DateTime(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()), DateTime.DaysInMonth(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim())));
                StartUp.denngay = dto;
                lblDenKyDes.Text = dto.ToShortDateString();
            }
        }

        /// <summary>
        /// A missing, zero or out-of-range year (outside 1900 to 2078) is replaced by the current
        /// year. Both dates are then recomputed because they depend on the year.
        /// </summary>
        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((txtNam.Value == null || txtNam.Value == System.DBNull.Value || txtNam.Value.ToString() == "0") || Convert.ToInt32(txtNam.Value) < 1900 || Convert.ToInt32(txtNam.Value) > 2078) txtNam.Text = DateTime.Now.Year.ToString();
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);
        }

        /// <summary>
        /// Shows the lookup row's description, using ten_ns when StartupBase.M_LAN is V and ten_ns2
        /// otherwise; with no row the label is cleared.
        /// </summary>
        private void txtMa_ns_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_ns.RowResult == null)
            {
                lblMa_nsDes.Text = "";
            }
            else
                lblMa_nsDes.Text = StartupBase.M_LAN.Equals("V") ? txtMa_ns.RowResult["ten_ns"].ToString() : txtMa_ns.RowResult["ten_ns2"].ToString();
        }

        /// <summary>
        /// Same rule as txtMa_ns_LostFocus, with ten_bpns and ten_bpns2.
        /// </summary>
        private void txtMa_bpns_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_bpns.RowResult == null)
            {
                lblMa_bpnsDes.Text = "";
            }
            else
                lblMa_bpnsDes.Text = StartupBase.M_LAN.Equals("V") ? txtMa_bpns.RowResult["ten_bpns"].ToString() : txtMa_bpns.RowResult["ten_bpns2"].ToString();
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty supplement count becomes 0, so the later read of nValue has a number.
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString())) txtLanBosung.Text = "0";
        }
    }
}
