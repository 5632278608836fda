/*
 * Collects a year and a from/to period pair, checks them against the book-opening date and the
 * closing date, and on success hides itself and opens a waiting window that receives the computed
 * date range and a backup flag. The DataContext is a one-row table that supplies default values.
 * DateChanged previews the date range as fields lose focus, while the OK handler re-reads the text
 * boxes and sets the result flag only when every check passes. ShowDialog hides the window's own
 * method so callers get that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;

namespace Smktr
{
    /// <summary>
    /// Interaction logic for SmbtrLoc.xaml
    /// </summary>
    public partial class SmbtrLoc
    {
        /// <summary>
        /// Start of the first period and end of the second, refreshed by both DateChanged and the
        /// OK handler.
        /// </summary>
        private DateTime _ngay_ct1;
        private DateTime _ngay_ct2;
        #region "Contructor"

        public SmbtrLoc()
        {
            InitializeComponent();
        }

        #endregion
        /// <summary>
        /// Set true only on the success path of the OK handler and never cleared, so ShowDialog
        /// returns false when the dialog ends any other way.
        /// </summary>
        bool bResult=false;
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var dataTable = (DataContext as System.Data.DataTable);
            int nam = (int)dataTable.Rows[0]["nam"];
            int ky1 = (int)dataTable.Rows[0]["ky1"];
            int ky2 = (int)dataTable.Rows[0]["ky2"];
            // The row values are only defaults: TryParse overwrites each one, and a text that
            // fails to parse leaves 0, which the next check rejects.
            int.TryParse(this.txtPeriod1.nValue.ToString(), out ky1);
            int.TryParse(this.txtPeriod2.nValue.ToString(), out ky2);
            int.TryParse(this.txtYear.nValue.ToString(), out nam);
            if (ky1 == 0 || ky2 == 0 || nam == 0)
            {
                DalnoLio.ExMessageBox.Show(425, "Kỳ kiểm tra không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Focus goes to the first zero field, in the order period 1, period 2, year.
                if (ky1 == 0)
                    txtPeriod1.Focus();
                else
                    if (ky2 == 0)
                        txtPeriod2.Focus();
                    else
                        this.txtYear.Focus();
                return;
            }

            // The year may not be earlier than the year of the opening date M_NGAY_KY1.
            if (nam < LorlaNor.NgayTC.GetYearOfDate(DalnoLio.Sys.Var.M_NGAY_KY1))
            {
                DalnoLio.ExMessageBox.Show(430, "Năm phải lớn hơn hoặc bằng kỳ mở sổ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            // Converting a period to a date can throw for a number it cannot map, and that is
            // reported as an invalid period.
            try
            {
                _ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nam, ky1);
                _ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nam, ky2);
            }
            catch (Exception)
            {
                DalnoLio.ExMessageBox.Show(435, "Kỳ kiểm tra không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtPeriod1.Focus();
                return;
            }

            if (_ngay_ct1 < LorlaNor.NgayTC.GetStartDate(DalnoLio.Sys.Var.M_NGAY_KY1))
            {
                DalnoLio.ExMessageBox.Show(440,
                    $"Kỳ phải lớn hơn kỳ [{LorlaNor.NgayTC.GetPeriodOfDate(DalnoLio.Sys.Var.M_NGAY_KY1)}] năm [{LorlaNor.NgayTC.GetYearOfDate(DalnoLio.Sys.Var.M_NGAY_KY1)}]!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return;
            }

            // The chosen periods are written to the shared variables before the closing-date
            // check, so they are kept even if that check then fails.
            DalnoLio.Sys.Var["M_THANG1"] = ky1;
            DalnoLio.Sys.Var["M_THANG2"] = ky2;
           
            #region "Lay so du"

            
            if (_ngay_ct1 < LorlaNor.NgayTC.GetStartDate(DalnoLio.Sys.Var.M_NGAY_KY1))
            {
                DalnoLio.ExMessageBox.Show(370, "Kỳ kiểm tra số liệu phải sau ngày của kỳ mở sổ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                this.txtPeriod1.Focus();
            }
            else
            {
                // The first period must not start before the period containing StartUp.M_NGAY_KS,
                // which StartUp reads before it shows this dialog.
                if (_ngay_ct1 < LorlaNor.NgayTC.GetStartDate(StartUp.M_NGAY_KS))
                {
                    DalnoLio.ExMessageBox.Show(375, "Kỳ kiểm tra số liệu phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtPeriod1.Focus();
                }
                else
                {
                    bResult = true;
                    // This dialog is hidden before the waiting window is shown modally with the
                    // checked range.
                    this.Hide();
                    FrmWaiting waiting = new FrmWaiting
                    {
                        IsBackup = txtBackup.Text.Trim() == "1",
                        Ngay_ct1 = _ngay_ct1,
                        Ngay_ct2 = _ngay_ct2,
                    };
                    waiting.ShowDialog();
                }
            }
            #endregion
        }

        /// <summary>
        /// Shows the window modally, then returns whether the OK handler reached its success path.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        #region "Component Events"

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        private void DateChanged()
        {
            var dataTable = (DataContext as System.Data.DataTable);
            int nam = (int)dataTable.Rows[0]["nam"];
            int ky1 = (int)dataTable.Rows[0]["ky1"];
            int ky2 = (int)dataTable.Rows[0]["ky2"];
            // A month outside 1 to 12 or a year before 1900 leaves both labels unchanged.
            if (ky1 <= 0 || ky1 > 12 || ky2 <= 0 || ky2 > 12 || nam < 1900) return;
            try
            {
                _ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nam, ky1);
                _ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nam, ky2);
            }
            catch (Exception)
            {
                return;
            }
            // Keeps the first ten characters of the date-time text formatted with the current
            // thread's culture.
            this.lblNgay_ct1.Text = _ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            this.lblNgay_ct2.Text = _ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
        }

        /// <summary>
        /// Selecting everything on focus lets a typed number replace the whole value, and senders
        /// that are not NumericTextBox are ignored.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as DalnoLio.NumericTextBox)?.SelectAll();
        }

        private void FrmSmbtrLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear.Focus();
        }
        #endregion
    }
}
