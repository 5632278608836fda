/*
 * Filter dialog that collects a year, a Ky1 to Ky2 range and a unit code, fills the two date boxes
 * from that range, and checks the input when OK is pressed. ShowDialog returns bIsOK, which is set
 * only after every check passes and M_THANG1 and M_THANG2 have been written through
 * BindingSysObj.SetSysvar. Mode, set from outside through its internal property, chooses which
 * message appears when the start date falls before Options.M_ngay_ks. Print mode lets such dates
 * through. Form_Loaded fills the dates and the unit name when the window loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using JalroTra;
using Infragistics.Windows.Editors;
using NumericTextBox=JalroTra.NumericTextBox;
using System;
using SmReport;
using SmErrorLib;

namespace Glctpb
{
    /// <summary>
    /// Values are explicit; in ConfirmGridView_OnOk, Post, Delete and Rate each pick a locked-date
    /// message, and Print is the one mode that may proceed past that check.
    /// </summary>
    public enum Modes
    {
        Post=4,
        Print=7,
        Delete = 8,
        Rate=6
    }
    public partial class GlctpbF4 : FormFilter
    {
        /// <summary>
        /// Backing field for Mode. Left at its default of 0, it matches no named member, so no
        /// locked-date message shows, yet the dialog still stays open.
        /// </summary>
        Modes o;
        /// <summary>
        /// Set true only at the end of a fully successful OnOk, so closing the window any other way
        /// makes ShowDialog report false.
        /// </summary>
        bool bIsOK = false;
        public GlctpbF4()
        {
            InitializeComponent();
            // Swaps every '/' in the culture's short date pattern for the culture's first date
            // separator character; for example, d/M/yyyy with separator '.' becomes d.M.yyyy. The
            // next line does the same for the end date.
            txtNgay_ct1.Format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace('/', System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
            txtNgay_ct2.Format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace('/', System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);

        }
        /// <summary>
        /// Waits for the base ShowDialog to return, then reports bIsOK and ignores whatever the
        /// base call returned.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }
        /// <summary>
        /// Year, Ky1 and Ky2 read and write the numeric editors directly; the handlers below treat
        /// 0 as not entered.
        /// </summary>
        public int Year
        {
            get { return (int)txtYear.nValue; }
            set { txtYear.nValue = value; }
        }
        public int Ky1
        {
            get { return (int)txtKy1.nValue; }
            set { txtKy1.nValue = value; }
        }
        public int Ky2
        {
            get { return (int)txtKy2.nValue; }
            set { txtKy2.nValue = value; }
        }
        internal Modes Mode
        {
            get { return o; }
            set { o = value; }
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // With no year entered, the button does nothing: no message is shown and the dialog
            // stays open.
            if (Year == 0) return;
            // The checks run in order: empty or out-of-range period, reversed range, start before
            // the opening date, then the closing date. Only the first failure is reported.
            if (Ky1 == 0 || Ky2 == 0 || Ky1 > 12 || Ky2 > 12)
            {
                ExMessageBox.Show(360,
                            JalroTra.StartupBase.SysObj,
                            "Kỳ từ 1 đến 12!",
                            @"",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Asterisk);

            }
            else if (Ky1 > Ky2)
            {
                ExMessageBox.Show(365,
                            JalroTra.StartupBase.SysObj,
                            "Đến kỳ phải lớn hơn từ kỳ!",
                            @"",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Asterisk);

            }
            else if (LorlaNor.NgayTC.StartOfPeriod(Year, Ky1) <Options.M_ngay_ky1)
            {
                // Reached when Ky1 and Ky2 are in 1 to 12 and Ky1 is not above Ky2, but
                // StartOfPeriod(Year, Ky1) is earlier than Options.M_ngay_ky1.
                ExMessageBox.Show(370,
                            JalroTra.StartupBase.SysObj,
                            "Từ ngày phải lớn hơn hoặc bằng ngày của kỳ mở sổ!",
                            @"",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Asterisk);
                this.txtKy1.Focus();
            }
            else
            {
                try
                {
                    // Recomputes txtNgay_ct1 from Year and Ky1 before it is read, so the date
                    // checked below matches the current Ky1 even if that box never lost focus.
                    // txtNgay_ct2 is not refreshed here.
                    txtKy1_LostFocus(txtKy1, null);

                    System.DateTime ngay_ct1 = txtNgay_ct1.dValue;
                    System.DateTime ngay_ct2 = txtNgay_ct2.dValue;
                    // For dates before Options.M_ngay_ks, Post, Delete and Rate each show their
                    // own message. Every mode except Print then returns with the dialog still
                    // open, while Print falls through and is accepted.
                    if (ngay_ct1 < Options.M_ngay_ks)
                    {
                        if (Mode == Modes.Post)
                            ExMessageBox.Show(320,
                                            JalroTra.StartupBase.SysObj,
                                            "Số liệu đã được khoá sổ không thể phân bổ!",
                                            @"",
                                            System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Asterisk);

                        if (Mode == Modes.Delete)
                            ExMessageBox.Show(321,
                                            JalroTra.StartupBase.SysObj,
                                            "Số liệu đã được khoá sổ không thể xoá!",
                                            @"",
                                            System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Asterisk);

                        if (Mode == Modes.Rate)
                            ExMessageBox.Show(322,
                                            JalroTra.StartupBase.SysObj,
                                            "Số liệu đã khoá sổ không thể tính hệ số phân bổ!",
                                            @"",
                                            System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Asterisk);

                        if (Mode != Modes.Print)
                        {
                            this.txtKy1.Focus();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while refreshing or reading the dates is logged, and the dialog
                    // stays open with bIsOK still false.
                    ErrorLog.CatchMessage(ex);
                    return;
                }
                // Stores the accepted range as system variables, and only after every check has
                // passed.
                BindingSysObj.SetSysvar("M_THANG1", Ky1);
                BindingSysObj.SetSysvar("M_THANG2", Ky2);
                bIsOK = true;
                this.Close();
            }
        }
        private void txtKy1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Year == 0 || Ky1 == 0) return;
            // Skipped while Year or Ky1 is 0, so an empty editor leaves the previous date in
            // place.
            txtNgay_ct1.Value = LorlaNor.NgayTC.StartOfPeriod(Year, Ky1);
        }
        private void txtKy2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Year == 0 || Ky2 == 0) return;
            // The end date comes from EndOfPeriod, while the start date uses StartOfPeriod.
            txtNgay_ct2.Value = LorlaNor.NgayTC.EndOfPeriod(Year, Ky2);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {            
            // Called with null sender and args, which neither handler reads, so the dates match
            // whatever Year, Ky1 and Ky2 hold when the window loads.
            txtKy1_LostFocus(null, null);
            txtKy2_LostFocus(null, null);
            txtKy1.Focus();
            // SearchInit runs before RowResult is read. The name column depends on
            // StartupBase.M_LAN: ten_dvcs for "V", ten_dvcs2 otherwise.
            txtMa_dvcs.SearchInit();
            if (txtMa_dvcs.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }
        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the whole value on focus so that typing replaces it; the handler relies on
            // being attached to NumericTextBox controls.
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            // A lookup with no matching row clears the displayed name.
            if (txt.RowResult == null)
            {
                txtTen_dvcs.Text = "";
                return;
            }
            try
            {
                if (txt.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN == "V")
                        txtTen_dvcs.Text = txt.RowResult["ten_dvcs"].ToString();
                    else
                        txtTen_dvcs.Text = txt.RowResult["ten_dvcs2"].ToString();
                }
            }
            catch (Exception ex)
            {
                // A missing column or read error only goes to debug output and leaves the previous
                // name shown.
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
