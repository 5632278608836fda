using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;
using frmDvcs = SOBKSDHD.frmDvcs;

namespace INBKSDHD
{
    public partial class FormLoc : FormFilter
    {
        DataTable tbl = new DataTable();
        public string ma_ct_filter = "";
        public bool isFirstLoad = true;
        public FormLoc()
        {
            InitializeComponent();
            // Only active series (status=1) qualify, and their ma_cts list must contain one of the
            // listed voucher codes. A series also qualifies only if it is assigned to no user in
            // dmuserqs, or is assigned to the current user. The user id is fixed when the form is
            // built.
            txtma_qs.Filter = @"status=1  AND [dbo].[ListExist](v_dmqshddt.ma_cts, 'PXD;PXV;PXE', ';') = 1
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + Sys.User.M_User_Id.ToString() + ")))";
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // "*" stands for every status; GetFilter adds no status condition for it.
            txtTrangThai.Value = "*";
            TxtStartDateTime.Focus();
            GridSearch.tableList = "v_ct70";
            txtMaKhach.SearchInit();
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // The unit code is stored before validation, so it is set even when validation fails.
            StartUp.M_DVCS = txtMaDVCS.Text.Trim();
            if (CheckValid())
            {
                string strFlter = GetFilter();
                TxtStartDateTime.ValueToDisplayTextConverter = TxtStartDateTime.ValueToDisplayTextConverter;
                // Dates go into dtInfo only when set, with the time part dropped.
                if (TxtStartDateTime.dValue != DateTime.MinValue) StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;
                if (TxtEndDateTime.dValue != DateTime.MinValue) StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;
                // The form is hidden rather than closed, because closing shuts the application
                // down.
                this.Hide();
                // The layout combo must hold a value that parses as an integer.
                StartUp.LoadData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, strFlter, this.ma_ct_filter, int.Parse(cbMauBaoCao2.Value.ToString()));
            }
        }

        /// <summary>
        /// The date and customer checks each run only while check is still true, so just the first
        /// failure is shown and focused.
        /// </summary>
        private bool CheckValid()
        {
            bool check = true;
            if (check && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                TxtStartDateTime.Focus();
            }
            if (check && !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            if (check && (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                TxtEndDateTime.Focus();
            }

            if (check && !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }

            // Both casts are reached only after the null and validity checks above have passed.
            if (check && (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            if (check && !txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, "Mã khách không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                txtMaKhach.IsFocus = true;
            }
            if (string.IsNullOrEmpty(txtTrangThai.Value.ToString()))
            {
                ExMessageBox.Show(102, "Chưa vào tình trạng hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                check = false;
                txtTrangThai.Focus();
            }

            return check;
        }

        /// <summary>
        /// Starts from " 1=1 " so that every condition can be appended with " and ".
        /// </summary>
        public string GetFilter()
        {
            int doDaiSO = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string strFlter = " 1=1 ";
            if (!String.IsNullOrEmpty(TxtStartDateTime.Text))
            {
                // Dates are sent as 'yyyyMMdd' text.
                strFlter += " and ngay_ct >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime));
            }
            if (!String.IsNullOrEmpty(TxtEndDateTime.Text))
            {
                strFlter += " and ngay_ct <= " + ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime));
            }
            if (!String.IsNullOrEmpty(txtma_qs.Text))
            {
                strFlter += " and ma_qs LIKE '" + txtma_qs.Text.Trim().Replace("'", "''") + "'";
            }
            if (!String.IsNullOrEmpty(txtSoCtBatDau.Text))
            {
                // so_ct is compared as text, so the input is left-padded with spaces to the column
                // length. With a length of 5, "12" becomes "   12" and sorts below "  123";
                // unpadded it would sort above.
                strFlter += " and isnull(so_ct,'')" + " >= '" + txtSoCtBatDau.Text.Trim().PadLeft(doDaiSO, ' ').Replace("'", "''") + "'";
            }
            if (!String.IsNullOrEmpty(txtSoCtKetThuc.Text))
            {
                strFlter += " and isnull(so_ct,'')" + " <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(doDaiSO, ' ').Replace("'", "''") + "'";
            }
            if (!String.IsNullOrEmpty(txtMaKhach.Text))
            {
                // Customer and unit codes match as prefixes through the trailing %. The series
                // code above has no added wildcard.
                strFlter += " and ma_kh Like '" + txtMaKhach.Text.Replace("'", "''") + "%'";
            }
            // A value of 1 limits the rows to the current user; any other value adds no user
            // condition.
            if (Convert.ToInt16(txtNguoiSD.Value) == 1)
            {
                strFlter += " and [user_id] = " + StartUp.M_USER_ID.ToString();
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                string dvcsFilter = "";
                foreach (string dvcs in txtMaDVCS.Text.Split(','))
                    dvcsFilter += (dvcsFilter == "" ? "" : " OR ") + "ma_dvcs Like '" + dvcs.Replace("'", "''") + "%'";
                strFlter += " AND (" + dvcsFilter + ")";
            }

            // A blank or "*" status leaves the status unfiltered.
            if (!string.IsNullOrEmpty(txtTrangThai.Text) && !txtTrangThai.Text.Trim().Equals("*"))
            {
                strFlter += " and tinh_trang_hddt = " + ConvertDataToSql(txtTrangThai.Text, typeof(string));
            }

            // Reset on every call, then set to the last code in DS_MA_CT_SDHD whose "ma_ct like
            // N'%code%'" text appears in the grid condition. A later match in the list overrides
            // an earlier one.
            ma_ct_filter = "";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strFlter += " and " + GridSearch.arrStrFilter[0];
                    string dsMaCt = StartUp.DS_MA_CT_SDHD;
                    string[] maCts = dsMaCt.Split(',');
                    foreach (string maCt in maCts)
                    {
                        if (GridSearch.arrStrFilter[0].Contains(string.Format("ma_ct like N'%{0}%'", maCt))) ma_ct_filter = maCt;
                    }
                }
            }

            return strFlter;
        }

        /// <summary>
        /// Every type is emitted as quoted text. Strings have their single quotes doubled, so a'b
        /// becomes 'a''b'. DateTime uses yyyyMMdd, and other types use their ToString.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string strSql = "";
            //lay kieu cua du lieu
            switch (ValueType.ToString())
            {
                case "System.String":
                    strSql = String.Format("'{0}'", ((string)value).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    strSql = String.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    strSql = String.Format("'{0}'", value);
                    break;
            }
            return strSql;
        }
        
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else lblTenKhach.Text = "";
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        /// <summary>
        /// Closing the filter window ends the whole application.
        /// </summary>
        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtMaDVCS_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // F11 with no modifier keys opens the unit picker.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F11)
            {
                OnF11();
            }
        }

        private void OnF11()
        {
            // All units start unticked. Codes already typed are then ticked, matched exactly as
            // written between commas, without trimming.
            DataSet ds = Sql.ExcuteReader(new SqlCommand("SELECT CAST(0 as BIT) as tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs ORDER BY ma_dvcs"));                
            if (ds == null || ds.Tables.Count == 0) return;

            string[] values = txtMaDVCS.Text.Split(',');
            foreach (string item in values)
            {
                DataRow[] drs = ds.Tables[0].Select(string.Format("ma_dvcs = '{0}'", item.Replace("'", "''")));
                foreach (DataRow dr in drs) dr["tag"] = true;
            }

            frmDvcs f = new frmDvcs();
            f.GrdCt.DataSource = ds.Tables[0].DefaultView;
            if (StartupBase.M_LAN != "V") f.Title = "Unit list";
            // Cancelling the dialog leaves the unit text unchanged.
            if (f.ShowDialog() != true) return;

            // The result is the ticked codes, trimmed and comma separated, in ma_dvcs order.
            // Ticking none gives empty text.
            DataRow[] drchecks = ds.Tables[0].Select("tag = 1");
            string result = "";
            foreach (DataRow dr in drchecks)
                result += (result == "" ? "" : ",") + dr["ma_dvcs"].ToString().Trim();
            txtMaDVCS.Text = result;
        }

        private void txtNguoiSD_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty user box reverts to 1, which means own rows only.
            if (string.IsNullOrEmpty(txtNguoiSD.Text)) txtNguoiSD.Value = 1;
        }

        private void txtTrangThai_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty status reverts to "*", meaning every status.
            if (string.IsNullOrEmpty(txtTrangThai.Text.Trim())) txtTrangThai.Value = "*";
        }
        void txtma_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtma_qs.Text))
            {
                // The name comes from ten_qs for language "V" and from ten_qs2 otherwise. An empty
                // code leaves the label untouched.
                if (txtma_qs.RowResult != null) lblten_qs.Text = StartupBase.M_LAN.Equals("V") ? txtma_qs.RowResult["ten_qs"].ToString() : txtma_qs.RowResult["ten_qs2"].ToString();
                else lblten_qs.Text = string.Empty;
            }
            else 
            {//không lam gì cả.
            }
        }
    }
}
