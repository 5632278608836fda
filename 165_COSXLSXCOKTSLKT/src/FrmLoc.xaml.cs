/*
 * Shows a filter dialog that collects an account, an offset account, a unit code, a type, a year,
 * a period and a report template, and checks them. On OK it hides itself, copies the values into
 * StartUp's static fields and calls StartUp.QueryData. The first OK opens the result browse; later
 * OKs refresh that browse. The two converters turn a year and period into a date-range caption,
 * and a number into an opening-period or closing-period label.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using JalroTra;
using SmReport;

namespace COSXLSX.COKTSLKT
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Starts true, so the first OK makes QueryData build and show the browse. StartUp's Ctrl+L
        /// handler sets it to false before showing this form again, so later OKs rerun the existing
        /// command instead.
        /// </summary>
        public bool isFirstLoad = true;
        string M_LAN;

        # region submit action

        public FrmLoc()
        {
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();
                InitializeComponent();
                // The filter grid searches the table named here.
                GridSearch.tableList = "ct00";
                txtNam.Value = DateTime.Now.Date.Year;

                // Advanced field selection is on only when the command row's has_advfilter3 is
                // "1". StartUp.Run fills CommandInfo before it builds this form, so the value is
                // ready here.
                GridSearch.IsEnableSelectField = StartUp.CommandInfo["has_advfilter3"].ToString() == "1";
            }
            catch (Exception ex)
            {
                // A constructor error is shown, not thrown, so Run can still show the form.
                MessageBox.Show(ex.Message);
            }
        }

        //Load Form
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.IsEnableSelectField = StartUp.CommandInfo["has_advfilter3"].ToString() == "1";
            txtTk.IsFocus = true;
        }


        //Ok Button Click
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The account is required; an empty box stops the OK and returns focus to it.
            if (String.IsNullOrEmpty(txtTk.Text))
            {
                ExMessageBox.Show(2065, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return;
            }
            // A year of "0" gets its own message before the range check below.
            if (txtNam.Text.Trim() == "0")
            {
                ExMessageBox.Show(1070, StartupBase.SysObj, "Chưa vào năm báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return;
            }
            // Accepts years 1900 to 2078 inclusive. Anything outside is replaced with the current
            // year, and the user must press OK again.
            if (string.IsNullOrWhiteSpace(Convert.ToString(txtNam.Value)) || Convert.ToInt16(txtNam.Value) < 1900 || Convert.ToInt16(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(1075, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Text = DateTime.Now.Year.ToString();
                txtNam.Focus();
                return;
            }
            // The period must be 1 to 12. For example, 13 is replaced with the current month and
            // the OK stops.
            if (Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12)
            {
                ExMessageBox.Show(1085, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Text = DateTime.Now.Month.ToString();
                txtKy.Focus();
                return;
            }

            //--------
            try
            {
                //Kiem tra xem cbMauBC la loai gi?
                bool KindReport = true; //so dck, ps
                // Template value "1" gives false; any other value gives true. StartUp keeps this
                // choice as KindStyleReport so a Ctrl+L refresh can pass it on again.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    KindReport = false; //so smck, ltk,............                   

                // The form hides before the query because on the first run QueryData shows the
                // browse modally from inside this handler. The hidden form is kept so Ctrl+L can
                // show it again.
                Hide();

                // The raw editor values go to StartUp, which later uses them as stored-procedure
                // parameter values.
                StartUp.Year = txtNam.Value;
                StartUp.Month = txtKy.Value;

                StartupBase.SysObj.SetSysvar("M_THANG2", StartUp.Month);
                StartUp.tk = txtTk.Text.Trim();
                StartUp.tk_du = txttkdu.Text.Trim();
                StartUp.Ma_dvcs = txtMa_dvcs.Text.Trim();
                StartUp.Kieu = txt_kieu.Text;

                // Year and period are also put into the report properties.
                Report.Properties["M_NAM"] = txtNam.Value;
                Report.Properties["M_KY"] = txtKy.Value;

                // On the first load this call does not return until the browse window is closed.
                StartUp.QueryData(isFirstLoad, KindReport);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region other actions

        /// <summary>
        /// When a lookup box loses focus, its name label is filled from the matched row. The row's
        /// ten_tk is used when the language is "V", otherwise ten_tk2. The label is cleared when
        /// there is no match.
        /// </summary>
        private void AutoCompleteTexBox_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox _sende = sender as AutoCompleteTextBox;

            switch (_sende.Name)
            {
                case "txtTk":
                    if (txtTk.RowResult != null)
                    {
                        lblTentk.Text = StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
                    }
                    else
                    {
                        lblTentk.Text = "";
                    }
                    break;


                // The production-order box has no name label to update.
                case "txtLenhSX":
                    return;


                case "txttkdu":
                    if (txttkdu.RowResult != null)
                    {
                        lblTentkdu.Text = StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? txttkdu.RowResult["ten_tk"].ToString() : txttkdu.RowResult["ten_tk2"].ToString();
                    }
                    else
                    {
                        lblTentkdu.Text = "";
                    }
                    break;
            }
        }


        /// <summary>
        /// An empty, zero or out-of-range period is replaced with the current month. The DBNull and
        /// "0" tests run first, so the conversion is only reached for other values.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKy.Value == DBNull.Value || txtKy.Value.ToString() == "0" || Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12)
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same reset for the year, with the range 1900 to 2078.
            if (txtNam.Value == DBNull.Value || txtNam.Value.ToString() == "0" || Convert.ToInt32(txtNam.Value) < 1900 || Convert.ToInt32(txtNam.Value) > 2078)
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus lets typing replace the old value.
            txtKy.SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        #endregion
    }

    /// <summary>
    /// values[0] is the year and values[1] is the period. When both parse and are in range, the
    /// caption is "start -&gt; end" in short-date form, built from NgayTC's period bounds.
    /// Otherwise the caption is empty.
    /// </summary>
    class FromdateTodateConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            int nam, ky;
            if (int.TryParse(values[0].ToString(), out nam) && int.TryParse(values[1].ToString(), out ky))
            {
                // This range allows years up to 2079.
                if ((nam < 1900) || (nam > 2079) || (ky < 1) || (ky > 12))
                {
                    return "";
                }
                else
                {
                    DateTime tungay = NgayTC.StartOfPeriod(nam, ky);
                    DateTime denngay = NgayTC.EndOfPeriod(nam, ky);
                    return (String.Format("{0} -> {1}", tungay.ToShortDateString(), denngay.ToShortDateString()));
                }
            }
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,

        System.Globalization.CultureInfo culture)
        {
            // One-way only; converting back throws.
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// An integer 1 gives "Đầu kỳ", any other integer gives "Cuối kỳ", and a non-integer gives an
    /// empty string.
    /// </summary>
    class DauCuoiConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int dauCuoi;
            if (int.TryParse(value.ToString(), out dauCuoi))
            {
                if (dauCuoi == 1)
                    return "Đầu kỳ";
                else
                    return "Cuối kỳ";
            }
            else
                return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
