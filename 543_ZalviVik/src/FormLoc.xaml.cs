/*
 * Collects filter criteria for querying vouchers: date and number ranges, customer, unit, book
 * code, user scope, status and processing mode. On confirm it validates them, builds a SQL WHERE
 * clause, hides itself and passes everything to StartUp.QueryData. ReloadFilter runs in the
 * background after loading and again on mode changes. It sets both the ma_ct restriction held in
 * autoCompletect and the lookup filter of txtma_qs, so GetFilter relies on it having run first.
 * GetFilter also writes ma_ct_filter and StartUp.M_DVCS as side effects. Closing the window shuts
 * down the whole application.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using FA11Einvoice;
using DalnoLio;
using LorlaNor;
using SmReport4;
using Sys = DalnoLio.Sys;
using Sql = DalnoLio.Sql;

namespace ZalviVik
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        /// <summary>
        /// Static and shared across instances; assigned from the XAML resource in
        /// TransactionFrm_Loaded, with Value true only when its Text equals "1".
        /// </summary>
        public static CodeValueBindingObject M_PH_HDDT_HD4;
        /// <summary>
        /// WHERE clause from the last GetFilter call made by btnNhan_Click; stays null until the
        /// criteria first pass CheckValid.
        /// </summary>
        public string filter;
        /// <summary>
        /// Replaced by a new instance on every ReloadFilter call, and only its Filter string is
        /// used. It is null before the first ReloadFilter, in which case GetFilter adds no ma_ct
        /// condition.
        /// </summary>
        private AutoCompleteTextBox autoCompletect;
        /// <summary>
        /// Defaults to 0 through the metadata below; TransactionFrm_Loaded overwrites it with the
        /// M_LIMIT_PACKAGES system variable converted by Sys.Data.ToInt.
        /// </summary>
        public int M_LIMIT_PACKAGES
        {
            get { return (int)GetValue(M_LIMIT_PACKAGESProperty); }
            set { SetValue(M_LIMIT_PACKAGESProperty, value); }
        }

        // Using a DependencyProperty as the backing store for M_LIMIT_PACKAGES.This enables animation, styling, binding, etc...
        public static readonly DependencyProperty M_LIMIT_PACKAGESProperty =
            DependencyProperty.Register("M_LIMIT_PACKAGES", typeof(int), typeof(FormLoc), new UIPropertyMetadata(0));


        /// <summary>
        /// Defaults to 0; set in TransactionFrm_Loaded from the M_LIMIT_HDDT system variable, like
        /// M_LIMIT_PACKAGES.
        /// </summary>
        public int M_LIMIT_HDDT
        {
            get { return (int)GetValue(M_LIMIT_HDDTProperty); }
            set { SetValue(M_LIMIT_HDDTProperty, value); }
        }

        // Using a DependencyProperty as the backing store for M_LIMIT_HDDT.This enables animation, styling, binding, etc...
        public static readonly DependencyProperty M_LIMIT_HDDTProperty =
            DependencyProperty.Register("M_LIMIT_HDDT", typeof(int), typeof(FormLoc), new UIPropertyMetadata(0));
        /// <summary>
        /// Reset to "" by each GetFilter call. It is then set to the giatri1 cell of the first
        /// GridSearch row whose column_id is "ma_ct", but only when the grid produced a non-empty
        /// first filter string.
        /// </summary>
        public string ma_ct_filter = "";
        /// <summary>
        /// Filled by btnNhan_Click: index 0 holds the txtXuLy value and index 1 the txtTrangThai
        /// value. The same array instance is passed to QueryData each time.
        /// </summary>
        public string[] xuly = new string[2];
        public FormLoc()
        {
            InitializeComponent();
            // For the non-Vietnamese layout the window is widened to 910 and the dklgrd column
            // widths are replaced.
            if (!StartupBase.IsVie)
            {
                TransactionFrm.Width = 910;
                dklgrd.SetValue(GridLayout.ColumnWidthsProperty, "140,38,12,90,12,*,140");
            }
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // FindResource throws if the key is missing, so the XAML must define M_PH_HDDT_HD4.
            M_PH_HDDT_HD4 = (CodeValueBindingObject)FindResource("M_PH_HDDT_HD4");
            M_PH_HDDT_HD4.Text = StartUp.M_PH_HDDT_HD4;
            M_PH_HDDT_HD4.Value = M_PH_HDDT_HD4.Text == "1";
            txtNguoiSD.Value = StartUp.M_LOC_NSD;

            txtXuLy.Focus();
            // GridSearch must know its table before GetFilter calls _GenerateSQLString.
            GridSearch.tableList = "v_ct70";

            txtMaKhach.SearchInit();
            // The label column depends on the language: "V" reads ten_kh, any other value reads
            // ten_kh2.
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            // The handler is called directly with null event args; it ignores e and does work only
            // when txtMaDVCS reports IsDataChanged.
            txtMaDVCS_PreviewLostFocus(txtMaDVCS, null);
            txtma_qs.SearchInit();
            M_LIMIT_PACKAGES = Sys.Data.ToInt(StartupBase.SysObj.GetSysVar("M_LIMIT_PACKAGES").ToString());
            M_LIMIT_HDDT = Sys.Data.ToInt(StartupBase.SysObj.GetSysVar("M_LIMIT_HDDT").ToString());

            // Queued at Background priority so ReloadFilter runs after higher-priority dispatcher
            // work already queued, when the mode and date controls hold their loaded values.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                ReloadFilter();
            }));
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                filter = GetFilter();
                TxtStartDateTime.ValueToDisplayTextConverter = TxtStartDateTime.ValueToDisplayTextConverter;
                // The form is hidden rather than closed, because the Closed handler shuts down the
                // application.
                Hide();
                string ma_ct = txtMaCT.Text.Trim();
                xuly[0] = txtXuLy.Value.ToString();
                xuly[1] = txtTrangThai.Value.ToString();
                // The report template value goes through int.Parse, which throws on non-numeric
                // text; the two package limits go through Sys.Data.ToInt instead.
                StartUp.QueryData(true,xuly, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, ma_ct_filter, int.Parse(cbMauBaoCao2.Value.ToString()), txtma_qs.Text.Trim(), Sys.Data.ToInt(txtMaxPackages.Value), Sys.Data.ToInt(txtMaxPackage.Value));
            }
        }

        /// <summary>
        /// Each check is guarded by flag, so only the first failing check shows its message and
        /// moves focus. For example, an empty start date shows message 50 and skips every later
        /// check. Only when all field checks pass is the unit's e-invoice account read and loaded
        /// into EInfo.
        /// </summary>
        private bool CheckValid()
        {
            bool flag = true;
            if (flag && string.IsNullOrEmpty(txtXuLy.Value.ToString())) 
            { 
                ExMessageBox.Show(101, "Chưa vào xử lý!", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
                flag = false;
                txtXuLy.Focus();
            }

            if (flag && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                TxtStartDateTime.Focus();
            }
            if (flag && TxtStartDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            if (flag && (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                TxtEndDateTime.Focus();
            }
            if (flag && TxtEndDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(70, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }

            // The casts are reached only when both date values are non-null and IsValueValid, so
            // both are expected to hold DateTime values here.
            if (flag && (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            // CheckLostFocus is used here as the validity test of the lookup box; it also runs for
            // an empty customer code.
            if(flag && !txtMaKhach.CheckLostFocus()) 
            {
                ExMessageBox.Show(80, "Mã khách không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtMaKhach.IsFocus = true;
            }

            if(flag && (txtMaDVCS.Text == null || txtMaDVCS.Text.ToString() == ""))
            {
                ExMessageBox.Show(90, "Mã đơn vị cơ sở không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtMaDVCS.IsFocus = true;
            }

            
            if (flag && string.IsNullOrEmpty(txtma_qs.Text.Trim()))
            {
                ExMessageBox.Show(3017, "Chưa vào quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtma_qs.IsFocus = true;
            }
            if (flag && !txtma_qs.CheckLostFocus())
            {
                ExMessageBox.Show(3020, "Quyển chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtma_qs.IsFocus = true;
            }

            if (flag)
            {
                // Runs the inforConnectService procedure with the trimmed unit code as a Char
                // parameter. An empty first result table means no e-invoice account is declared
                // for that unit.
                System.Data.SqlClient.SqlCommand sql = new System.Data.SqlClient.SqlCommand();
                sql.CommandText = "EXEC inforConnectService @ma_dvcs";
                sql.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.Char).Value = txtMaDVCS.Text.Trim();
                DataSet ds = Sql.ExcuteReader(sql);
                if (ds.Tables[0].Rows.Count == 0)
                {
                    ExMessageBox.Show(3011, "Đơn vị [" + txtMaDVCS.Text.Trim() + "] chưa khai báo tài khoản hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    txtMaDVCS.IsFocus = true;
                    // Returns at once, so EInfo is not touched for a unit without an account.
                    return flag;
                }
                // The service link, proxy and unit are assigned to EInfo before Load receives the
                // dataset.
                EInfo.urlFastService = StartupBase.SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
                EInfo.proxyServer = StartupBase.SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
                EInfo.Unit = txtMaDVCS.Text.Trim();
                EInfo.Load(ds);
            }

            if (flag && string.IsNullOrEmpty(txtma_qs.Text.Trim()))
            {
                ExMessageBox.Show(3017, "Chưa vào quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtma_qs.IsFocus = true;
            }
            if (flag && !txtma_qs.CheckLostFocus())
            {
                ExMessageBox.Show(3020, "Quyển chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtma_qs.IsFocus = true;
            }

            return flag;
        }

        public string GetFilter()
        {
            // The so_ct column width is used to left-pad the number bounds. For example, with
            // width 12, "123" becomes nine spaces followed by "123", so the string comparison runs
            // at the column's width.
            int i = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // Starting with " 1=1 " lets every following condition be appended uniformly with "
            // AND ".
            string FilterTemp = " 1=1 ";
            if (!(string.IsNullOrEmpty(TxtStartDateTime.Text))) FilterTemp += " AND ngay_ct >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime));
            if (!(string.IsNullOrEmpty(TxtEndDateTime.Text))) FilterTemp += " AND ngay_ct <= " + ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime));
            if(!(string.IsNullOrEmpty(txtSoCtBatDau.Text))) FilterTemp += " AND so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(i, ' ').Replace("'", "''") + "'";
            if (!(string.IsNullOrEmpty(txtSoCtKetThuc.Text))) FilterTemp += " AND so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(i, ' ').Replace("'", "''") + "'";
            // A prefix LIKE match on the untrimmed text: "KH" matches every code starting with KH,
            // and any trailing spaces become part of the pattern.
            if (!(string.IsNullOrEmpty(txtMaKhach.Text))) FilterTemp += " AND ma_kh Like '" + txtMaKhach.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtma_qs.Text)) FilterTemp += " AND ma_qs = '" + txtma_qs.Text.Trim().Replace("'", "''") + "'";
            
            // "1" restricts on user_id0 and "2" on user_id, both compared to the current user id;
            // any other value adds no user condition.
            switch (txtNguoiSD.Text.Trim())
            {
                case "1":
                    FilterTemp += " and user_id0 = " + Sys.User.M_User_Id;
                    break;
                case "2":
                    FilterTemp += " and user_id = " + Sys.User.M_User_Id;
                    break;
            }
            if (!(string.IsNullOrEmpty(txtMaDVCS.Text)))
            {
                FilterTemp += " AND ma_dvcs Like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
                // Side effect: the selected unit is also stored in StartUp.M_DVCS for later use.
                StartUp.M_DVCS = txtMaDVCS.Text.Trim();
            }
            if (!(string.IsNullOrEmpty(txtTrangThai.Text)))
            {
                // Status "1" maps to tinh_trang_hddt = 2 and "2" maps to 3; any other value is
                // used as given, so "0" yields tinh_trang_hddt = 0.
                if (txtTrangThai.Text.Trim().Equals("1"))
                    FilterTemp += " AND tinh_trang_hddt = 2";
                else if(txtTrangThai.Text.Trim().Equals("2"))
                    FilterTemp += " AND tinh_trang_hddt = 3";
                else
                    FilterTemp += " AND tinh_trang_hddt = " + txtTrangThai.Value?.ToString();
            }

            // Adds the ma_ct list chosen by ReloadFilter for the current mode, when one was set.
            if (autoCompletect != null)
            {
                string filterPlus = autoCompletect.Filter;
                if (!string.IsNullOrEmpty(filterPlus))
                    FilterTemp += " AND " + filterPlus;
            }
            ma_ct_filter = "";
            // arrStrFilter is read only after _GenerateSQLString has refreshed it from the search
            // grid.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    FilterTemp += " AND " + GridSearch.arrStrFilter[0];
                    // Scans the search grid rows for the one whose column_id is "ma_ct"; only the
                    // first match supplies ma_ct_filter.
                    var dr = GridSearch.GrdSearch.Records.Cast<DataRecord>().Where(x => (x.DataItem as DataRowView)["column_id"].ToString().Trim() == "ma_ct").ToArray();
                    if(dr.Length > 0)
                    ma_ct_filter = dr[0].Cells["giatri1"].Value.ToString().Trim();
                }
            }
            return FilterTemp;
        }

        /// <summary>
        /// Hàm chuyển đổi kiểu của filter tương ứng với kiểu dữ liệu (chủ yếu cho kiểu ngày)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="ValueType"></param>
        /// <returns></returns>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string s = "";
            // Switches on the full type name. Strings are quoted with apostrophes doubled, and
            // DateTime becomes an eight-digit year-month-day literal in quotes. Other types are
            // quoted from their ToString with no escaping. Every call in this form passes
            // typeof(DateTime), so a null value fails on the unboxing cast.
            switch (ValueType.ToString())
            {
                case "System.String":
                    s = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    s = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    s = string.Format("'{0}'", value);
                    break;
            }
            return s;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the customer name when the lookup found no row, so a stale name is not shown.
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else lblTenKhach.Text = "";
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form, which through TransactionFrm_Closed ends the application.
            if (e.Key.Equals(Key.Escape)) Close();
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            // Shutting down here makes Cancel, Escape and the window close button all exit the
            // program.
            App.Current.Shutdown();
        }

        /// <summary>
        /// Processing modes "1", "2" and "3" each pick a list of ma_ct codes for GetFilter and a
        /// matching list for the book lookup; any other mode leaves both unset and only
        /// re-initialises the lookup.
        /// </summary>
        private void ReloadFilter()
        {
            try
            {
                string xuly = txtXuLy.Value.ToString().Trim();
                // A fresh instance each call drops the previous mode's ma_ct list before the new
                // one is set.
                autoCompletect = new AutoCompleteTextBox();

                if (autoCompletect != null)
                {
                    switch (xuly)
                    {
                        case "1":
                            autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HD8','HDR','HD4','PXF')";
                            break;
                        case "2":
                            autoCompletect.Filter = " ma_ct in ('HD3','PNF','HD8','HDR','HD4', 'HD5','HD7')";
                            break;
                        case "3":
                            autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','PNF','HD8','HDR','HD4', 'HD5','PXF')";
                            break;
                    }
                }

                // A book qualifies for the start date when ngay_qs1 is on or after it, when
                // ngay_qs2 is null, or when ngay_qs2 is on or after it.
                string Filter = " AND (ngay_qs1 >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime)) + 
                                             " OR ngay_qs2 is null OR ngay_qs2 >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime)) + ")";

                switch (xuly)
                {
                    case "1":
                        // The book must be active with status 1 and list one of the mode's codes
                        // in ma_cts. Either the current user is assigned to it in dmuserqs, or it
                        // has no dmuserqs rows at all. Its unit must equal the selected one or be
                        // blank.
                        txtma_qs.Filter = string.Format("([status] = 1 AND [dbo].[ListExist](v_dmqshddt.ma_cts, 'HDA;HD1;HD3;HD4;HD8;HDR;PXF', ';') = 1 AND (((EXISTS (SELECT * FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs AND [user_id] = {0})) OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = ma_qs)))) AND (ma_dvcs ='{1}' OR isnull(ma_dvcs,'') = '') {2}", StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString(), txtMaDVCS.Text.Trim().Replace("'", "''"), Filter);
                        break;

                    case "2":
                        txtma_qs.Filter = string.Format("([status] = 1 AND [dbo].[ListExist](v_dmqshddt.ma_cts, 'HD3;HD4;PNF;HD5;HD7;HD8;HDR', ';') = 1 AND (((EXISTS (SELECT * FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs AND [user_id] = {0})) OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = ma_qs)))) AND (ma_dvcs ='{1}' OR isnull(ma_dvcs,'') = '') {2}", StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString(), txtMaDVCS.Text.Trim().Replace("'", "''"), Filter);
                        break;
                    case "3":
                        txtma_qs.Filter = string.Format("([status] = 1 AND [dbo].[ListExist](v_dmqshddt.ma_cts, 'HDA;HD1;HD3;HD4;PNF;HD5;HD7;HD8;HDR;PXF', ';') = 1 AND (((EXISTS (SELECT * FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs AND [user_id] = {0})) OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = ma_qs)))) AND (ma_dvcs ='{1}' OR isnull(ma_dvcs,'') = '') {2}", StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString(), txtMaDVCS.Text.Trim().Replace("'", "''"), Filter);
                        break;        
                }
                // Re-initialises the lookup so the new filter takes effect.
                txtma_qs.SearchInit();
            }
            catch (Exception)
            {
                
            }
        }

        private void txtXuLy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A new mode changes both code lists, and the status is reset to 0 because its meaning
            // is tied to the mode.
            ReloadFilter();
            txtTrangThai.Value = 0;
        }

        private void txtNguoiSD_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty user scope falls back to 1, the creator restriction in GetFilter.
            if (string.IsNullOrEmpty(txtNguoiSD.Text.Trim())) txtNguoiSD.Value = 1;
        }

        private void txtTrangThai_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty status falls back to 0.
            if (string.IsNullOrEmpty(txtTrangThai.Text.Trim())) txtTrangThai.Value = 0;
        }

        private void txtMaDVCS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Acts only when the unit code actually changed.
            if (txtMaDVCS.IsDataChanged)
            {
                // Focus moves to the book box at Background priority, after the current focus
                // change completes, and only when a book code is already entered.
                Dispatcher.BeginInvoke(new Action(() => {
                                              if (!string.IsNullOrEmpty(txtma_qs.Text.Trim())) txtma_qs.IsFocus = true;
                                          }), DispatcherPriority.Background);
                // Uses the widest code list and no date clause regardless of mode. ReloadFilter
                // replaces it when the book box gains focus with a start date entered.
                txtma_qs.Filter = string.Format("([status] = 1 AND [dbo].[ListExist](v_dmqshddt.ma_cts, 'HDA;HD1;HD3;HD4;PNF;HD5;HD7;HD8;HDR;PXF', ';') = 1 AND (((EXISTS (SELECT * FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs AND [user_id] = {0})) OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = ma_qs)))) AND (ma_dvcs ='{1}' OR isnull(ma_dvcs,'') = '')", StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString(), txtMaDVCS.Text.Trim().Replace("'", "''"));
                // Revalidates the current book code against the filter of the new unit.
                txtma_qs.CheckLostFocus();
                txtma_qs.SearchInit();
            }
        }

        private void txtMaCT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtMaCT.Text))
            {
                // Shows ten_ct or ten_ct2 by language, and clears the label when the code has no
                // matching row.
                if (txtMaCT.RowResult != null)
                    lblTenCT.Text = StartupBase.M_LAN.Equals("V") ? txtMaCT.RowResult["ten_ct"].ToString() : txtMaCT.RowResult["ten_ct2"].ToString();
                else lblTenCT.Text = "";
            }
            else
            {
                lblTenCT.Text = string.Empty;
            }
        }

        private void txtma_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // An empty book code leaves the existing label text unchanged; only a non-empty code
            // updates or clears it.
            if (!String.IsNullOrEmpty(txtma_qs.Text))
            {
                if (txtma_qs.RowResult != null)
                    lblten_qs.Text = StartupBase.M_LAN.Equals("V") ? txtma_qs.RowResult["ten_qs"].ToString() : txtma_qs.RowResult["ten_qs2"].ToString();
                else lblten_qs.Text = string.Empty;
            }
        }

        private void txtma_qs_PreviewGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Rebuilds the filters each time the book box gains focus, provided a start date is
            // typed. The lookup then reflects the current mode, unit and start date, and
            // autoCompletect is recreated.
            if (TxtStartDateTime.Text != "")
                ReloadFilter();
        }
    }
}
