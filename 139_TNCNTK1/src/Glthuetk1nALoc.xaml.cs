using System;
using System.Data;
using System.Windows;
using JalroTra;

namespace TNCNTK1
{
    /// <summary>
    /// Filter window of the declaration: year, period range, supplementary number, unit and
    /// report form. OK hands the values to StartUp (nLanbosung, the bound dtFilter row).
    /// </summary>
    public partial class Glthuetk1nALoc : SmReport.FormFilter
    {
        bool bResult = false;

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtPeriod1.Value == DBNull.Value || txtPeriod1.nValue < 1 || txtPeriod1.nValue > 12)
            {
                ExMessageBox.Show(3125, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return;
            }
            if (txtPeriod2.Value == DBNull.Value || txtPeriod2.nValue < 1 || txtPeriod2.nValue > 12)
            {
                ExMessageBox.Show(3125, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return;
            }
            int ky1 = (int)txtPeriod1.nValue;
            int ky2 = (int)txtPeriod2.nValue;
            StartUp.nLanbosung = (int)txtLanBosung.nValue;
            BindingSysObj.SetSysvar("M_THANG1", ky1); BindingSysObj.SetSysvar("M_THANG2", ky2);
            bResult = true;
            this.Hide();
        }

        /// <summary>
        /// Returns true only when OK passed validation.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            SetDates();
        }

        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear1.Value == DBNull.Value || txtYear1.nValue < 1900 || txtYear1.nValue > 2078)
                txtYear1.Text = DateTime.Now.Year.ToString();
            SetDates();
        }

        private void txtPeriod_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value != DBNull.Value && txtPeriod1.Value != DBNull.Value && txtPeriod2.nValue < txtPeriod1.nValue)
                txtPeriod2.Value = txtPeriod1.nValue;
            SetDates();
        }

        /// <summary>
        /// Shows the first day of the start period and the last day of the end period.
        /// </summary>
        private void SetDates()
        {
            DataTable dt = this.DataContext as DataTable;
            if (dt == null || dt.Rows.Count == 0) return;
            try
            {
                int y1 = Convert.ToInt32(dt.Rows[0]["nam1"]);
                int ky1 = Convert.ToInt32(dt.Rows[0]["ky1"]);
                int ky2 = Convert.ToInt32(dt.Rows[0]["ky2"]);
                txtNgay_ct1.Value = new DateTime(y1, ky1, 1);
                txtNgay_ct2.Value = new DateTime(y1, ky2, DateTime.DaysInMonth(y1, ky2));
            }
            catch (Exception)
            {
            }
        }
    }
}
