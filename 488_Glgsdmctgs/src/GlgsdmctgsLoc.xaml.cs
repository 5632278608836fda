using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

using JalroTra;

namespace Glgsdmctgs {
    
    
    /// <summary>
    /// GlgsdmctgsLoc
    /// </summary>
    public partial class GlgsdmctgsLoc : global::SmReport.FormFilter {

        /// <summary>
        /// Stays false unless OK passes validation, so any other way of closing reports a cancel.
        /// </summary>
        bool bResult = false;

        public GlgsdmctgsLoc()
        {
            InitializeComponent();
        }

        public string AdvanceFilter
        {
            get
            {
                // The SQL is regenerated on every read, so the value reflects the current grid
                // conditions.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                bResult = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: start date, then end date, then
        /// range. Each failure shows a different message code and focuses the field at fault.
        /// </summary>
        bool CheckValid()
        {
            bool isValid = true;

            if (isValid && (txtNgay_ct1.Value == null || txtNgay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(965, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtNgay_ct1.Focus();
            }
            if (isValid && !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(970, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtNgay_ct1.Focus();
            }

            DateTime fromDate = default(DateTime);
            if (isValid)
                fromDate = Convert.ToDateTime(txtNgay_ct1.Value);

            if (isValid && (txtNgay_ct2.Value == null || txtNgay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(980, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtNgay_ct2.Focus();
            }
            if (isValid && !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(985, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtNgay_ct2.Focus();
            }

            DateTime toDate = default(DateTime);
            if (isValid)
                toDate = Convert.ToDateTime(txtNgay_ct2.Value);

            // Equal dates are allowed, giving a one-day range.
            if (isValid && fromDate > toDate)
            {
                ExMessageBox.Show(995, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                isValid = false;
                txtNgay_ct1.Focus();
            }

            return isValid;
        }

        /// <summary>
        /// Hides the base method: it returns true only after a validated OK. Calls made through a
        /// FormFilter reference get the base version instead.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        void FrmGlgsdmctgsLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "Glgsdmctgs";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();

            // Background priority delays the unit lookup until loading and layout have finished.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_dvcs.SearchInit();
                if (txtMa_dvcs.RowResult != null)
                {
                    // When M_LAN is "V", ten_dvcs is shown; otherwise ten_dvcs2 is used.
                    if (StartupBase.M_LAN == "V")
                        txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                    else
                        txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
                }
            }), DispatcherPriority.Background);
        }

        void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    if (StartupBase.M_LAN == "V")
                        txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                    else
                        txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }
    }
}
