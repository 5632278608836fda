using System;
using System.Data;
using System.Windows;
using JalroTra;

namespace Gldmkc
{
    /// <summary>
    /// Start window of the transfer list: the year (bound to the "nam" of the filter row) and
    /// whether the list is copied from the year before (chkCopy, read by StartUp for
    /// Gldmkc_load's @IsCopy). ShowDialog returns true after OK, false after Cancel or the X, as
    /// the family's Loc windows (254_Gltctm48's Gltctm48Loc).
    /// </summary>
    public partial class GldmkcLoc : Form
    {
        bool bResult = false;

        public GldmkcLoc()
        {
            InitializeComponent();
        }

        public new bool ShowDialog()
        {
            bResult = false;
            base.ShowDialog();
            return bResult;
        }

        private void FrmGldmkcLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear.Focus();
        }

        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            txtYear.SelectAll();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int year = Convert.ToInt32(txtYear.nValue);
            if (year < 1900 || year > 2070)
            {
                ExMessageBox.Show(110, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            // The bound cell is written back before the dialog closes.
            (DataContext as DataTable).Rows[0]["nam"] = year;
            bResult = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
