/*
 * Lets the user pick a fiscal year and period. On load it fills the year with the current year and
 * the period with the stored M_THANG1 option, or the current month if that is blank or "0". When a
 * field loses focus, DateChanged gets the period's start and end dates from NgayTC and stores
 * them, with the year and period, in StartUp's static fields. OK checks that the year is at least
 * 1900 and the period is 1 to 12, saves the period option, hides the window and sets isok, which
 * the caller reads together with StartUp's values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;

namespace SMPBBPHT
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : Form
    {


        /// <summary>
        /// The last year and period that DateChanged accepted. OK puts them back into the text
        /// boxes when input is rejected; they are 0 until DateChanged succeeds.
        /// </summary>
        private int iNam;
        private int iKy;
        public bool isok = false;

        /// <summary>
        /// Makes the first lost-focus event skip DateChanged.
        /// </summary>
        private bool flagFirst = true;

        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {

            txtYear.Focus();
            txtYear.Text = DateTime.Today.Year.ToString();
            txtPeriod.Text = StartupBase.SysObj.GetOption("M_THANG1").ToString();
            if (txtPeriod.Text.Trim() == "" || txtPeriod.Text.Trim() == "0")
            {
                txtPeriod.Text = DateTime.Today.Month.ToString();
            }

        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {

                Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // These locals hide the fields of the same names; this.iNam and this.iKy below refer
            // to the last accepted values.
            var iKy = (int)txtPeriod.nValue;
            var iNam = (int)txtYear.nValue;
            if (iNam < 1900)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Năm không hợp lệ!", "Ledgerline Suite", MessageBoxButton.OK,
                               MessageBoxImage.Information);
                // If DateChanged has not yet succeeded, this writes "0" into the field.
                txtYear.Text = this.iNam.ToString().Trim();
                txtYear.Focus();

                return;
            }

            if (iKy <= 0 || iKy > 12)
            {
                ExMessageBox.Show(11, StartupBase.SysObj, "Kỳ không hợp lệ!", "Ledgerline Suite", MessageBoxButton.OK,
                               MessageBoxImage.Information);
                txtPeriod.Text = this.iKy.ToString().Trim();
                txtPeriod.Focus();
                return;
            }
            // Only the period is saved as an option; the year is not kept.
            StartupBase.SysObj.SetOption("M_THANG1", txtPeriod.Text);
            // The window is hidden rather than closed, and isok is set to true after hiding.
            Hide();
            this.isok = true;
          
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtbpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty label is shown when there is no lookup row; otherwise the name column is
            // chosen by the M_LAN option, "V" giving ten_bpht.
            lblTen_bpht.Text = (txtMa_bpht.RowResult == null)
                ? ""
                : (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V")
                  ? txtMa_bpht.RowResult["ten_bpht"].ToString()
                  : txtMa_bpht.RowResult["ten_bpht2"].ToString();
         
        }
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();

        }
        private void txt_LostFocus(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // The first call only clears flagFirst; every later call runs DateChanged.
            if (!flagFirst)
                DateChanged();
            flagFirst = false;
           
        }

        private void DateChanged()
        {
            var data = base.DataContext as DataTable;
            var iKy =(int) txtPeriod.nValue;
            var iNam =(int) txtYear.nValue;
            // Out-of-range input returns without touching StartUp, so its earlier values stay.
            if (iKy <= 0 || iKy > 12 || iNam < 1900) return;

            try
            {
                // If EndOfPeriod throws, Ngay_1 has already been changed to the new start date
                // while Ngay_2, Nam and Ky keep their old values.
                StartUp.Ngay_1 = LorlaNor.NgayTC.StartOfPeriod(iNam, iKy);
                StartUp.Ngay_2 = LorlaNor.NgayTC.EndOfPeriod(iNam, iKy);
            }
            catch (Exception)
            {
                return;
            }

          
            this.iNam = iNam;
            this.iKy = iKy;
            StartUp.Nam = iNam;
            StartUp.Ky = iKy;
            // Shows the first ten characters of the culture-formatted start date, which holds the
            // date part only when that culture's date text is ten characters long.
            lblNgay_ct1.Text = StartUp.Ngay_1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);


        }
    }
}
