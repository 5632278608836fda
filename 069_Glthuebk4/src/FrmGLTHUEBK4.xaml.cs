/*
 * A filter dialog that takes a year, a start and end period, unit and account prefixes and
 * grid-search conditions for a report. The year box's lost-focus handler also runs both period
 * handlers, so the from-date and to-date boxes always follow the current year and periods. On OK,
 * the dates are validated and a SQL condition string is built. The period dates and two options
 * are then written into row 0 of StartUp.dtInfo, the form is hidden, and
 * StartUp.CallGridGLTHUEBK3A is called with the dates, combo values and condition.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using SmErrorLib;
using JalroTra;
using SmReport;

namespace Glthuebk4
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK4.xaml
    /// </summary>
    public partial class FrmGLTHUEBK4 : FormFilter
    {
        #region Declaration

        /// <summary>
        /// Passed unchanged as the first argument of CallGridGLTHUEBK3A; nothing shown here sets it
        /// to false.
        /// </summary>
        public bool isFirstLoad = true;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public FrmGLTHUEBK4()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        } //Contructor

        #endregion

        #region Method ControlEvent

        /// <summary>
        /// Calling the year handler with null arguments fills defaults for year and both periods
        /// and derives both date boxes before the user edits anything. GridSearch gets its system
        /// object and table list here, before GetCondition asks it for SQL.
        /// </summary>
        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            //Khởi tạo trạng thái ban đầu
            txtYear2_LostFocus(null, null);
            txtYear2.Focus();

            //Control GridSearch
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
        }

        /// <summary>
        /// Checks run in a fixed order: from-date empty, from-date invalid, to-date empty, to-date
        /// invalid, then from-date after to-date. The first failure shows its message, moves focus
        /// to the offending box and returns false. For example, a from-date in month 3 with a
        /// to-date in month 2 passes the first four checks and fails the ordering check, with focus
        /// returning to the from-date.
        /// </summary>
        public bool validateInput()
        {
            if (Convert.ToString(txtTuNgay.Value) == "")
            {
                ExMessageBox.Show(2680, StartupBase.SysObj, "Chưa vào từ ngày!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            else if (!txtTuNgay.IsValueValid)
            {
                ExMessageBox.Show(2685, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuNgay.Focus();
                return false;
            }
            else if (Convert.ToString(txtDenNgay.Value) == "")
            {
                ExMessageBox.Show(2690, StartupBase.SysObj, "Chưa vào đến ngày!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            else if (!txtDenNgay.IsValueValid)
            {
                ExMessageBox.Show(2695, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            else
            {
                // Both values are known to be non-empty and valid at this point, so the casts to
                // DateTime below rely on that.
                if (txtTuNgay.Value.ToString() != "" && txtDenNgay.Value.ToString() != "")
                {
                    if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
                    {
                        ExMessageBox.Show(2705, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        txtTuNgay.Focus();
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Starts with " and 1=1 " so that each optional clause can simply be appended with " and
        /// ". The unit and account boxes become prefix matches with single quotes doubled, e.g.
        /// text A'B gives " and ma_dvcs like 'A''B%'".
        /// </summary>
        public string GetCondition()
        {
            string condi = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                condi += " and ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtTaiKhoan.Text))
            {
                condi += " and tk_thue_no like '" + txtTaiKhoan.Text.Replace("'", "''") + "%'";
            }

            // _GenerateSQLString is called before arrStrFilter is read, and only the first element
            // of the array is appended.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    condi += " and " + GridSearch.arrStrFilter[0];
                }
            }

            return condi;
        }

        /// <summary>
        /// Formats a value as a quoted SQL literal by its runtime type: strings have single quotes
        /// doubled, DateTime values are written in compact yyyyMMdd form, and anything else uses
        /// its default string form inside quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string strValue = "";
            switch (ValueType.ToString())
            {
                case ("System.String"):
                    {
                        strValue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                        break;
                    }
                case ("System.DateTime"):
                    {
                        strValue = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                        break;
                    }
                default:
                    {
                        strValue = string.Format("'{0}'", value);
                        break;
                    }
            }
            return strValue;
        }
        #endregion

        /// <summary>
        /// sự kiện click vào nút Ok
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // When focus is in an autocomplete box, its parent's CheckLostFocus runs first; if
                // it returns false, OK stops here without validating or running the report.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete txtTBA = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (txtTBA.ParentControl != null)
                    {
                        if (!txtTBA.ParentControl.CheckLostFocus()) return;
                    }
                }

                if (validateInput())
                {
                    string condi = GetCondition();
                    // StartDate is day 1 of period 1, and EndDate is the last day of period 2. For
                    // example, period 2 of a non-leap year gives day 1 of month 3, then minus one
                    // day gives day 28 of month 2.
                    StartUp.dtInfo.Rows[0]["StartDate"] = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod1.nValue, 1);
                    StartUp.dtInfo.Rows[0]["EndDate"] = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
                    StartUp.dtInfo.Rows[0]["M_MA_THUE"] = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                    StartUp.dtInfo.Rows[0]["M_MA_NT0"] = StartUp.M_ma_nt0;
                    this.Hide();
                    // The order argument is 1-based, so selecting the first cbOrder item sends
                    // "1". The group combo is parsed to Int32 and the template combo to Int16.
                    StartUp.CallGridGLTHUEBK3A(isFirstLoad, txtTuNgay.Value, txtDenNgay.Value, Int32.Parse(cbNhom_ct.Value.ToString()), "6", condi, Convert.ToInt16(cbmau_bc.Value.ToString()), (cbOrder.SelectedIndex + 1).ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception on the OK path is passed to ErrorLog.CatchMessage, and the dialog
                // stays in whatever state it reached.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// sự kiện ckick vào nút Cancel
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtma_tc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// An empty, zero or out-of-range period (outside 1 to 12) is replaced by the current
        /// month, and the from-date is then set to day 1 of that period in the chosen year.
        /// </summary>
        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod1.Value == null || txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }

            txtTuNgay.Value = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod1.nValue, 1);
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == null || txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            }
            // The last day of the month is found by moving to the first of the next month and
            // stepping back one day. For example, period 12 rolls to month 1 of the next year, and
            // minus one day gives day 31 of month 12.
            txtDenNgay.Value = new DateTime((Int32)txtYear2.nValue, (Int32)txtPeriod2.nValue, 1).AddMonths(1).AddDays(-1);
        }
        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty or zero year, or one outside 1900 to 2078, is reset to the current year.
            // Both period handlers then run so that the dates follow the new year.
            if (txtYear2.Value == null || txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = DateTime.Now.Year.ToString();
            }
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }

        /// <summary>
        /// Selects the whole number on focus, so typing replaces the old value.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
