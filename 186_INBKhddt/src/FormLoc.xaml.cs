using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using FA11Einvoice;
using JalroTra;
using SmReport;

namespace INBK_hddt
{
    /// <summary>
    /// The filter of the inventory e-invoice list (StartUp.cs:135), after the HDDT list family's
    /// FormLoc (543_ZalviVik): dates, voucher numbers, customer, issuing and receiving warehouses,
    /// invoice series, action (xuly[0]: 1 issue, 2 adjust, 3 replace, 9 cancel) and status
    /// (xuly[1]), unit, report form and the detail filter. OK loads the unit's e-invoice account,
    /// hides the window and hands filter, ma_ct_filter and the rest to StartUp.QueryData; Ctrl+R
    /// reads the same members.
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public string filter = "";
        public string ma_ct_filter = "";
        public string[] xuly = new string[2];

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Value = StartUp.dtInfo.Rows[0]["StartDate"];
            TxtEndDateTime.Value = StartUp.dtInfo.Rows[0]["EndDate"];
            if (txtMaDVCS.Text.Trim() == "") txtMaDVCS.Text = StartupBase.SysObj.M_ma_dvcs;
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_ct70";
            // The series of the inventory invoice vouchers the user may use, as 021_INBKSDHD's.
            txtma_qs.Filter = @"status=1  AND [dbo].[ListExist](v_dmqshddt.ma_cts, 'PXD;PXV;PXE', ';') = 1
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs)
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs
                                        AND [user_id] = " + Sys.User.M_User_Id + ")))";
            txtXuLy.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            filter = GetFilter();
            xuly[0] = Convert.ToString(txtXuLy.Value).Trim();
            xuly[1] = Convert.ToString(txtTrangThai.Value).Trim();
            StartUp.dtInfo.Rows[0]["StartDate"] = TxtStartDateTime.Value;
            StartUp.dtInfo.Rows[0]["EndDate"] = TxtEndDateTime.Value;
            Hide();
            StartUp.QueryData(true, xuly, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, ma_ct_filter,
                int.Parse(cbMauBaoCao2.Value.ToString()), txtma_qs.Text.Trim());
        }

        private bool CheckValid()
        {
            if (Convert.ToString(txtXuLy.Value).Trim() == "")
            {
                ExMessageBox.Show(101, "Chưa vào xử lý!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtXuLy.Focus();
                return false;
            }
            if (!(TxtStartDateTime.Value is DateTime) || !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            if (!(TxtEndDateTime.Value is DateTime) || !TxtEndDateTime.IsValueValid || (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(70, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            if (!txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, "Mã khách không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }
            if (txtMaDVCS.Text.Trim() == "")
            {
                ExMessageBox.Show(90, "Mã đơn vị cơ sở không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.IsFocus = true;
                return false;
            }
            if (txtma_qs.Text.Trim() == "")
            {
                ExMessageBox.Show(3017, "Chưa vào quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_qs.IsFocus = true;
                return false;
            }
            if (!txtma_qs.CheckLostFocus())
            {
                ExMessageBox.Show(3020, "Quyển chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_qs.IsFocus = true;
                return false;
            }
            // The unit's e-invoice service account must exist; EInfo then holds it for the list's actions.
            SqlCommand sql = new SqlCommand("EXEC inforConnectService @ma_dvcs");
            sql.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = txtMaDVCS.Text.Trim();
            DataSet ds = StartupBase.SysObj.ExcuteReader(sql);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, "Đơn vị [" + txtMaDVCS.Text.Trim() + "] chưa khai báo tài khoản hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.IsFocus = true;
                return false;
            }
            EInfo.urlFastService = StartupBase.SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            EInfo.proxyServer = StartupBase.SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
            EInfo.Unit = txtMaDVCS.Text.Trim();
            EInfo.Load(ds);
            return true;
        }

        /// <summary>
        /// The voucher condition: dates, numbers (padded to so_ct's length), customer prefix, series,
        /// unit prefix, e-invoice status (1 -> 2, 2 -> 3, else as entered) and the detail filter,
        /// from which ma_ct_filter takes a chosen voucher code.
        /// </summary>
        public string GetFilter()
        {
            int i = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string FilterTemp = " 1=1 ";
            FilterTemp += " AND ngay_ct >= '" + ((DateTime)TxtStartDateTime.Value).ToString("yyyyMMdd") + "'";
            FilterTemp += " AND ngay_ct <= '" + ((DateTime)TxtEndDateTime.Value).ToString("yyyyMMdd") + "'";
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text)) FilterTemp += " AND so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(i, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text)) FilterTemp += " AND so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(i, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_qs.Text)) FilterTemp += " AND ma_qs = '" + txtma_qs.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                FilterTemp += " AND ma_dvcs Like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
                StartUp.M_DVCS = txtMaDVCS.Text.Trim();
            }
            string trang_thai = Convert.ToString(txtTrangThai.Value).Trim();
            if (trang_thai == "1") FilterTemp += " AND tinh_trang_hddt = 2";
            else if (trang_thai == "2") FilterTemp += " AND tinh_trang_hddt = 3";
            else if (trang_thai != "") FilterTemp += " AND tinh_trang_hddt = " + int.Parse(trang_thai);

            ma_ct_filter = "";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                FilterTemp += " AND " + GridSearch.arrStrFilter[0];
                DataRecord[] dr = GridSearch.GrdSearch.Records.Cast<DataRecord>().Where(x => (x.DataItem as DataRowView)["column_id"].ToString().Trim() == "ma_ct").ToArray();
                if (dr.Length > 0)
                    ma_ct_filter = dr[0].Cells["giatri1"].Value.ToString().Trim();
            }
            return FilterTemp;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        /// <summary>A blank action becomes 1 (issue).</summary>
        private void txtXuLy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtXuLy.Text.Trim())) txtXuLy.Value = 1;
        }

        /// <summary>A blank status becomes 0, as in the family's filter.</summary>
        private void txtTrangThai_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTrangThai.Text.Trim())) txtTrangThai.Value = 0;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }
    }
}
