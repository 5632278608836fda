/*
 * Collects query criteria (date range, document number range, customer, unit, book, user, status
 * and txtXuLy mode), validates them, turns them into a SQL WHERE fragment and passes it to
 * StartUp.QueryData. On load it copies two StartUp settings into static binding resources, sets
 * input masks and queues ReloadFilter at background priority. The txtXuLy value drives both the
 * ma_ct list that ReloadFilter builds and the default status. Changing the unit rebuilds the book
 * lookup's filter. On OK, CheckValid runs first and also loads e-invoice connection data into
 * FA11Einvoice.EInfo; GetFilter then builds the filter, and the form hides instead of closing,
 * because closing shuts down the application.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using SmReport;
using SmErrorLib;

namespace ELDELOR_hddt
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        /// <summary>
        /// Holds the WHERE fragment from the last successful OK click; it is overwritten by each
        /// GetFilter result.
        /// </summary>
        public string filter;
        /// <summary>
        /// Static, so every instance of this form shares it; each Loaded run replaces it with the
        /// XAML resource of the same key.
        /// </summary>
        public static CodeValueBindingObject M_PH_HDDT_HD4;
        public static CodeValueBindingObject M_TT_AD_HDDT;
        /// <summary>
        /// Set by GetFilter from the search grid's ma_ct row; used as the document code only when
        /// txtMaCT is blank.
        /// </summary>
        public string ma_ct_filter = "";
        /// <summary>
        /// Never shown on screen; it only carries the Filter string set by ReloadFilter, and stays
        /// null until ReloadFilter first runs.
        /// </summary>
        AutoCompleteTextBox autoCompletect;
        /// <summary>
        /// Index 0 receives txtXuLy's value and index 1 receives txtTrangThai's value, and both are
        /// passed to QueryData.
        /// </summary>
        public string[] xuly = new string[2];
        public FormLoc()
        {
            InitializeComponent();
            // Set in the constructor so that Loaded can hand the same SysObj to txtMaKhach and
            // GridSearch.
            this.BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            M_PH_HDDT_HD4 = (CodeValueBindingObject)FindResource("M_PH_HDDT_HD4");
            M_PH_HDDT_HD4.Text = StartUp.M_PH_HDDT_HD4;
            // Value becomes true only when the text is exactly "1".
            M_PH_HDDT_HD4.Value = (M_PH_HDDT_HD4.Text == "1") ? true : false;

            M_TT_AD_HDDT = (CodeValueBindingObject)FindResource("M_TT_AD_HDDT");
            M_TT_AD_HDDT.Text = StartUp.M_TT_AD_HDDT;
            // The logic is inverted compared with the line above: "1" maps to 0, so Value is
            // false; any other text, for example "2", maps to 1, so Value is true.
            M_TT_AD_HDDT.Value = (StartUp.M_TT_AD_HDDT.Equals("1") ? 0 : 1) == 1 ? true : false;
            // Prefills the document code, then calls the lost-focus handler directly so lblTenCT
            // shows the name without waiting for a focus change.
            this.txtMaCT.Text = StartUp._Para;
            txtMaCT_LostFocus(sender, e);
            this.txtMaKhach.SysObj = BindingSysObj;
            txtXuLy.Focus();
            this.GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_ct70";
            LorlaNor.SysFunc.LoadIcon(this);

            txtMaKhach.SearchInit();
            // M_LAN "V" selects ten_kh; any other language selects ten_kh2.
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();

            // Passing null is acceptable because the handler never reads its event args; it acts
            // only if txtMaDVCS reports IsDataChanged.
            txtMaDVCS_PreviewLostFocus(txtMaDVCS, null);

            txtma_qs.SearchInit();
            // When the setting is "2", txtXuLy is limited to 1, 3 or 9 and the status field to 0
            // or 1, with matching description text.
            if (StartUp.M_TT_AD_HDDT.Equals("2"))
            {
                txtXuLy.InputMask = "1,3,9";
                txtXuLyDes.Text = StartupBase.M_LAN.Equals("V")
                ? "1 - Phát hành, 3 - Thay thế, 9 - Hủy"
                : "1 - Release, 3 - Replace, 9 - Cancel";
                txtTrangThai.InputMask = "0,1";
                txtTrangThaiDes.Text = StartupBase.M_LAN.Equals("V")
                ? "0 - Chưa phát hành, 1 - Đã phát hành"
                : "0 - Not release, 1 - Released";
            }
            // Queued at Background priority so it runs after the current load work, and reads
            // txtXuLy's value at that later point.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
            delegate()
            {
                ReloadFilter();
            }));
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {

            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                filter = GetFilter();
                // A date is written into row 0 of dtInfo only when it differs from
                // default(DateTime); that row must already exist.
                if (TxtStartDateTime.dValue != new DateTime())
                StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;
                
                if (TxtEndDateTime.dValue != new DateTime())
                StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;

                // The form hides instead of closing, because Closed calls Application.Shutdown.
                this.Hide();

                string ma_ct = txtMaCT.Text.Trim();
                xuly[0] = txtXuLy.Value.ToString();
                xuly[1] = txtTrangThai.Value.ToString();
                // A typed document code takes precedence over the one taken from the grid.
                // cbMauBaoCao2.Value must parse as an int, or int.Parse throws.
                StartUp.QueryData(true, xuly, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, string.IsNullOrEmpty(ma_ct) ? ma_ct_filter : ma_ct, int.Parse(cbMauBaoCao2.Value.ToString()), txtma_qs.Text.Trim());
            }

        }

        /// <summary>
        /// Each check is guarded by valid, so only the first failing rule shows its message and
        /// moves focus; after that, the method returns false.
        /// </summary>
        private bool CheckValid()
        {
            bool valid = true;

            if (valid && string.IsNullOrEmpty(txtXuLy.Value.ToString()))
            {
                ExMessageBox.Show(101, StartupBase.SysObj, "Chưa vào xử lý!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.txtXuLy.Focus();
            }

            if (valid && ((TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == "")))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.TxtStartDateTime.Focus();
            }

            if (valid && TxtStartDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            if (valid && ((TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == "")))
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.TxtEndDateTime.Focus();
            }

            if (valid && TxtEndDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }

            // The casts rely on the previous checks, which have already rejected null, empty or
            // invalid dates. Example: a start date later than the end date fails here with message
            // 75.
            if (valid && (((DateTime)TxtStartDateTime.Value) > ((DateTime)TxtEndDateTime.Value)))
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            if (valid && txtMaKhach.CheckLostFocus() == false)
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtMaKhach.IsFocus = true;
            }

            if (valid && (this.txtMaDVCS.Text == null || this.txtMaDVCS.Text.ToString() == ""))
            {
                ExMessageBox.Show(90, StartupBase.SysObj, "Mã đơn vị cơ sở không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtMaDVCS.IsFocus = true;
            }

            if (valid && string.IsNullOrEmpty(txtTrangThai.Value.ToString()))
            {
                ExMessageBox.Show(102, StartupBase.SysObj, "Chưa vào trạng thái hóa đơn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.txtTrangThai.Focus();
            }

            if (valid && string.IsNullOrEmpty(txtma_qs.Text.Trim()))
            {
                ExMessageBox.Show(3017, StartupBase.SysObj, "Chưa vào quyển chứng từ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtma_qs.IsFocus = true;
            }

            if (valid && txtma_qs.CheckLostFocus() == false)
            {
                ExMessageBox.Show(3020, StartupBase.SysObj, "Quyển chứng từ không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtma_qs.IsFocus = true;
            }

            //Lấy thông tin hóa đơn điện tử
            if (valid)
            {
                // Asks the stored procedure for the unit's e-invoice account; an empty first table
                // means the unit has no account.
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = this.txtMaDVCS.Text.Trim();
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                if (ds.Tables[0].Rows.Count == 0)
                {
                    ExMessageBox.Show(3011, StartupBase.SysObj, "Đơn vị [" + this.txtMaDVCS.Text.Trim() + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    valid = false;
                    txtMaDVCS.IsFocus = true;
                }
                else
                {
                    // Sets the service URL, proxy and unit on the shared EInfo before Load(ds), so
                    // Load sees them already in place.
                    FA11Einvoice.EInfo.urlFastService = StartupBase.SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
                    FA11Einvoice.EInfo.proxyServer = StartupBase.SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
                    FA11Einvoice.EInfo.Unit = this.txtMaDVCS.Text.Trim();
                    FA11Einvoice.EInfo.Load(ds);
                }
            }
            // The empty-book and book-validity checks run again after the EInfo load, with the
            // same messages.
            if (valid && string.IsNullOrEmpty(txtma_qs.Text.Trim()))
            {
                ExMessageBox.Show(3017, StartupBase.SysObj, "Chưa vào quyển chứng từ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtma_qs.IsFocus = true;
            }

            if (valid && txtma_qs.CheckLostFocus() == false)
            {
                ExMessageBox.Show(3020, StartupBase.SysObj, "Quyển chứng từ không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtma_qs.IsFocus = true;
            }

            return valid;
        }

        public string GetFilter()
        {
            // so_ct's database field length, used below to pad the number bounds.
            int so_ct_do_dai = base.BindingSysObj.GetDatabaseFieldLength("so_ct");

            // Starting with " 1=1 " lets every later condition begin with " AND ", even when none
            // of the earlier ones applies.
            string filter = " 1=1 ";

            if (!string.IsNullOrEmpty(TxtStartDateTime.Text))
            {
                // Dates become quoted yyyyMMdd strings through ConvertDataToSql.
                filter += " AND ngay_ct >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(TxtEndDateTime.Text))
            {
                filter += " AND ngay_ct <= " + ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
            {
                // Left-padding with spaces to the field length makes string comparison match
                // right-aligned stored numbers; with length 10, "15" becomes eight spaces followed
                // by "15". Single quotes are doubled so they stay inside the literal.
                filter += " AND so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(so_ct_do_dai, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
            {
                filter += " AND so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(so_ct_do_dai, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                // The trailing % makes the customer code a prefix match.
                filter += " AND ma_kh Like '" + txtMaKhach.Text.Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtma_qs.Text))
            {
                // No % is added, so the book code must match the whole value, apart from any
                // wildcard characters the user typed.
                filter += " AND ma_qs Like '" + txtma_qs.Text.Replace("'", "''") + "'";
            }

            // A value of 1 limits rows to the current StartUp.M_USER_ID; txtNguoiSD_LostFocus
            // fills in 1 when the field is blank.
            int nguoi_sd = Convert.ToInt16(txtNguoiSD.Value);
            if (nguoi_sd == 1)
            {
                filter += " AND [user_id] = " + StartUp.M_USER_ID;
            }

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                filter += " AND ma_dvcs Like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
                // Side effect: the trimmed unit code is also stored in StartUp.M_DVCS.
                StartUp.M_DVCS = txtMaDVCS.Text.Trim();
            }

            if (!string.IsNullOrEmpty(txtTrangThai.Text))
            {
                // The status text is remapped: "1" becomes tinh_trang_hddt = 2, "2" becomes 3, and
                // any other value, for example 0, is used unchanged.
                if (txtTrangThai.Text.Trim().Equals("1")) filter += " AND tinh_trang_hddt = 2";
                else if (txtTrangThai.Text.Trim().Equals("2")) filter += " AND tinh_trang_hddt = 3";
                else filter += " AND tinh_trang_hddt = " + txtTrangThai.Value;
            }

            // Appends the ma_ct list chosen by ReloadFilter for the current txtXuLy value.
            if (autoCompletect != null)
            {
                string filterString = autoCompletect.Filter;
                if (!string.IsNullOrEmpty(filterString)) filter += " AND " + filterString;
            }

            // Cleared first, so a grid without a ma_ct row leaves it empty rather than stale.
            ma_ct_filter = "";
            // Regenerates the grid's SQL so arrStrFilter reflects the current grid contents before
            // it is read.
            GridSearch._GenerateSQLString();

            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " AND " + GridSearch.arrStrFilter[0];

                    // Finds the grid record whose column_id is ma_ct and keeps its giatri1 value
                    // for QueryData.
                    DataRecord[] row = GridSearch.GrdSearch.Records.Cast<DataRecord>().Where(x => (x.DataItem as DataRowView)["column_id"].ToString().Trim() == "ma_ct").ToArray();
                    if (row.Length > 0) ma_ct_filter = row[0].Cells["giatri1"].Value.ToString().Trim();
                }
            }
            return filter;
        }

        /// <summary>
        /// Wraps a value as a quoted SQL literal. Strings have their quotes doubled, DateTime
        /// becomes yyyyMMdd, and any other type uses its ToString inside quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string convertValue = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    convertValue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    convertValue = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    convertValue = string.Format("'{0}'", value);
                    break;
            }
            return convertValue;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // The customer label is cleared when the lookup found no row.
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString(); else lblTenKhach.Text = "";
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form, which also ends the application through Closed.
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Creates a new holder on each call and sets its Filter from txtXuLy's value. Values other
        /// than 1, 2, 3 or 9 leave Filter unset, so GetFilter adds no ma_ct condition. Exceptions
        /// are swallowed, leaving the previous or empty state.
        /// </summary>
        void ReloadFilter()
        {
            try
            {
                autoCompletect = new AutoCompleteTextBox();
                if (autoCompletect != null)
                {
                    string xuLy = txtXuLy.Value.ToString().Trim();
                    switch (xuLy)
                    {
                        case "1":
                            autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HD8','HDR','HD4','PXF')";
                            break;
                        case "2":
                            autoCompletect.Filter = " ma_ct in ('HD3','HD8','HDR','HD4','HD7')";
                            break;
                        case "3":
                            // Cases 3 and 9 share the same lists: when M_TT_AD_HDDT is "1" the
                            // list includes HD7, and otherwise it includes HDS instead.
                            if (StartUp.M_TT_AD_HDDT.Equals("1"))
                                autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HD8','HDR','HD4','HD7','PXF')";
                            else autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HD8','HDR','HDS','HD4','PXF')";
                            break;
                        case "9":
                            if (StartUp.M_TT_AD_HDDT.Equals("1"))
                                autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HD8','HDR','HD4','HD7','PXF')";
                            else autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HD8','HDR','HDS','HD4','PXF')";
                            break;
                    }
                }
            }
            catch (Exception) { }
        }

        private void txtXuLy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ReloadFilter();

            // Status defaults to 1 when txtXuLy is 9, and to 0 for any other value.
            if (!txtXuLy.Value.ToString().Equals("9")) txtTrangThai.Value = 0;
            else txtTrangThai.Value = 1;
        }

        private void txtNguoiSD_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank field becomes 1, so GetFilter restricts rows to the current user.
            if (string.IsNullOrEmpty(txtNguoiSD.Text.Trim())) txtNguoiSD.Value = 1;
        }

        private void txtTrangThai_LostFocus(object sender, RoutedEventArgs e)
        {
            // Applies the same defaults as txtXuLy_ValueChanged, but only when the field is blank,
            // so a typed status is kept.
            if (string.IsNullOrEmpty(txtTrangThai.Text.Trim()))
            {
                if (!txtXuLy.Value.ToString().Equals("9")) txtTrangThai.Value = 0;
                else txtTrangThai.Value = 1;
            }
        }

        private void txtma_qs_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtMaDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaDVCS.IsDataChanged == true)
            {
                // Queued so focus returns to the book field after the current focus change
                // finishes, and only if a book is already entered.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                    delegate()
                    {
                        if (!string.IsNullOrEmpty(this.txtma_qs.Text.Trim()))
                            this.txtma_qs.IsFocus = true;
                    }));

                // Allowed books have status 1 and one of the following: the user has assignments
                // in dmuserqs that include this book, the user has no assignments, or the book is
                // assigned to nobody. The book's unit must also equal the chosen unit or be blank.
                txtma_qs.Filter = string.Format(@"([status] = 1 AND (((EXISTS (SELECT * FROM dmuserqs WHERE [user_id] = {0}) AND EXISTS (SELECT * FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs AND [user_id] = {0}))OR NOT EXISTS (SELECT * FROM dmuserqs WHERE [user_id] =  {0}) OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = ma_qs)))) AND (ma_dvcs ='{1}' OR isnull(ma_dvcs,'') = '')", StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString(), txtMaDVCS.Text.Trim().Replace("'", "''"));
                // After the new filter is set, the current book is revalidated and the lookup's
                // data reloaded.
                txtma_qs.CheckLostFocus();
                txtma_qs.ReLoadControl2();
                txtma_qs.RefreshData();
                txtma_qs.SearchInit();
            }
        }

        private void txtMaCT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaCT.Text))
            {
                // The name comes from ten_ct or ten_ct2 depending on M_LAN, or is left empty when
                // the lookup found no row.
                if (txtMaCT.RowResult != null) lblTenCT.Text = StartupBase.M_LAN.Equals("V") ? txtMaCT.RowResult["ten_ct"].ToString() : txtMaCT.RowResult["ten_ct2"].ToString(); else lblTenCT.Text = "";
            }
            else
            {
                lblTenCT.Text = string.Empty;
            }
        }

        private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // With an empty book code the label keeps its previous text; otherwise it shows ten_qs
            // or ten_qs2, or is cleared when no row was found.
            if (!string.IsNullOrEmpty(txtma_qs.Text))
            {
                if (txtma_qs.RowResult != null) lblten_qs.Text = StartupBase.M_LAN.Equals("V") ? txtma_qs.RowResult["ten_qs"].ToString() : txtma_qs.RowResult["ten_qs2"].ToString(); else lblten_qs.Text = string.Empty;
            }
        }
    }
}
