/*
 * Filter dialog that collects a unit code, a customer code and a date range before the main screen
 * runs. On load it fills the dates from system variables, shows the names for the preset codes,
 * and later makes the unit box read-only when at most one unit exists. OK checks the input,
 * appends a unit condition to StartUp.preFilter, stores the dates on StartUp and hides the window.
 * Cancel or closing the window sets isClose instead.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using JalroTra;

namespace Apdc
{
    public partial class StartFrm
    {
        /// <summary>
        /// Set only by the Closing handler, so after the dialog ends it is true for Cancel or close
        /// and false when OK hid the window.
        /// </summary>
        public bool isClose;

        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.IsFocus = true;
            txtngay_ct1.Value = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_CT1"));
            txtngay_ct2.Value = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_CT2"));
            
            if (txtngay_ct1.Value == null)
            {
                txtngay_ct1.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // Without a stored range, the range is the current month: the first day plus one
                // month minus one day gives the month's last day, such as the 30th in a 30-day
                // month.
                txtngay_ct2.Value = txtngay_ct2.Value = txtngay_ct1.dValue.AddMonths(1).AddDays(-1);
            }

            txtMa_kh.SearchInit();
            // The handlers are called directly with null event args so the name boxes match the
            // preset codes before any focus change.
            txtMa_kh_PreviewLostFocus(txtMa_kh, null);

            txtMa_dvcs.SearchInit();
            txtMa_dvcs_PreviewLostFocus(txtMa_dvcs, null);
            // The unit count query runs at Background priority, after the window has finished
            // loading.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var dr = StartupBase.SysObj.ExcuteReader(new SqlCommand("select count(1) from dmdvcs"));
                // With one unit or none there is nothing to choose, so the box becomes read-only;
                // with no result the box just keeps focus.
                if (dr != null && dr.Tables.Count > 0 && dr.Tables[0].Rows.Count > 0)
                    txtMa_dvcs.IsReadOnly = ToDec(dr.Tables[0].Rows[0][0]) <= 1;
                else
                {
                    txtMa_dvcs.IsFocus = true;
                }
            })
            , System.Windows.Threading.DispatcherPriority.Background);
        }

        public static int ToDec(object value)
        {
            if (value == null || value is DBNull) return 0;
            return (int)value;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(1726, StartupBase.SysObj, "Mã đơn vị cơ sở không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_dvcs.IsFocus = true; return;
            }
            Ma_dvcs = txtMa_dvcs.Text;

            // An empty date falls back to the first or last day of the month of
            // StartUp.M_ngay_ct0.
            if (txtngay_ct1.Value == DBNull.Value)
            {
                txtngay_ct1.Value = new DateTime(StartUp.M_ngay_ct0.Year, StartUp.M_ngay_ct0.Month, 1);
            }
            if (txtngay_ct2.Value == DBNull.Value)
            {
                txtngay_ct2.Value = new DateTime(StartUp.M_ngay_ct0.Year, StartUp.M_ngay_ct0.Month, DateTime.DaysInMonth(StartUp.M_ngay_ct0.Year, StartUp.M_ngay_ct0.Month));
            }
            // A start date later than the end date is rejected, and the end date is selected for
            // editing.
            if (txtngay_ct1.dValue > txtngay_ct2.dValue)
            {
                ExMessageBox.Show(1725, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
                return;
            }

            // Quotes are doubled to keep the text inside the SQL literal, and the trailing %
            // matches codes that begin with it, so "AB" adds " and ma_dvcs LIKE 'AB%'".
            StartUp.preFilter += (" and ma_dvcs LIKE '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'");
            StartUp.StartDate = txtngay_ct1.dValue;
            StartUp.EndDate = txtngay_ct2.dValue;

            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FrmFilter_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            isClose = true;
        }

        public static readonly DependencyProperty Ma_dvcsProperty = DependencyProperty.Register("Ma_dvcs", typeof(string), typeof(StartFrm), new UIPropertyMetadata(""));

        public string Ma_kh
        {
            get
            {
                return txtMa_kh.Text;
            }
            set
            {
                txtMa_kh.Text = value;
            }
        }

        public string Ma_dvcs
        {
            get
            {
                return (string)GetValue(StartFrm.Ma_dvcsProperty);
            }
            set
            {
                base.SetValue(StartFrm.Ma_dvcsProperty, value);
            }
        }

        /// <summary>
        /// Shows the unit name from ten_dvcs when M_LAN is "V" and from ten_dvcs2 otherwise; it
        /// clears the name when no row is selected and ignores lookup errors.
        /// </summary>
        private void txtMa_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_dvcs.Text = "";
                return;
            }
            try
            {
                txtTen_dvcs.Text = StartupBase.M_LAN.Equals("V") ? txt.RowResult["ten_dvcs"].ToString() : txt.RowResult["ten_dvcs2"].ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern for the customer name, using ten_kh or ten_kh2.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_kh.Text = "";
                return;
            }
            try
            {
                txtTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txt.RowResult["ten_kh"].ToString() : txt.RowResult["ten_kh2"].ToString();
            }
            catch (Exception)
            {
            }
        }
    }
}
