/*
 * Collects filter values in a dialog and exposes them through IPhanbo to StartUp, which reads them
 * after ShowDialog returns. On load it initialises the lookup boxes, fills each name label from
 * the matched row and seeds the currency box. In a later background pass it locks txtMa_dvcs when
 * table dmdvcs holds at most one row. LostFocus handlers refresh the labels the same way, and OK
 * closes the dialog only when both dates are valid and ordered.
 */
using System;
using System.Windows;
using System.Data;
using JalroTra;
using SmReport;

namespace Apttpb
{
    /// <summary>
    /// Interaction logic for ApttpbLoc.xaml
    /// </summary>
    public partial class ApttpbLoc : FormFilter, IPhanbo
    {
        public ApttpbLoc()
        {
            InitializeComponent();
        }

        private void ApttpbLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kh.SearchInit();
            txtTk.SearchInit();
            txtMa_dvcs.SearchInit();

            // When a lookup matched a row, the label takes the plain column if option M_LAN is "V"
            // and the "2" column otherwise; for example, M_LAN "E" shows ten_kh2. No match leaves
            // the label empty.
            txtTen_kh.Text = txtMa_kh.RowResult == null
                                ? ""
                                : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                                      ? txtMa_kh.RowResult["ten_kh"].ToString()
                                      : txtMa_kh.RowResult["ten_kh2"].ToString();
            txtTen_tk.Text = txtTk.RowResult == null
                                 ? ""
                                 : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                                       ? txtTk.RowResult["ten_tk"].ToString()
                                       : txtTk.RowResult["ten_tk2"].ToString();
            txtTen_dvcs.Text = txtMa_dvcs.RowResult == null
                                   ? ""
                                   : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                                         ? txtMa_dvcs.RowResult["ten_dvcs"].ToString()
                                         : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();

            // BeginInvoke at Background priority returns at once, so the count query runs on the
            // UI thread only after this handler and pending higher-priority work such as layout
            // have finished.
            Dispatcher.BeginInvoke(new Action(() =>
                                                  {
                                                      DataSet ds = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand("select count(1) from dmdvcs"));
                                                      if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                                      {
                                                          // A count of 0 or 1 locks the box and a count of 3
                                                          // leaves it editable; with no table or row the box
                                                          // keeps its current state.
                                                          txtMa_dvcs.IsReadOnly = ToDec(ds.Tables[0].Rows[0][0]) <= 1;
                                                      }
                                                  }), System.Windows.Threading.DispatcherPriority.Background);

            txtMa_nt.Text = StartUp.M_Ma_nt0;
            txtMa_nt.IsFocus = true;

        }

        /// <summary>
        /// Maps null and DBNull to 0 and unboxes anything else directly, which succeeds only when
        /// the boxed value is an int.
        /// </summary>
        public static int ToDec(object value)
        {
            if (value == null || value is DBNull)
                return 0;
            return (int)value;
        }

        /// <summary>
        /// Checks run in order: start date, end date, then range. The first failure shows its coded
        /// message, focuses a box and leaves the dialog open. Equal dates pass because only a start
        /// later than the end is rejected.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The null and DBNull tests short-circuit before ToString, so the empty-text test
            // never runs on a missing value.
            if (txtNgay_ct1.Value is DBNull || txtNgay_ct1.Value == null || !txtNgay_ct1.IsValueValid || txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(-1225, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct1.Focus();
                return;
            }
            if (txtNgay_ct2.Value is DBNull || txtNgay_ct2.Value == null || !txtNgay_ct2.IsValueValid || txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(-1230, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                return;
            }

            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(-1240, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
                return;
            }

            // Setting DialogResult closes the dialog and makes ShowDialog return true, which
            // StartUp.Show needs before it runs the query.
            DialogResult = true;
        }

        /// <summary>
        /// Null maps to an empty string so Pb_tt can trim it and append "%" without a null check;
        /// an empty code is sent as "%" alone.
        /// </summary>
        public string Ma_kh
        {
            get { return M_MA_KH == null ? "" : M_MA_KH.ToString(); }
            set { M_MA_KH = value; }
        }

        public string Ma_Dvcs
        {
            get { return M_MA_DVCS == null ? "" : M_MA_DVCS.ToString(); }
            set { M_MA_DVCS = value; }
        }

        public string TitleView
        {
            get { return Title; }
            set { Title = value; }
        }

        public AutoCompleteTextBox p_txtTk_tt
        {
            get { return txtTk_tt; }
            set { txtTk_tt = value; }
        }

        /// <summary>
        /// Explicit IPhanbo members are reachable only through the interface; Pb_tt casts both
        /// dates to DateTime, so they must hold boxed DateTime values by then.
        /// </summary>
        object IPhanbo.M_NGAY_CT1
        {
            get { return M_NGAY_CT1; }
            set { M_NGAY_CT1 = value; }
        }

        object IPhanbo.M_NGAY_CT2
        {
            get { return M_NGAY_CT2; }
            set { M_NGAY_CT2 = value; }
        }

        /// <summary>
        /// Pb_tt calls ToString on this value, so it must be non-null when the query is built.
        /// </summary>
        object IPhanbo.M_TK
        {
            get { return M_TK; }
            set { M_TK = value; }
        }

        /// <summary>
        /// No match clears the label. An exception inside the try, such as a missing name column,
        /// is swallowed and the label keeps its previous text.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtMahg = sender as AutoCompleteTextBox;
            if (txtMahg.RowResult == null)
            {
                txtTen_tk.Text = "";
                return;
            }
            try
            {
                txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ? txtMahg.RowResult["ten_tk"].ToString() : txtMahg.RowResult["ten_tk2"].ToString();
            }
            catch (Exception er)
            {
            }
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtMahg = sender as AutoCompleteTextBox;
            // This handler and txtMa_nt_LostFocus upper-case the typed code before the match
            // check, so the text changes even when nothing matched.
            txtMahg.Text = txtMahg.Text.ToUpper();
            if (txtMahg.RowResult == null)
            {
                txtTen_kh.Text = "";
                return;
            }
            try
            {
                txtTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMahg.RowResult["ten_kh"].ToString() : txtMahg.RowResult["ten_kh2"].ToString();
            }
            catch (Exception er)
            {
            }
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtMadvcs = sender as AutoCompleteTextBox;
            if (txtMadvcs.RowResult == null)
            {
                txtTen_dvcs.Text = "";
                return;
            }
            try
            {
                txtTen_dvcs.Text = StartupBase.M_LAN.Equals("V") ? txtMadvcs.RowResult["ten_dvcs"].ToString() : txtMadvcs.RowResult["ten_dvcs2"].ToString();
            }
            catch (Exception er)
            {
            }
        }

        private void txtMa_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtMant = sender as AutoCompleteTextBox;
            txtMant.Text = txtMant.Text.ToUpper();
            if (txtMant.RowResult == null)
            {
                txtTen_nt.Text = "";
                return;
            }
            try
            {
                txtTen_nt.Text = StartupBase.M_LAN.Equals("V") ? txtMant.RowResult["ten_nt"].ToString() : txtMant.RowResult["ten_nt2"].ToString();
            }
            catch (Exception er)
            {
            }
        }

        private void txtTk_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtMahg = sender as AutoCompleteTextBox;
            if (txtMahg.RowResult == null)
            {
                txtTen_tk_tt.Text = "";
                return;
            }
            try
            {
                txtTen_tk_tt.Text = StartupBase.M_LAN.Equals("V") ? txtMahg.RowResult["ten_tk"].ToString() : txtMahg.RowResult["ten_tk2"].ToString();
            }
            catch (Exception er)
            {
            }
        }


    }
}
