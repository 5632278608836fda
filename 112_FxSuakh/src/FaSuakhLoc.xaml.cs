using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;

namespace FxSuakh
{
    /// <summary>
    /// Filter dialog of the module (written for this build: no copy of it is in the tree). The
    /// caller sets DataContext to a one-row table with the columns nam, ky1, ky2, ngay_ct1 and
    /// ngay_ct2; the boxes edit nam, ky1 and ky2, and OK checks them, fills ngay_ct1/ngay_ct2 with
    /// the first day of ky1 and the last day of ky2, and ends ShowDialog with true.
    /// </summary>
    public partial class FaSuakhLoc : JalroTra.Form
    {
        public FaSuakhLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNam.Focus();
            ShowDates();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bool vie = StartupBase.M_LAN.Equals("V");
            int nam = (int)txtNam.nValue, ky1 = (int)txtKy1.nValue, ky2 = (int)txtKy2.nValue;
            if (nam < 1900 || nam > 2079)
            {
                ExMessageBox.Show(StartupBase.SysObj, vie ? "Năm không hợp lệ!" : "Invalid year!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus();
                return;
            }
            if (ky1 < 1 || ky1 > 12)
            {
                ExMessageBox.Show(StartupBase.SysObj, vie ? "Kỳ từ 1 đến 12!" : "Period must be from 1 to 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy1.Focus();
                return;
            }
            if (ky2 < ky1 || ky2 > 12)
            {
                ExMessageBox.Show(StartupBase.SysObj, vie ? "Đến kỳ phải từ kỳ đầu đến 12!" : "The last period must be from the first period to 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy2.Focus();
                return;
            }

            DataTable filter = DataContext as DataTable;
            if (filter != null && filter.Rows.Count > 0)
            {
                DataRow row = filter.Rows[0];
                row["nam"] = nam;
                row["ky1"] = ky1;
                row["ky2"] = ky2;
                if (filter.Columns.Contains("ngay_ct1")) row["ngay_ct1"] = NgayTC.StartOfPeriod(nam, ky1);
                if (filter.Columns.Contains("ngay_ct2")) row["ngay_ct2"] = NgayTC.EndOfPeriod(nam, ky2);
            }
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ShowDates();
        }

        /// <summary>
        /// Shows the first day of ky1 and the last day of ky2 while year and periods are valid.
        /// </summary>
        private void ShowDates()
        {
            if (lblTu_Den == null || txtNam == null || txtKy1 == null || txtKy2 == null)
                return;
            int nam = (int)txtNam.nValue, ky1 = (int)txtKy1.nValue, ky2 = (int)txtKy2.nValue;
            if (nam < 1900 || nam > 2079 || ky1 < 1 || ky2 < ky1 || ky2 > 12)
                lblTu_Den.Text = "";
            else
                lblTu_Den.Text = NgayTC.StartOfPeriod(nam, ky1).ToShortDateString() + " -> " + NgayTC.EndOfPeriod(nam, ky2).ToShortDateString();
        }
    }
}
