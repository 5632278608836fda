/*
 * Collects the working year and period and, as they change, publishes the period's start and end
 * dates plus the year and period to StartUp. The fields iNam and iKy hold the last accepted pair,
 * which restores the boxes when OK finds an invalid value. A valid OK hides the form and sets isok
 * instead of closing it, so the caller can still read the form.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

namespace CODMPBVV
{
    public partial class FrmLoc : SmReport.FormFilter
    {

        private int iNam;
        private int iKy;
        public bool isok = false;
        /// <summary>
        /// Makes txt_LostFocus skip its first call.
        /// </summary>
        private bool flagFirst = true;
        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            txtYear.Value = DateTime.Today.Year;
            txtPeriod.Value = DateTime.Today.Month;

        }

        /// <summary>
        /// Records the constructor's defaults as the first accepted pair.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e) {
            txtYear.Focus();
            iNam = (int)txtYear.nValue;
            iKy = (int)txtPeriod.nValue;
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            int iKy = (int)txtPeriod.nValue;
            int iNam = (int)txtYear.nValue;
            // Invalid input restores the last accepted value and keeps the form open.
            if (iNam < 1900) {
                ExMessageBox.Show(10, StartupBase.SysObj, "Năm không hợp lệ!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Text = this.iNam.ToString().Trim();
                txtYear.Focus();
            } else if (iKy <= 0 || iKy > 12) {
                ExMessageBox.Show(11, StartupBase.SysObj, "Kỳ không hợp lệ!", StartUp.AppCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod.Text = this.iKy.ToString().Trim();
                txtPeriod.Focus();
            } else {
                // The form is hidden rather than closed; isok tells the caller the entries were
                // accepted.
                this.Hide();

                isok = true;
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtMa_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {

            // Shows ten_vv when the M_LAN option is "V" and ten_vv2 otherwise, or clears the label
            // when no lookup row was chosen.
            lblTen_vv.Text = txtMa_vv.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_vv.RowResult["ten_vv"].ToString() : txtMa_vv.RowResult["ten_vv2"].ToString();

        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        private void txt_LostFocus(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (!flagFirst) DateChanged();
            flagFirst = false;
        }

        private void DateChanged() {
            int iKy = (int)txtPeriod.nValue;
            int iNam = (int)txtYear.nValue;
            // Out-of-range values, or a period calculation that throws, leave StartUp, the fields
            // and the label unchanged.
            if (iKy <= 0 || iKy > 12) return;
            if (iNam < 1900) return;
            try {
                StartUp.Ngay_ct1 = NgayTC.StartOfPeriod(iNam, iKy);
                StartUp.Ngay_ct2 = NgayTC.EndOfPeriod(iNam, iKy);
            } catch (Exception) {
                return;
            }
            this.iNam = iNam;
            this.iKy = iKy;
            StartUp.Nam = iNam;
            StartUp.Ky = iKy;
            // Keeps the first ten characters of each culture-formatted date and joins the two with
            // an arrow.
            this.lblNgay_ct1.Text = StartUp.Ngay_ct1.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10) + " -> " + StartUp.Ngay_ct2.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10);

        }

    }
}
