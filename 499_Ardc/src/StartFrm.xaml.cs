/*
 * A startup filter dialog collects a unit code, a customer code and a date range, and on OK writes
 * them into static fields of StartUp before hiding itself. On load it seeds the dates from system
 * variables and fills the name labels for both code boxes through their lost-focus handlers. It
 * then moves focus to OK when the unit table holds at most one row, otherwise to the unit box.
 * Cancel closes the window, and isClose is set only on closing, not when OK hides it.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Data;
using JalroTra;
using System.Diagnostics;

namespace Ardc
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm
    {
        /// <summary>
        /// Set by FrmFilter_Closing; OK only hides the window, so this stays false after a
        /// successful confirm.
        /// </summary>
        public bool isClose = false;
        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);

            txtngay_ct1.Value = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_CT1"));
            txtngay_ct2.Value = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_CT2"));
            
            // With no start date, the range defaults to the current month: start is its first day,
            // and end is start plus one month minus one day, which is the month's last day.
            if (txtngay_ct1.Value == null)
            { txtngay_ct1.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
              txtngay_ct2.Value = txtngay_ct2.Value = txtngay_ct1.dValue.AddMonths(1).AddDays(-1);
            }

            txtMa_kh.SearchInit();
            // Calling the handler with null event args fills the name label from the initial
            // RowResult without waiting for a real focus change.
            this.txtMa_kh_PreviewLostFocus(txtMa_kh, null);
            txtMa_dvcs.SearchInit();
            this.txtMa_dvcs_PreviewLostFocus(txtMa_dvcs, null);
            // Queued at Background priority so it runs after loading finishes; top(2) is enough to
            // tell one unit from several.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var ds = StartupBase.SysObj.ExcuteReader(new SqlCommand("select top(2) ma_dvcs from dmdvcs"));
                // With zero or one unit row there is nothing to choose, so focus goes to OK; a
                // null or empty result falls through to the unit box.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count <= 1)
                {
                    this.confirmGrid.pnlButton.btnOk.Focus();
                }
                else
                {
                    txtMa_dvcs.IsFocus = true;
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public static int ToDec(object value)
        {
            // Any other value is unboxed as int, so it must be a boxed int.
            if (value == null || value is DBNull) return 0;
            return (int)value;
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {            
            // Checks run in order: unit code first, then empty dates are defaulted from
            // StartUp.M_ngay_ct0's month, then the range order; results are published only when
            // all pass.
            if (!(txtMa_dvcs.CheckLostFocus()))
            {
                ExMessageBox.Show(1726, StartupBase.SysObj, "Mã đơn vị cơ sở không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);                
                txtMa_dvcs.IsFocus = true;
            }
            else
            {
                // Set before the date checks, so it keeps the typed code even if a later check
                // fails.
                Ma_dvcs = txtMa_dvcs.Text;
                
                if (txtngay_ct1.Value == DBNull.Value)
                {
                    txtngay_ct1.Value = new DateTime(StartUp.M_ngay_ct0.Year, StartUp.M_ngay_ct0.Month, 1);
                }
                if (txtngay_ct2.Value == DBNull.Value)
                {
                    // DaysInMonth gives the true last day, such as 28 or 29 for February.
                    txtngay_ct2.Value = new DateTime(StartUp.M_ngay_ct0.Year, StartUp.M_ngay_ct0.Month, DateTime.DaysInMonth(StartUp.M_ngay_ct0.Year, StartUp.M_ngay_ct0.Month));
                }

                // Equal dates pass; only a start after the end is rejected.
                if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
                {
                    ExMessageBox.Show(1725, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);                    
                    txtngay_ct2.Focus();
                    txtngay_ct2.SelectAll();
                }
                else
                {
                    // Appended rather than replaced, so each successful OK adds another clause;
                    // quotes are doubled, and the trailing % matches any unit code starting with
                    // the typed text.
                    StartUp.preFilter += " and ma_dvcs LIKE '" + this.txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
                    StartUp.StartDate = this.txtngay_ct1.dValue;
                    StartUp.EndDate = this.txtngay_ct2.dValue;
                    // Hide keeps the instance alive and leaves isClose false.
                    this.Hide();
                }

            }
        }

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        #region ------------ Implement Properties ------------
        /// <summary>
        /// Reads and writes the customer text box directly, unlike Ma_dvcs, which is a dependency
        /// property set only when OK passes the unit check.
        /// </summary>
        public String Ma_kh
        {
            get
            {
                return this.txtMa_kh.Text;
            }
            set
            {
                txtMa_kh.Text = value;
            }
        }
        public static readonly DependencyProperty Ma_dvcsProperty =
DependencyProperty.Register("Ma_dvcs", typeof(String), typeof(StartFrm), new UIPropertyMetadata(""));

        public String Ma_dvcs
        {
            get { return (String)GetValue(Ma_dvcsProperty); }
            set { SetValue(Ma_dvcsProperty, value); }
        }
        #endregion

        #region -------------- Auto Complete --------------
        /// <summary>
        /// Shows ten_dvcs when M_LAN is "V", otherwise ten_dvcs2. If the column lookup throws, the
        /// message goes to debug output and the label is left unchanged. With no selected row, the
        /// label is cleared.
        /// </summary>
        private void txtMa_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox autoCompleteTextBox = sender as AutoCompleteTextBox;
            if (autoCompleteTextBox.RowResult != null)
            {
                try
                {
                    this.txtTen_dvcs.Text = StartupBase.M_LAN.Equals("V") ? autoCompleteTextBox.RowResult["ten_dvcs"].ToString() : autoCompleteTextBox.RowResult["ten_dvcs2"].ToString();
                }
                catch (Exception exx)
                {
                    Debug.WriteLine(exx.Message);
                }
            }
            else
            {
                this.txtTen_dvcs.Text = "";
            }
        }

        /// <summary>
        /// Same pattern as the unit handler, using ten_kh or ten_kh2 for the customer name label.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox autoCompleteTextBox = sender as AutoCompleteTextBox;
            if (autoCompleteTextBox.RowResult != null)
            {
                try
                {
                    this.txtTen_kh.Text = StartupBase.M_LAN.Equals("V") ? autoCompleteTextBox.RowResult["ten_kh"].ToString() : autoCompleteTextBox.RowResult["ten_kh2"].ToString();
                }
                catch (Exception exx)
                {
                    Debug.WriteLine(exx.Message);
                }
            }
            else
            {
                this.txtTen_kh.Text = "";
            }
        }
        #endregion
        private void FrmFilter_Closing(object sender, CancelEventArgs e)
        {
            this.isClose = true;
        }
    }

    internal class FormatToMaskConverter : IValueConverter
    {
        /// <summary>
        /// Ignores its input and always returns the same mask string; ConvertBack throws
        /// NotSupportedException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            const string strFormat = "{double:-6.5}";
            return strFormat;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
