/*
 * A filter dialog for electronic invoices: on load it reads two startup options into
 * resource-bound flag objects, prepares the lookup boxes and, when option M_TT_AD_HDDT is "2",
 * limits the processing and status codes that can be typed. On confirm, CheckValid runs its checks
 * in a fixed order, then looks up the unit's connection data and loads it into FA11Einvoice.EInfo.
 * GetFilter then turns the inputs into a SQL WHERE string, the window hides, and StartUp.QueryData
 * runs with that string. ReloadFilter picks a document-code list from the processing code, and
 * GetFilter appends it. Closing the window shuts down the whole application.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using SmReport;
using System.Linq;
namespace ELDELOR_hddt
{
    /// <summary>
    /// Interaction logic for formloc.xaml
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        #region Properties
        /// <summary>
        /// Document code taken from the search grid; GetFilter clears it and may set it again, and
        /// btnNhan_Click uses it only when txtMaCT is blank.
        /// </summary>
        public string ma_ct_filter="";
        /// <summary>
        /// Index 0 holds the processing code and index 1 the invoice status; both are passed to
        /// StartUp.QueryData.
        /// </summary>
        public string[] xuly = new string[2] ;
        /// <summary>
        /// Filled from the window resource on load; Value is true only when the startup text is
        /// "1".
        /// </summary>
        public static CodeValueBindingObject M_PH_HDDT_HD4;
        /// <summary>
        /// Value is inverted compared with the flag above: false when the startup option is "1",
        /// true for anything else.
        /// </summary>
        public static CodeValueBindingObject M_TT_AD_HDDT;
        #endregion
        #region Constructor
		public FormLoc()
		{
            this.InitializeComponent();
            // Set after InitializeComponent so the named controls already exist when later
            // handlers hand this object to them.
            this.BindingSysObj = StartupBase.SysObj;  
        }
		# endregion Constructor
        #region Events
        public string filter;
        AutoCompleteTextBox autoCompletect;

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {

            M_PH_HDDT_HD4 = (CodeValueBindingObject)(FindResource("M_PH_HDDT_HD4"));
            M_PH_HDDT_HD4.Text = StartUp.M_PH_HDDT_HD4;
            M_PH_HDDT_HD4.Value = M_PH_HDDT_HD4.Text == "1" ? true : false;
            M_TT_AD_HDDT = (CodeValueBindingObject)(FindResource("M_TT_AD_HDDT"));
            M_TT_AD_HDDT.Text = StartUp.M_TT_AD_HDDT;
            // The inversion is on purpose: "1" gives false, so any other code, for example "2",
            // gives true.
            M_TT_AD_HDDT.Value = StartUp.M_TT_AD_HDDT.Equals("1") ? false : true;
            // The document code comes from the startup parameter; the lost-focus handler is called
            // by hand so the name label is filled at once.
            txtMaCT.Text = StartUp._Para;
            txtMaCT_LostFocus(sender, e);
            txtMaKhach.SysObj = this.BindingSysObj ;
            txtXuLy.Focus();
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.tableList = "v_ct70";
            SysFunc.LoadIcon(this);
            // SearchInit runs before RowResult is read on the next line, so the customer name can
            // be shown on open.
            this.txtMaKhach.SearchInit();
            //Không thiết lập trước, sẽ ảnh hưởng đến quá trình Search trên AutoCompleteTextBox
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();//Gán tên khách (Hóa đơn bán hàng -> Cần lọc chứng từ theo khách hàng)
            // Called with null event args; the handler reads only IsDataChanged, so the book
            // filter is built now for the starting unit.
            txtMaDVCS_PreviewLostFocus(txtMaDVCS,null);
            txtma_qs.SearchInit();
            // Under option "2", processing is limited to codes 1, 3 and 9 and status to 0 and 1,
            // and the hint labels are switched to match.
            if (StartUp.M_TT_AD_HDDT.Equals("2"))
            {
                txtXuLy.InputMask = "1,3,9";
                txtXuLyDes.Text = StartupBase.M_LAN.Equals("V") ? "1 - Phát hành, 3 - Thay thế, 9 - Hủy" : "1 - Release, 3 - Replace, 9 - Cancel";

                txtTrangThai.InputMask = "0,1";
                txtTrangThaiDes.Text = StartupBase.M_LAN.Equals("V") ? "0 - Chưa phát hành, 1 - Đã phát hành" : "0 - Not release, 1 - Released";
            }
            // Deferred at Background priority so ReloadFilter reads txtXuLy after its initial
            // value has been applied.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                this.ReloadFilter();
            }
            ));
        }
        #endregion
        #region User functions
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                this.filter = GetFilter();//Rất quan trọng
                this.TxtStartDateTime.ValueToDisplayTextConverter = this.TxtStartDateTime.ValueToDisplayTextConverter;
                // A default DateTime means no date was entered, and then row 0 of dtInfo keeps its
                // previous StartDate.
                if (TxtStartDateTime.dValue != new DateTime()) StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;//Rất quan trọng
                if (TxtEndDateTime.dValue != new DateTime()) StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;//Rất quan trọng
                // Hidden, not closed, because the Closed handler would shut down the application
                // before the query runs.
                this.Hide();
                string ma_ct = txtMaCT.Text.Trim();
                xuly[0] = (txtXuLy.Value).ToString();
                xuly[1] = (txtTrangThai.Value).ToString();

                // An empty txtMaCT falls back to the code that GetFilter took from the grid; the
                // report template value is parsed as an integer.
                StartUp.QueryData(true, xuly, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, string.IsNullOrEmpty(ma_ct) ? ma_ct_filter : ma_ct, Int32.Parse(cbMauBaoCao2.Value.ToString()), txtma_qs.Text.Trim());
            }
        }
        /// <summary>
        /// Each check is guarded by ok, so only the first failure shows a message and takes focus.
        /// After all the inputs pass, it runs a database lookup whose result it keeps in shared
        /// state.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;
            //Xữ lý 
            if (ok && string.IsNullOrEmpty(txtXuLy.Value.ToString()))
            {
                ExMessageBox.Show(101, StartupBase.SysObj, "Chưa vào xử lý!");
                ok = false;
                txtXuLy.Focus();
            }
            //GT TU NGAY
            if (ok && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == string.Empty))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                ok = false;
                TxtStartDateTime.Focus();
            }
            if (ok && !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                ok = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            //GT DEN NGAY
            if (ok && (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == string.Empty))
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                ok = false;
                TxtEndDateTime.Focus();
            }
            if (ok && !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                ok = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }
            //KIEM TRA HOP LE CUA 2 NGAY
            if (ok && (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                ok = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            //Khach hang
            if (ok && !txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Mã khách không hợp lệ!");
                ok = false;
                txtMaKhach.IsFocus = true;
            }
            //Don vi co so
            if (ok && (txtMaDVCS.Text == null || txtMaDVCS.Text.ToString() == string.Empty))
            {
                ExMessageBox.Show(90, StartupBase.SysObj, "Mã đơn vị cơ sở không hợp lệ!");
                ok = false;
                txtMaDVCS.IsFocus = true;
            }
            //TRANG THAI
            if (ok && string.IsNullOrEmpty(txtTrangThai.Value.ToString()))
            {
                ExMessageBox.Show(102, StartupBase.SysObj, "Chưa vào trạng thái hóa đơn!");
                ok = false;
                txtTrangThai.Focus();
            }

            //So hieu Quyen chung tu
            if (ok && string.IsNullOrEmpty(txtma_qs.Text.Trim()))
            {
                ExMessageBox.Show(3017, StartupBase.SysObj, "Chưa vào quyển chứng từ!", "Thong bao");
                ok = false;
                txtma_qs.IsFocus = true;
            }
            if (ok && !txtma_qs.CheckLostFocus())
            {
                ExMessageBox.Show(3020, StartupBase.SysObj, "Quyển chứng từ không hợp lệ!", "Thong bao");
                ok = false;
                txtma_qs.IsFocus = true;
            }
            //Ket noi lay thong tin
            if (ok)
            {
                // Calls inforConnectService for the unit and keeps the dataset in StartUp.dsInfor;
                // an empty first table means the unit has no e-invoice account and validation
                // fails.
                SqlCommand spar = new SqlCommand();
                spar.CommandText = "EXEC inforConnectService @ma_dvcs";
                spar.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = txtMaDVCS.Text.Trim();
                StartUp.dsInfor = StartupBase.SysObj.ExcuteReader(spar);
                if (StartUp.dsInfor.Tables[0].Rows.Count == 0)
                {
                    ExMessageBox.Show(3011, StartupBase.SysObj, "Đơn vị [" + txtMaDVCS.Text.Trim() + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao");
                    ok = false;
                    txtMaDVCS.IsFocus = true;
                }
                else
                {
                    // Service URL (system variable), proxy (option) and unit are set on EInfo
                    // before Load reads the dataset, so a successful check also sets up the
                    // invoice service.
                    FA11Einvoice.EInfo.urlFastService = StartupBase.SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
                    FA11Einvoice.EInfo.proxyServer = StartupBase.SysObj.GetOption("M_PROXY_SERVER").ToString().Trim(); //Chen proxy
                    FA11Einvoice.EInfo.Unit = txtMaDVCS.Text.Trim();
                    FA11Einvoice.EInfo.Load(StartUp.dsInfor);
                }
            }
            return ok;
        }
        /// <summary>
        /// Starts from " 1=1 " so every later clause can begin with AND. For example, a unit code A
        /// alone gives " 1=1  AND ma_dvcs Like 'A%'" together with the date and status clauses.
        /// </summary>
        public string GetFilter()
        {
            // Document numbers are left-padded with spaces to the so_ct field length; with a
            // length of 12, "123" becomes nine spaces followed by "123", so the string comparisons
            // line up.
            int numSoCt = this.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string filter = " 1=1 ";
            //Ngay CT
            if (!string.IsNullOrEmpty(TxtStartDateTime.Text))
            {
                filter = filter + " AND ngay_ct >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime));

            }
            if (!string.IsNullOrEmpty(TxtEndDateTime.Text))
            {
                filter = filter + " AND ngay_ct <= " + ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
            {
                filter = filter + " AND so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(numSoCt, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
            {
                filter = filter + " AND so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(numSoCt, ' ').Replace("'", "''") + "'";
            }
            
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                // Prefix match on the customer code; single quotes are doubled so they stay inside
                // the literal.
                filter = filter + " AND ma_kh Like '" + txtMaKhach.Text.Replace("'", "''") + "%'";
            }

            // The user restriction is added only when the flag's value is 1.
            if (!string.IsNullOrEmpty(txtNguoiSD.Text) && Convert.ToInt16(txtNguoiSD.Value) == 1)
            {
                filter += " AND [user_id] = " + StartUp.M_USER_ID;
            }
            //QUYỀN CHỨNG TỪ
            if (!string.IsNullOrEmpty(txtma_qs.Text))
            {
                filter = filter + " AND ma_qs = '" + txtma_qs.Text.Replace("'", "''") + "'";
            }
            //Don vi
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Also stores the unit in StartUp.M_DVCS as a side effect.
                filter = filter + " AND ma_dvcs Like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
                StartUp.M_DVCS = txtMaDVCS.Text.Trim();
            }
            if (!string.IsNullOrEmpty(txtTrangThai.Text))
            {
                // Status text "1" maps to tinh_trang_hddt 2 and "2" to 3; any other status, such
                // as 0, is used as is.
                if (txtTrangThai.Text.Trim().Equals("1")) filter = filter + " AND tinh_trang_hddt = 2";
                else if (txtTrangThai.Text.Trim().Equals("2")) filter = filter + " AND tinh_trang_hddt = 3";
                else filter = filter + " AND tinh_trang_hddt = " + txtTrangThai.Value;
            }

            //D1-KIEU HOA DON VỪA TRUY XUẤT VÀ BÁO CÁO
            if (autoCompletect != null)
            {
                string sfilter = autoCompletect.Filter;
                if (!string.IsNullOrEmpty(sfilter)) filter = filter + " AND " + sfilter;
            }
            // Cleared first so a code from an earlier confirm does not carry over when the grid no
            // longer has a ma_ct row.
            ma_ct_filter = "";
            // _GenerateSQLString fills arrStrFilter; element 0 is appended, and the first grid row
            // whose column_id is "ma_ct" supplies ma_ct_filter from its giatri1 cell.
            this.GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter = filter + " AND " + GridSearch.arrStrFilter[0];
                    var result = GridSearch.GrdSearch.Records.Cast<Infragistics.Windows.DataPresenter.DataRecord>().Where(x => (x.DataItem as System.Data.DataRowView)["column_id"].ToString().Trim() == "ma_ct").ToArray();
                    if (result.Length > 0)
                    {
                        ma_ct_filter = result[0].Cells["giatri1"].Value.ToString().Trim();
                    }
                }
            }
            return filter;
        }
        /// <summary>
        /// Picks the format from the type's full name: strings are quoted with inner quotes
        /// doubled, dates become quoted yyyyMMdd text, and any other value is quoted as it formats.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string n = string.Empty;
            switch (ValueType.ToString())
            {
                case "System.String": n = string.Format("'{0}'", (value as string).Replace("'", "''")); break;
                case "System.DateTime": n = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd")); break;
                default: n = string.Format("'{0}'", value); break;
            }
            return n;
        }
        #endregion

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // Language "V" shows ten_kh, other languages ten_kh2; the label is cleared when no row
            // matched.
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
            else lblTenKhach.Text = string.Empty;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window, which also ends the application through the Closed
            // handler.
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        private void txtMaCT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaCT.Text))
            {
                if (txtMaCT.RowResult != null) lblTenCT.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaCT.RowResult["ten_ct"].ToString() : this.txtMaCT.RowResult["ten_ct2"].ToString();
                else lblTenCT.Text = string.Empty;
            }
            else
            {
                lblTenCT.Text = string.Empty;
            }
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            // Closing this form ends the whole application.
            Application.Current.Shutdown();
        }
        /// <summary>
        /// A new AutoCompleteTextBox is created only to carry the Filter text that GetFilter
        /// appends. Codes 3 and 9 share a list that includes HD7 when M_TT_AD_HDDT is "1" and HDS
        /// otherwise. Any other code leaves Filter unset, and exceptions are ignored.
        /// </summary>
        private void ReloadFilter()
        {
            try
            {
                autoCompletect = new AutoCompleteTextBox();
                if (autoCompletect != null)
                {
                    string xulyx = this.txtXuLy.Value.ToString().Trim();
                    switch (xulyx)
                    {
                        case "1": autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HD4','PXF')"; break;
                        case "2": autoCompletect.Filter = " ma_ct in ('HD3','HD4','HD7')"; break;
                        case "3":
                            if (StartUp.M_TT_AD_HDDT.Equals("1")) autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HDR','HD4','HD7','PXF')";
                            else autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HDR','HDS','HD4','PXF')";
                            break;
                        case "9":
                            if (StartUp.M_TT_AD_HDDT.Equals("1")) autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HDR','HD4','HD7','PXF')";
                            else autoCompletect.Filter = " ma_ct in ('HDA','HD1','HD3','HDR','HDS','HD4','PXF')";
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void txtXuLy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The status then gets a default: code 9 sets it to 1 and any other non-empty code
            // sets it to 0.
            ReloadFilter();//LẤY DANH SÁCH HÓA ĐƠN
            if (txtXuLy.Value.ToString() != string.Empty)
            {
                if (!txtXuLy.Value.ToString().Equals("9")) txtTrangThai.Value = 0;
                else txtTrangThai.Value = 1;
            }
        }

        private void txtNguoiSD_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty value defaults to 1, which makes GetFilter limit rows to the current user.
            if (string.IsNullOrEmpty(txtNguoiSD.Value.ToString())) txtNguoiSD.Value = 1;
        }

        private void txtTrangThai_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank status is filled with the same default that txtXuLy_ValueChanged uses.
            if (string.IsNullOrEmpty(txtTrangThai.Text.Trim()))
            {
                if (!txtXuLy.Value.ToString().Equals("9")) txtTrangThai.Value = 0;
                else txtTrangThai.Value = 1;
            }
        }

        private void txtma_qs_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtma_qs.Text))
            {
                // The label changes only when a code is entered; clearing the box leaves the old
                // name shown.
                if(txtma_qs.RowResult != null) lblten_qs.Text = StartupBase.M_LAN.Equals("V") ? this.txtma_qs.RowResult["ten_qs"].ToString() : this.txtma_qs.RowResult["ten_qs2"].ToString();
                else lblten_qs.Text = string.Empty;
            }
        }

        /// <summary>
        /// Runs only when the unit changed. It limits the book lookup to active books whose unit
        /// matches or is blank. A user listed in dmuserqs sees only their own books, unless a book
        /// has no entry there at all.
        /// </summary>
        private void txtMaDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Action actionrefressdata = null;
            if (txtMaDVCS.IsDataChanged)
            {
                // Focus moves to the book box at Background priority, after the current focus
                // change has finished.
                this.Dispatcher.BeginInvoke(actionrefressdata = () =>
                {
                    txtma_qs.IsFocus = true;
                }, System.Windows.Threading.DispatcherPriority.Background);
                txtma_qs.Filter = string.Format("([status] = 1 AND (((EXISTS (SELECT * FROM dmuserqs WHERE [user_id] = {0}) AND EXISTS (SELECT * FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs AND [user_id] = {0}))OR NOT EXISTS (SELECT * FROM dmuserqs WHERE [user_id] =  {0}) OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = ma_qs)))) AND ((ma_dvcs ='{1}') OR (isnull(ma_dvcs,'') =''))",
                                        StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString(), txtMaDVCS.Text.Trim().Replace("'", "''"));
                
                // Re-initialised, rechecked, reloaded and refreshed in this order so a book
                // already typed is validated against the new unit's filter.
                txtma_qs.SearchInit();
                txtma_qs.CheckLostFocus();
                txtma_qs.ReLoadControl();
                txtma_qs.RefreshData();
            }
        }

    }
}
