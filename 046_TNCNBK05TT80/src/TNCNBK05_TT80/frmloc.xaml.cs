/*
 * A WPF filter dialog that collects a year, a first and last month, and several codes, then turns
 * them into a date range and passes everything to StartUp.CallGridReport. On load, the three
 * masked editors are bound to M_NAM_THANG, M_THANG1 and M_THANG2 on frmLoc, and the month
 * lost-focus handlers run once to fill defaults. The lost-focus handlers keep StartUp.tungay,
 * StartUp.denngay and the two date labels in step with the fields. OK validates the input, hides
 * the form, writes Report.Properties and StartUp.nLanbosung, and then calls the report.
 */
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using System;
using System.Windows;
using System.Windows.Data;

namespace TNCNBK05_TT80
{
    /// <summary>
    /// Interaction logic for frmloc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public FrmLoc()
        {
            // InitializeComponent must run first so the named controls exist before anything
            // touches them.
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        /// <summary>
        /// Passed unchanged as the first argument of StartUp.CallGridReport; no method here changes
        /// it.
        /// </summary>
        public bool isFirstLoad = true;

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch gets its system object and table list before any lookup field can use
            // them.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            Binding bi_M_NAM_THANG = new Binding();
            bi_M_NAM_THANG.Source = frmLoc;
            bi_M_NAM_THANG.Path = new System.Windows.PropertyPath("M_NAM_THANG");
            BindingOperations.SetBinding(this.txtNam, XamMaskedEditor.ValueProperty, bi_M_NAM_THANG);

            txtTuKy.IsReadOnly = false;
            txtDenKy.IsReadOnly = false;

            Binding bi_M_THANG1 = new Binding();
            bi_M_THANG1.Source = frmLoc;
            bi_M_THANG1.Path = new System.Windows.PropertyPath("M_THANG1");
            BindingOperations.SetBinding(this.txtTuKy, XamMaskedEditor.ValueProperty, bi_M_THANG1);

            Binding bi_M_THANG2 = new Binding();
            bi_M_THANG2.Source = frmLoc;
            bi_M_THANG2.Path = new System.Windows.PropertyPath("M_THANG2");
            BindingOperations.SetBinding(this.txtDenKy, XamMaskedEditor.ValueProperty, bi_M_THANG2);

            // The handlers ignore their arguments, so nulls are fine here. They fill a blank month
            // with the current month and a blank year with the current year, then set the date
            // labels.
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);
            txtNam.Focus();
        }

        /// <summary>
        /// Checks run in this order and stop at the first failure: start month not after end month,
        /// each month within 1 to 12, then year within 1900 to 2078 inclusive. For example, start 5
        /// and end 3 fails the first check, and the start field is focused and selected.
        /// Non-numeric month text makes int.Parse throw rather than return false.
        /// </summary>
        public bool validateInput()
        {
            if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
            {
                ExMessageBox.Show(770, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            if (int.Parse(txtTuKy.Text.Trim()) < 1 || int.Parse(txtTuKy.Text.Trim()) > 12)
            {
                ExMessageBox.Show(775, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            if (int.Parse(txtDenKy.Text.Trim()) < 1 || int.Parse(txtDenKy.Text.Trim()) > 12)
            {
                ExMessageBox.Show(780, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtDenKy.Focus();
                txtDenKy.SelectAll();
                return false;
            }
            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(785, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps a value in single quotes for SQL text. A string has each single quote doubled, so
        /// it's becomes 'it''s'. A DateTime is written as eight digits in year, month, day order.
        /// Any other type uses its string form. A null string value throws on Replace.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string kq = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    kq = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    kq = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    kq = string.Format("'{0}'", value);
                    break;
            }
            return kq;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    // Hide keeps the window object alive rather than closing it.
                    this.Hide();
                    DateTime t1, t2;
                    int thang1, thang2;
                    // t1 is the first day of the start month. t2 is the last day of the end month,
                    // taken from DaysInMonth. For month 2 of a leap year that is day 29, so the
                    // range covers whole months.
                    t1 = new DateTime(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()), 1);
                    t2 = new DateTime(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()), DateTime.DaysInMonth(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim())));
                    thang1 = int.Parse(txtTuKy.Text.Trim());
                    thang2 = int.Parse(txtDenKy.Text.Trim());
                    Report.Properties["M_NAM"] = txtNam.Value;
                    Report.Properties["M_THANG1"] = txtTuKy.Value;
                    Report.Properties["M_THANG2"] = txtDenKy.Value;
                    // The lookup's numeric value is cast to int for the static field.
                    StartUp.nLanbosung = (int)txtLanBosung.nValue;
                    // bool.Parse needs the combo value's text to be True or False in any case;
                    // anything else throws FormatException into the catch.
                    StartUp.CallGridReport
                        (isFirstLoad
                        , int.Parse(this.txtNam.Text.Trim())
                        , thang1
                        , thang2
                        , t1
                        , t2
                        , txtMa_ns.Text.Trim()
                        , txtMa_bpns.Text.Trim()
                        , txtMaDVCS.Text.Trim()
                        , bool.Parse(cbMau_bc.Value.ToString())
                        );
                }
            }
            catch (Exception exs)
            {
                // Every failure after validation lands here, including parse errors, and the form
                // may already be hidden by then.
                ErrorLog.CatchMessage(exs);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtNam.SelectAll();
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtTuKy.SelectAll();
        }

        /// <summary>
        /// Blank fields get current-month and current-year defaults. Only a month from 1 to 12
        /// updates StartUp.tungay and the label; other numbers leave the previous values.
        /// Non-numeric text throws, because nothing here catches it.
        /// </summary>
        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString()))
            {
                txtTuKy.Text = DateTime.Now.Month.ToString();
            }
            if (string.IsNullOrEmpty(txtNam.Text.Trim().ToString()))
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }
            if (int.Parse(txtTuKy.Text.Trim()) > 0 && int.Parse(txtTuKy.Text.Trim()) < 13)
            {
                DateTime t1;
                t1 = new DateTime(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()), 1);
                StartUp.tungay = t1;
                lblTuKyDes.Text = t1.ToShortDateString();
            }
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtDenKy.SelectAll();
        }

        /// <summary>
        /// Unlike the start handler, this one does not default a blank year. It relies on the year
        /// already being filled, which the load and year handlers guarantee by calling the start
        /// handler first.
        /// </summary>
        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim().ToString()))
            {
                txtDenKy.Text = DateTime.Now.Month.ToString();
            }
            if (int.Parse(txtDenKy.Text.Trim()) > 0 && int.Parse(txtDenKy.Text.Trim()) < 13)
            {
                DateTime t2;
                // For end month 4, DaysInMonth gives 30, so denngay is the 30th of that month in
                // the chosen year.
                t2 = new DateTime(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()), DateTime.DaysInMonth(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim())));
                StartUp.denngay = t2;
                lblDenKyDes.Text = t2.ToShortDateString();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // A null, DBNull, zero or out-of-range year is replaced with the current year. The
            // range matches the one validateInput enforces.
            if (txtNam.Value == null || txtNam.Value == System.DBNull.Value || txtNam.Value.ToString() == "0" || Convert.ToInt32(txtNam.Value) < 1900 || Convert.ToInt32(txtNam.Value) > 2078)
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }

            // Both month handlers rerun so tungay, denngay and the labels follow the new year.
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);
        }

        private void txtMa_ns_LostFocus(object sender, RoutedEventArgs e)
        {
            // No selected row means no description, so the label is cleared.
            if (txtMa_ns.RowResult == null)
            {
                lblMa_nsDes.Text = "";
                return;
            }
            // M_LAN equal to V picks the ten_ns column; any other value picks ten_ns2.
            lblMa_nsDes.Text = StartupBase.M_LAN.Equals("V") ? txtMa_ns.RowResult["ten_ns"].ToString() : txtMa_ns.RowResult["ten_ns2"].ToString();
        }

        private void txtMa_bpns_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_bpns.RowResult == null)
            {
                lblMa_bpnsDes.Text = "";
                return;
            }
            // Same language switch as above, using the ten_bpns and ten_bpns2 columns.
            lblMa_bpnsDes.Text = StartupBase.M_LAN.Equals("V") ? txtMa_bpns.RowResult["ten_bpns"].ToString() : txtMa_bpns.RowResult["ten_bpns2"].ToString();
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtLanBosung.SelectAll();
        }

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank entry becomes 0 so the later nValue read has a number.
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
            {
                txtLanBosung.Text = "0";
            }
        }
    }
}
