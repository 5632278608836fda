/*
 * Filter window for the report: the user enters a year, a from/to period (month), optional codes
 * and a supplement number. On load it fills defaults, and for menu ids 60.04.36 and 60.04.37 it
 * fixes the periods to a whole year. Focus-loss handlers keep the date labels and name labels in
 * step with the fields. OK validates the input, turns the periods into first and last dates, hides
 * the window and passes everything to StartUp.CallGridReport.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;

namespace TNCNBK05_TT92
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the search control the shared system object and StartUp.tableList.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            txtNam.Text = DateTime.Now.Year.ToString();
            // Runs the focus-loss handlers directly, so empty periods get the current month and
            // the date labels show before any focus change.
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);
            txtNam.Focus();

            // These menu ids lock the range to 01–12; the handlers are rerun so the labels show
            // the first day of January and the last day of December of the entered year.
            if (StartupBase.Menu_Id == "60.04.36" || StartupBase.Menu_Id == "60.04.37")
            {
                txtTuKy.IsReadOnly = true;
                txtTuKy.Text = "01";
                txtDenKy.IsReadOnly = true;
                txtDenKy.Text = "12";
                txtTuKy_LostFocus(sender, e);
                txtDenKy_LostFocus(sender, e);
            }
            else
            {
                txtTuKy.IsReadOnly = false;
                txtDenKy.IsReadOnly = false;

                // Other menus leave the periods editable and bind their values to M_THANG1 and
                // M_THANG2 on frmLoc.
                Binding fromBinding = new Binding();
                fromBinding.Source = frmLoc;
                fromBinding.Path = new PropertyPath("M_THANG1");
                BindingOperations.SetBinding(txtTuKy, ValueEditor.ValueProperty, fromBinding);

                Binding toBinding = new Binding();
                toBinding.Source = frmLoc;
                toBinding.Path = new PropertyPath("M_THANG2");
                BindingOperations.SetBinding(txtDenKy, ValueEditor.ValueProperty, toBinding);
            }
        }

        /// <summary>
        /// Checks the order first, then each bound, then the year; the first failure shows its
        /// message, focuses the field and returns false. Non-numeric period text makes int.Parse
        /// throw, and the OK handler's catch logs it.
        /// </summary>
        public bool validateInput()
        {
            int fromPeriod = int.Parse(txtTuKy.Text.Trim());
            int toPeriod = int.Parse(txtDenKy.Text.Trim());

            if (fromPeriod > toPeriod)
            {
                ExMessageBox.Show(770, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            // E.g. from 0 to 5 passes the order test but stops here.
            if (fromPeriod < 1 || fromPeriod > 12)
            {
                ExMessageBox.Show(775, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            if (toPeriod < 1 || toPeriod > 12)
            {
                ExMessageBox.Show(780, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenKy.Focus();
                txtDenKy.SelectAll();
                return false;
            }

            // The year comes from the editor's Value and must lie in 1900–2078 inclusive.
            decimal year = Convert.ToDecimal(txtNam.Value);
            if (year < 1900 || year > 2078)
            {
                ExMessageBox.Show(785, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renders a value as a quoted SQL literal. Strings double their single quotes (O'Hara
        /// becomes 'O''Hara'), dates become 'yyyyMMdd', and other types put their default text
        /// inside quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            switch (ValueType.ToString())
            {
                case "System.String":
                    return string.Format("'{0}'", (value as string).Replace("'", "''"));
                case "System.DateTime":
                    return string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                default:
                    return string.Format("'{0}'", value);
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!validateInput())
                    return;

                // The window is hidden, not closed, before the report runs; if a later step
                // throws, it stays hidden after the error is logged.
                Hide();
                int year = int.Parse(txtNam.Text.ToString());
                int fromPeriod = int.Parse(txtTuKy.Text.Trim());
                int toPeriod = int.Parse(txtDenKy.Text.Trim());
                // E.g. year Y with periods 2 to 2 gives 1 February to 28 February, or to 29
                // February in a leap year, via DaysInMonth.
                DateTime fromDate = new DateTime(year, fromPeriod, 1);
                DateTime toDate = new DateTime(year, toPeriod, DateTime.DaysInMonth(year, toPeriod));

                StartUp.nLanbosung = (int)txtLanBosung.nValue;
                // The value of cbMau_bc must read True or False for bool.Parse; any other text
                // throws into the catch below.
                StartUp.CallGridReport(true, int.Parse(txtNam.Text.Trim()), fromPeriod, toPeriod, fromDate, toDate,
                    txtMa_ns.Text.Trim(), txtMa_bpns.Text.Trim(), txtMaDVCS.Text.Trim(),
                    bool.Parse(cbMau_bc.Value.ToString()));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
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
        /// A blank field means the current month. The label is updated only for periods 1–12 with a
        /// positive numeric year; otherwise it keeps its old text.
        /// </summary>
        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim()))
                txtTuKy.Text = DateTime.Now.Month.ToString();

            int period = int.Parse(txtTuKy.Text.Trim());
            int year;
            if (period > 0 && period < 13 && int.TryParse(txtNam.Text.Trim(), out year) && year > 0)
            {
                DateTime fromDate = new DateTime(year, period, 1);
                lblTuKyDes.Text = fromDate.ToShortDateString();
            }
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }

        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim()))
                txtDenKy.Text = DateTime.Now.Month.ToString();

            int period = int.Parse(txtDenKy.Text.Trim());
            int year;
            if (period > 0 && period < 13 && int.TryParse(txtNam.Text.Trim(), out year) && year > 0)
            {
                // Uses the last day of the period, so the label shows the end of the month.
                DateTime toDate = new DateTime(year, period, DateTime.DaysInMonth(year, period));
                lblDenKyDes.Text = toDate.ToShortDateString();
            }
        }

        /// <summary>
        /// A change of year refreshes both date labels.
        /// </summary>
        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);
        }

        private void txtMa_ns_LostFocus(object sender, RoutedEventArgs e)
        {
            // When no row was looked up the name is cleared; M_LAN V shows ten_ns, and any other
            // language shows ten_ns2.
            if (txtMa_ns.RowResult == null)
                lblMa_nsDes.Text = "";
            else
                lblMa_nsDes.Text = StartupBase.M_LAN.Equals("V")
                    ? txtMa_ns.RowResult["ten_ns"].ToString()
                    : txtMa_ns.RowResult["ten_ns2"].ToString();
        }

        private void txtMa_bpns_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same rule as the staff code, with ten_bpns and ten_bpns2.
            if (txtMa_bpns.RowResult == null)
                lblMa_bpnsDes.Text = "";
            else
                lblMa_bpnsDes.Text = StartupBase.M_LAN.Equals("V")
                    ? txtMa_bpns.RowResult["ten_bpns"].ToString()
                    : txtMa_bpns.RowResult["ten_bpns2"].ToString();
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank supplement number becomes 0, so the field never stays empty.
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim()))
                txtLanBosung.Text = "0";
        }
    }
}
