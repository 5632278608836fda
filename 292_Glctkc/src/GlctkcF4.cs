/*
 * Confirmation dialog for a year and a range of periods read from the first row of the DataTable
 * set as its DataContext, plus a unit code and name. Leaving the first or last period box
 * recomputes that period's start or end date through NgayTC, and loading fills both dates and the
 * unit name. OK checks the periods and compares the start date with StartUp.M_NGAY_DONG_SO.
 * ShowDialog returns true only when all checks pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using Sm;
using SysLib;
using LorlaNor;
using SmErrorLib;
using SmReport;

namespace Glctkc
{
    /// <summary>
    /// Interaction logic for GlctkcF4.xaml
    /// </summary>
    public partial class GlctkcF4 : FormFilter
    {

        /// <summary>
        /// Used only to choose which locked-books message is shown; it changes no other check.
        /// </summary>
        bool isDelete = false;
        /// <summary>
        /// Stays false unless OK passes every check, so closing the window any other way makes
        /// ShowDialog return false.
        /// </summary>
        bool bIsOK = false;

        public GlctkcF4(bool isDelete)
        {
            InitializeComponent();
            this.isDelete = isDelete;
        }
        /// <summary>
        /// Declared with new rather than override, so a call through a FormFilter reference runs
        /// the base method and does not return this result.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();

            return bIsOK;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var dt = DataContext as DataTable;
            // The casts require int values in the first row's nam, ky1 and ky2 columns.
            int Year = (int)dt.Rows[0]["nam"];
            int Ky1 = (int)dt.Rows[0]["ky1"];
            int Ky2 = (int)dt.Rows[0]["ky2"];
            // A zero year leaves the dialog open with no message.
            if (Year == 0) return;
            // Zero stands for an empty period box; periods above 12 are rejected too.
            if (Ky1 == 0 || Ky2 == 0 || Ky1 > 12 || Ky2 > 12)
            {
                ExMessageBox.Show(305, StartupBase.SysObj, @"Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (Ky1 > Ky2)
            {
                ExMessageBox.Show(310, StartupBase.SysObj, @"Đến kỳ phải lớn hơn từ kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Since Ky1 <= Ky2, only the start date of the first period is compared with the
            // books' closing date; it is recomputed here so a year changed after Ky1 counts.
            txtKy1_LostFocus(txtKy1, null);
            if ((DateTime)txtNgay_ct1.Value < StartUp.M_NGAY_DONG_SO)
            {
                if(!isDelete)
                    ExMessageBox.Show(320, StartupBase.SysObj, @"Số liệu đã được khoá sổ không thể kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    ExMessageBox.Show(321, StartupBase.SysObj, @"Số liệu đã được khoá sổ không thể xóa kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Focus goes back to the first period, since its start date is the value that
                // failed.
                txtKy1.Focus();
                return;
            }

            bIsOK = true;
            this.Close();
        }

        /// <summary>
        /// Takes its values from the bound row, not from the sender, so it can be called with null.
        /// While any of year, Ky1 or Ky2 is 0 it returns early and the shown date keeps its last
        /// value, e.g. Ky1 = 3 with Ky2 = 0 leaves the previous start date.
        /// </summary>
        private void txtKy1_LostFocus(object sender, RoutedEventArgs e)
        {
            var dt = this.DataContext as DataTable;
            int Year = (int)dt.Rows[0]["nam"];
            int Ky1 = (int)dt.Rows[0]["ky1"];
            int Ky2 = (int)dt.Rows[0]["ky2"];
            if (Year == 0 || Ky1 == 0 || Ky2 == 0) return;
            txtNgay_ct1.Value = NgayTC.StartOfPeriod(Year, Ky1);
        }

        private void txtKy2_LostFocus(object sender, RoutedEventArgs e)
        {
            var dt = this.DataContext as DataTable;
            int Year = (int)dt.Rows[0]["nam"];
            int Ky1 = (int)dt.Rows[0]["ky1"];
            int Ky2 = (int)dt.Rows[0]["ky2"];
            if (Year == 0 || Ky1 == 0 || Ky2 == 0) return;
            // This end date is only shown; OK does not check it.
            txtNgay_ct2.Value = NgayTC.EndOfPeriod(Year, Ky2);
        }

        /// <summary>
        /// Both date handlers ignore their arguments, so nulls are passed to fill the dates before
        /// any edit.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtKy1_LostFocus(null, null);
            txtKy2_LostFocus(null, null);
            txtKy1.Focus();

            // SearchInit fills RowResult for the current code; M_LAN "V" selects ten_dvcs, any
            // other value ten_dvcs2.
            txtMa_dvcs.SearchInit();
            if (txtMa_dvcs.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }

            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Selecting all text lets typing replace the period rather than append to it.
        /// </summary>
        private void txtKy1_GotFocus(object sender, RoutedEventArgs e)
        {
            var Ctrl = sender as NumericTextBox;
            Ctrl.SelectAll();
        }

        private void txtKy2_GotFocus(object sender, RoutedEventArgs e)
        {
            var Ctrl = sender as NumericTextBox;
            Ctrl.SelectAll();
        }

        /// <summary>
        /// Clears the name when the code matches no row; an exception while reading the name column
        /// is swallowed and leaves the old name.
        /// </summary>
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var Ctrl = sender as AutoCompleteTextBox;
            if (Ctrl.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    if (Ctrl.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                            txtTen_dvcs.Text = Ctrl.RowResult["ten_dvcs"].ToString();
                        else
                            txtTen_dvcs.Text = Ctrl.RowResult["ten_dvcs2"].ToString();
                    }
                }
                catch (Exception)
                {
                }
            }

        }
    }
}
