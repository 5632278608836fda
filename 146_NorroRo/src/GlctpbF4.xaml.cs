/*
 * Filter dialog for a year and a range of periods, used in post, print, delete or rate mode.
 * Leaving a period box fills the matching start or end date. Confirming checks that both periods
 * lie in 1 to 12, that they are in order, and that the dates respect the opening date and the lock
 * date. It then stores the periods as system variables and closes with a true result.
 */
using System;
using System.Windows;

using JalroTra;

using SmReport;
using LorlaNor;
using SysLib;
using LordeVik;
using SmErrorLib;

namespace NorroRo
{
    public enum Modes { Post = 4, Print = 7, Delete = 8, Rate =6 }

    public partial class GlctpbF4 : FormFilter
    {
        /// <summary>
        /// Set only when confirmation passes every check, and ShowDialog returns it.
        /// </summary>
        private bool bIsOK = false;

        public int Year { get { return (int)txtYear.nValue; } set { txtYear.nValue = value; } }
        internal Modes Mode { get; set; }
        public int Ky1 { get { return (int)txtKy1.nValue; } set { txtKy1.nValue = value; } }

        public int Ky2 { get { return (int)txtKy2.nValue; } set { txtKy2.nValue = value; } }

        public bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        public GlctpbF4()
        {
            InitializeComponent();

            // Uses the culture's short date pattern with each slash replaced by the first
            // character of its date separator. For example, dd/MM/yyyy with separator '-' becomes
            // dd-MM-yyyy.
            txtNgay_ct1.Format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace('/', System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
            txtNgay_ct2.Format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace('/', System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A zero year returns silently with no message and leaves the dialog open.
            if (Year == 0) return;

            // Periods outside 1 to 12 are rejected here.
            if (Ky1 == 0 || Ky2 == 0 || Ky1 > 12 || Ky2 > 12)
            {
                ExMessageBox.Show(360, StartupBase.SysObj, "Kỳ từ 1 đến 12!");
                return;
            }

            // For example, periods 5 to 3 are rejected, while 3 to 3 is allowed.
            if (Ky1 > Ky2)
            {
                ExMessageBox.Show(365, StartupBase.SysObj, "Đến kỳ phải lớn hơn từ kỳ!");
                return;
            }

            // Recomputes the start date from Year and Ky1 first, so the comparison uses the period
            // actually entered rather than a stale date.
            txtKy1_LostFocus(txtKy1, null);
            if ((DateTime)txtNgay_ct1.Value < Options.M_ngay_ky1)
            {

                ExMessageBox.Show(370, StartupBase.SysObj, "Từ ngày phải lớn hơn hoặc bằng ngày của kỳ mở sổ!");
                txtKy1.Focus();
                return;
            }

            //check whether the period is locked
            try
            {
                txtKy1_LostFocus(txtKy1, null);

                DateTime dNgay1 = txtNgay_ct1.dValue;
                DateTime dNgay2 = txtNgay_ct2.dValue;

                // Data before the lock date blocks posting, deleting and rate calculation, each
                // with its own message. Print mode falls through and continues.
                if (dNgay1 < Options.M_ngay_ks)
                {
                    if (Mode == Modes.Post)
                        ExMessageBox.Show(320, StartupBase.SysObj, "Số liệu đã được khoá sổ không thể phân bổ!");

                    if (Mode == Modes.Delete)
                        ExMessageBox.Show(321, StartupBase.SysObj, "Số liệu đã được khoá sổ không thể xoá!");

                    if (Mode == Modes.Rate)
                        ExMessageBox.Show(322, StartupBase.SysObj, "Số liệu đã khoá sổ không thể tính hệ số phân bổ!");

                    if (Mode != Modes.Print)
                    {
                        txtKy1.Focus();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the dates is logged, and the dialog stays open without
                // setting the result.
                ErrorLog.CatchMessage(ex);
                return;
            }

            BindingSysObj.SetSysvar("M_THANG1", Ky1);
            BindingSysObj.SetSysvar("M_THANG2", Ky2);

            bIsOK = true;
            Close();
        }

        private void txtKy1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Year == 0 || Ky1 == 0) return;
            txtNgay_ct1.Value = NgayTC.StartOfPeriod(Year, Ky1);
        }

        private void txtKy2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Year == 0 || Ky2 == 0) return;
            txtNgay_ct2.Value = NgayTC.EndOfPeriod(Year, Ky2);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Called with null arguments to fill both dates from the initial year and periods; the
            // handlers ignore their arguments.
            txtKy1_LostFocus(null, null);
            txtKy2_LostFocus(null, null);
            txtKy1.Focus();

        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txtKy = sender as NumericTextBox;

            txtKy.SelectAll();
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtMa_dvcs = sender as AutoCompleteTextBox;
            if (txtMa_dvcs.RowResult == null) return;
        }
    }
}
