/*
 * A filter dialog that gathers a unit code, customer, account, currency and a date range, then
 * shows a name beside each code. On load it starts the lookups and fills the name labels from
 * their rows. It also queues a background count of `dmdvcs` rows that locks the unit box when only
 * one unit exists, and it preselects the default currency. The OK handler checks both dates and
 * their order before it sets `DialogResult`. Each LostFocus handler refreshes one name label. The
 * `IPhanbo` members expose the base form's filter values and turn a null code into an empty
 * string.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using SmReport;

namespace Arttpb
{
    /// <summary>
    /// Interaction logic for ArttpbLoc.xaml
    /// </summary>
    public partial class ArttpbLoc :FormFilter,IPhanbo
    {
        public ArttpbLoc()
        {
            InitializeComponent();
        }
       
       
       
        /// <summary>
        /// The name labels read `RowResult` right after the three `SearchInit` calls. So each label
        /// shows whatever row the lookup holds once it is set up, and it is empty when no row
        /// matched.
        /// </summary>
        private void ArttpbLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.SearchInit();
            txtMa_kh.SearchInit();
            txtTk.SearchInit();

            // When option `M_LAN` is "V" the label takes the `ten_*` column, and otherwise the
            // `ten_*2` column. For example, a non-"V" setting shows `ten_dvcs2`. The LostFocus
            // handlers make the same choice but read `StartupBase.M_LAN`.
            txtTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" :
                (SysObj.GetOption("M_LAN").ToString() == "V" ?
                    txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString());

            txtTen_kh.Text = txtMa_kh.RowResult == null ? "" :
                (SysObj.GetOption("M_LAN").ToString() == "V" ?
                    txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString());

            txtTen_tk.Text = txtTk.RowResult == null ? "" :
                (SysObj.GetOption("M_LAN").ToString() == "V" ?
                    txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString());

            // The count query is queued at Background priority on the dispatcher, so it runs on
            // the UI thread after pending higher-priority work. A count of 1 or 0 makes the unit
            // box read-only, and a count of 3 leaves it editable. If no table or row comes back,
            // the box is left unchanged.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var data = (SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand("select count(1) from dmdvcs")));
                if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                    txtMa_dvcs.IsReadOnly = ToDec(data.Tables[0].Rows[0][0]) <= 1;
            }
           ), System.Windows.Threading.DispatcherPriority.Background);

            // The default currency code is prefilled, focused and fully selected, so any typing
            // replaces it.
            txtMa_nt.Text =  StartUp.M_Ma_nt0;
            txtMa_nt.IsFocus = true;
            txtMa_nt.SelectAllOnFocus = true;
        }
       
        /// <summary>
        /// Returns 0 for null or DBNull. Any other value is unboxed straight to `int`, so it must
        /// be a boxed `int`, such as the `count(1)` result used above.
        /// </summary>
        public static int ToDec(object value)
        {

             if (value == null || value is DBNull) return 0;
            return (int)value;
        }


        /// <summary>
        /// The checks run in order: start date, end date, then their order. The first failure shows
        /// its own message code (-2605, -2610 or -2620), focuses the field at fault and returns.
        /// Only input that passes all three checks reaches `DialogResult = true`.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.Value == DBNull.Value ||
                txtNgay_ct1.Value == null ||
                txtNgay_ct1.IsValueValid == false ||
                txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(-2605, SysObj,
                            "Ngày lọc chứng từ không hợp lệ!",
                            SysObj.GetSysVar("M_FAST_VER").ToString(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                txtNgay_ct1.Focus();
                return;
            }

            if (txtNgay_ct2.Value == DBNull.Value ||
                    txtNgay_ct2.Value == null ||
                    txtNgay_ct2.IsValueValid == false ||
                    txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(-2610, SysObj,
                            "Ngày lọc chứng từ không hợp lệ!",
                            SysObj.GetSysVar("M_FAST_VER").ToString(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                return;
            }

            // Equal dates pass. A start date of the 5th with an end date of the 4th is rejected,
            // and focus moves to the end date.
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(-2620, SysObj,
                            "Ngày lọc chứng từ không hợp lệ!",
                            "",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                return;
            }
            DialogResult = true;

        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            // A missing name column throws inside the `try`. The message goes to debug output, and
            // the label keeps its previous text.
            AutoCompleteTextBox text = sender as AutoCompleteTextBox;

            if (text.RowResult == null)
            {
                txtTen_tk.Text = "";
            }
            else
            {
                try
                {
                    txtTen_tk.Text = (StartupBase.M_LAN.Equals("V")) ? text.RowResult["ten_tk"].ToString() : text.RowResult["ten_tk2"].ToString();
                }
                catch (Exception ey)
                {
                    System.Diagnostics.Debug.WriteLine(ey.Message);
                }
            }
        }

        private void txtTk_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox text = sender as AutoCompleteTextBox;

            if (text.RowResult == null)
            {
                txtTen_tk_tt.Text = "";
            }
            else
            {
                try
                {
                    txtTen_tk_tt.Text = (StartupBase.M_LAN.Equals("V")) ? text.RowResult["ten_tk"].ToString() : text.RowResult["ten_tk2"].ToString();
                }
                catch (Exception ey)
                {
                    System.Diagnostics.Debug.WriteLine(ey.Message);
                }
            }
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox text = sender as AutoCompleteTextBox;
            // The typed code is upper-cased before the lookup row is read, so "abc" is shown as
            // "ABC".
            text.Text = text.Text.ToUpper();

            if (text.RowResult == null)
            {
                txtTen_kh.Text = "";
            }
            else
            {
                try
                {
                    txtTen_kh.Text = (StartupBase.M_LAN.Equals("V")) ? text.RowResult["ten_kh"].ToString() : text.RowResult["ten_kh2"].ToString();
                }
                catch (Exception ey)
                {
                    System.Diagnostics.Debug.WriteLine(ey.Message);
                }
            }
        }

       
      
       
        private void txtMa_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox text = sender as AutoCompleteTextBox;
            text.Text = text.Text.ToUpper();

            if (text.RowResult == null)
            {
                txtTen_nt.Text = "";
            }
            else
            {
                try
                {
                    txtTen_nt.Text = (StartupBase.M_LAN.Equals("V")) ? text.RowResult["ten_nt"].ToString() : text.RowResult["ten_nt2"].ToString();
                }
                catch (Exception ey)
                {
                    System.Diagnostics.Debug.WriteLine(ey.Message);
                }
            }
        }

       
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox text = sender as AutoCompleteTextBox;

            if (text.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    txtTen_dvcs.Text = (StartupBase.M_LAN.Equals("V")) ? text.RowResult["ten_dvcs"].ToString() : text.RowResult["ten_dvcs2"].ToString();
                }
                catch (Exception ey)
                {
                    System.Diagnostics.Debug.WriteLine(ey.Message);
                }
            }
        }

       

       

        #region --IPhanbo


        /// <summary>
        /// Reads the base form's `M_MA_KH` and returns an empty string when it is null.
        /// </summary>
        public string Ma_kh
        {
            get { return (M_MA_KH == null) ? "" : M_MA_KH.ToString(); }
            set { M_MA_KH = value; }
        }


        public string Ma_Dvcs
        {
            get { return (M_MA_DVCS == null) ? "" : M_MA_DVCS.ToString(); }
            set { M_MA_DVCS = value; }
        }

        string _tv;
        public string TitleView
        {
            get { return _tv; }
            set { _tv = value; }
        }


        /// <summary>
        /// The explicit `IPhanbo` members only forward to the base form's fields. They are
        /// reachable only through an `IPhanbo` reference.
        /// </summary>
        object IPhanbo.M_NGAY_CT1
        {
            get {

                return base.M_NGAY_CT1;
            }
            set { base.M_NGAY_CT1=  value; }
        }

        object IPhanbo.M_NGAY_CT2
        {
            get {
                return base.M_NGAY_CT2;
            }
            set { base.M_NGAY_CT2 = value; }
        }

        object IPhanbo.M_TK
        {
            get {

                return base.M_TK;
            }
            set { base.M_TK = value; }
        }
        #endregion
    }
}
