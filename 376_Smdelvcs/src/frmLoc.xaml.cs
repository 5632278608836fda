/*
 * Filter dialog that collects a start and end voucher date, a voucher code and a ma_dvcs prefix.
 * OK validates the dates, builds a filter clause, hides the form and hands the values to
 * StartUp.CallGridReport; isFirstLoad, which StartUp sets false on CTRL+L, decides whether that
 * call builds the browse or rebinds it. Lost-focus handlers show the name from each lookup's
 * result row, choosing the column by language.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;
using SmErrorLib;

namespace Smdelvcs
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// True only for the first OK; after that StartUp resets it so later queries reuse the open
        /// browse.
        /// </summary>
        public bool isFirstLoad = true;

        public string no_co = "*";
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtCTTuNgay.Focus();
            // Fills the unit name label once on load; the handler ignores its null arguments.
            txtMaDVCS_LostFocus(null, null);
        }

        #region INIT

        /// <summary>
        /// Checks in order that the start date is present and valid, the end date is present and
        /// valid, the start is not after the end, and the start year is within 1900..2078. The
        /// first failure shows its message, focuses the offending box and returns false.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtCTTuNgay.Text) || !txtCTTuNgay.IsValueValid)
            {
                ExMessageBox.Show(22, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(txtCTDenNgay.Text) || !txtCTDenNgay.IsValueValid)
            {
                ExMessageBox.Show(24, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                txtCTDenNgay.Focus();
                return false;
            }

            if ((DateTime)txtCTTuNgay.Value > (DateTime)txtCTDenNgay.Value)
            {
                ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                // The selection is queued on the dispatcher so it runs after the focus change is
                // processed.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtCTTuNgay.SelectAll();
                }));
                return false;
            }

            if (((DateTime)txtCTTuNgay.Value).Year < 1900 || ((DateTime)txtCTTuNgay.Value).Year > 2078)
            {
                ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }

            return true;
        }

        public string getCondition()
        {
            // Always returns the same true clause.
            string condition = " 1=1 ";
            return condition;
        }

        public string getFilter()
        {
            // Starts with ' AND 1=1 ' so later tests can always be appended with 'and'. Non-empty
            // ma_dvcs text adds a prefix LIKE with single quotes doubled, so A'B gives ma_dvcs
            // like 'A''B%'.
            string filter = " AND 1=1 ";

            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            return filter;
        }

        #endregion

        #region "Hàm cu tiện ích"

        /// <summary>
        /// Renders a value as a quoted SQL literal: strings get their quotes doubled, a DateTime
        /// becomes 'yyyyMMdd', and anything else is formatted by default inside quotes. A null
        /// string value throws.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string outvalue = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    outvalue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    outvalue = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    outvalue = string.Format("'{0}'", value);
                    break;
            }
            return outvalue;
        }

        #endregion

        #region "NSD"

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    string condition = getFilter();
                    // The form is hidden rather than closed so CTRL+L can show it again. On first
                    // load, CallGridReport blocks here until the browse closes.
                    Hide();
                    StartUp.CallGridReport(isFirstLoad, txtCTTuNgay.Value, txtCTDenNgay.Value, txtMa_ct.Text.Trim(), condition);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            // While the browse is open, the Closing handlers added on CTRL+L turn this close into
            // hiding.
            Close();
        }    

        /// <summary>
        /// Shows ten_ct or ten_ct2 from the lookup row by language; an empty code or no match
        /// clears the label.
        /// </summary>
        private void txtMaCT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_ct.Text))
            {
                if (txtMa_ct.RowResult != null)
                    lblTenCT.Text = StartupBase.M_LAN.Equals("V") ? txtMa_ct.RowResult["ten_ct"].ToString() : txtMa_ct.RowResult["ten_ct2"].ToString();
                else
                    lblTenCT.Text = "";
            }
            else
            {
                lblTenCT.Text = string.Empty;
            }
        }       

        /// <summary>
        /// The label is cleared first, then filled from ten_dvcs for language V or ten_dvcs2
        /// otherwise, when a lookup row exists.
        /// </summary>
        private void txtMaDVCS_LostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            lblTenDVCS.Text = "";
            if (StartupBase.M_LAN.Equals("V"))
            {
                if (txtMaDVCS.RowResult != null)
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
            }
            else {
                if (txtMaDVCS.RowResult != null)
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
        }
        #endregion
    }
}
