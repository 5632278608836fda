/*
 * Report filter window: it checks a date range and other inputs, builds a SQL WHERE string from
 * them, and hands that string and the dates to StartUp.LoadData. It reads and writes static state
 * shared through StartupBase and StartUp (SysObj, M_LAN, dtInfo, M_DVCS, M_USER_ID). btnNhan_Click
 * runs CheckValid before GetFilter, so the filter is built only from non-empty, valid, ordered
 * dates. F11 in the unit box opens a pick list whose choice also narrows the txtMaKhach lookup.
 * Closing the window, by button, Escape or otherwise, shuts down the whole application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalroTra;

namespace SOHDCDK
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    //|=====Main class
    public partial class FormLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Value from the search-grid row whose column_id is ma_ct; it is rebuilt on each GetFilter
        /// call and passed to LoadData apart from the WHERE string.
        /// </summary>
        public string ma_ct_filter = "";
        //|=====1.Contructor
        public FormLoc()
        {
            InitializeComponent();
            // Uses the shared object that App connects before StartUp runs; the Loaded handler
            // passes it on to the lookups and the search grid.
            base.BindingSysObj = JalroTra.StartupBase.SysObj;
        }
        /// <summary>
        /// Passed as the first argument to StartUp.LoadData on each confirm.
        /// </summary>
        public bool isFirstLoad = true;
        //|=====Event
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            var converter = this.FindResource("TabGroupBoxStyle");
            DateTime before = DateTime.Now;
            // Fills the unit box with the current unit; GetFilter turns this comma-separated text
            // into an IN list.
            txtMaDVCS.Text = StartupBase.SysObj.M_ma_dvcs;
            txtMaKhach.SysObj = BindingSysObj;
            TxtStartDateTime.Focus();
            // load thông tin grdSearch
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_ct70";
            //END load thông tin grdSearch

            LorlaNor.SysFunc.LoadIcon(this); //--(IConRel)
            DateTime after = DateTime.Now;

            // SearchInit runs before the label is set, so RowResult matches the preset value;
            // M_LAN "V" shows ten_kh, any other language ten_kh2.
            txtMaKhach.SearchInit();
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
        }

        private void btnHuy_Click(Object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void btnNhan_Click(Object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                string strFilter = GetFilter();
                TxtStartDateTime.ValueToDisplayTextConverter = TxtStartDateTime.ValueToDisplayTextConverter;
                if (TxtStartDateTime.dValue != DateTime.MinValue)
                {
                    // Only the date part is stored, in row 0 of StartUp.dtInfo, which must already
                    // hold a row with StartDate and EndDate columns.
                    StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;
                }

                if (TxtEndDateTime.dValue != DateTime.MinValue)
                {
                    StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;
                }
                // Hide is used rather than Close because the Closed handler shuts down the
                // application.
                this.Hide();
                // The report type comes from cbMauBaoCao2 and must parse as an integer, or
                // int.Parse throws.
                StartUp.LoadData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, strFilter, ma_ct_filter, int.Parse(cbMauBaoCao2.Value.ToString()));
            }
        }

        private bool CheckValid()
        {
            // Each check is gated by ret, so only the first failing field shows a message and
            // takes focus; the DateTime casts below run only once both dates are non-empty and
            // valid.
            bool ret = true;
            if ((ret) && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ret = false;
                this.TxtStartDateTime.Focus();
            }
            if ((ret) && (!TxtStartDateTime.IsValueValid))
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ret = false;
                this.TxtStartDateTime.Focus();
            }



            if ((ret) && (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ret = false;
                this.TxtEndDateTime.Focus();
            }
            if ((ret) && (!TxtEndDateTime.IsValueValid))
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ret = false;
                this.TxtEndDateTime.Focus();
            }
            // A start date later than the end date is rejected; equal dates pass.
            if ((ret) && ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value))
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ret = false;
                this.TxtStartDateTime.Focus();
            }
            if ((ret) && (!txtMaKhach.CheckLostFocus()))
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ret = false;
                txtMaKhach.IsFocus = true;
            }
            return ret;

        }

        public string GetFilter()
        {
            int so_ctLen = base.BindingSysObj.GetDatabaseFieldLength("so_ct");
            // Base condition keeps only rows with status 2; every later clause is appended with
            // AND.
            string result = " 1=1  AND [status] = 2";

            if (!string.IsNullOrEmpty(TxtStartDateTime.Text))
            {
                result = result + " and ngay_ct >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(TxtEndDateTime.Text))
            {
                result = result + " and ngay_ct <= " + ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
            {
                // Compares so_ct_hddt when it is non-blank, else so_ct. The bound is left-padded
                // to the field length so that a text comparison follows number width: with length
                // 10, "123" becomes seven spaces then 123 and sorts below a padded 1000. Single
                // quotes are doubled so the value stays one SQL literal.
                result = result + " and isnull(nullif(ltrim(rtrim(so_ct_hddt)),''),so_ct) >= '" + txtSoCtBatDau.Text.Trim().PadLeft(so_ctLen, ' ').Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
            {
                result = result + " and isnull(nullif(ltrim(rtrim(so_ct_hddt)),''),so_ct) <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(so_ctLen, ' ').Replace("'", "''") + "'";
            }

            if (!String.IsNullOrEmpty(txtMaKhach.Text))
            {
                // Prefix match: "K1" gives ma_kh Like 'K1%'.
                result = result + " and ma_kh Like '" + txtMaKhach.Text.Replace("'", "''") + "%'";
            }

            if (!String.IsNullOrEmpty(txtMaQs.Text))
            {
                result = result + " and ma_qs Like '" + txtMaQs.Text.Replace("'", "''") + "%'";
            }

            // A value of 1 limits rows to the current user's id; txtNguoiSD_LostFocus restores 1
            // when the box is left empty.
            if (Convert.ToInt16(txtNguoiSD.Value) == 1)
            {
                result += " and [user_id] = " + StartUp.M_USER_ID;
            }

            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Only the whole text is trimmed, not each part, so "01, 02" gives ma_dvcs in
                // ('01',' 02'); the raw text is also kept in StartUp.M_DVCS.
                result = result + " AND ma_dvcs in (" + string.Join(",", txtMaDVCS.Text.Trim().Split(',').Select(x => "'" + x.Replace("'", "''") + "'").ToArray()) + ")";
                StartUp.M_DVCS = txtMaDVCS.Text.Trim();
            }

            // Added whatever the user entered: rows with tinh_trang_hddt 0 whose ma_kh appears in
            // khhddt.
            result += " and tinh_trang_hddt = 0 and ma_kh in (select ma_kh from khhddt)";

            // Reset so that a ma_ct value from an earlier confirm does not carry over when the
            // grid no longer has one.
            ma_ct_filter = "";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    result = result + " and " + GridSearch.arrStrFilter[0];
                    // Finds the grid row for column ma_ct; only the first match's giatri1 cell
                    // becomes ma_ct_filter.
                    var macts = GridSearch.GrdSearch.Records.Cast<Infragistics.Windows.DataPresenter.DataRecord>().
                                                    Where(x => (x.DataItem as System.Data.DataRowView)["column_id"].ToString().Trim() == "ma_ct").ToArray();
                    if (macts.Length > 0)
                    {
                        ma_ct_filter = macts[0].Cells["giatri1"].Value.ToString().Trim();
                    }
                }
            }

            return result;
        }

        public string ConvertDataToSql(object value, Type ValueType)
        {
            string result = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    result = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    // Dates become quoted yyyyMMdd literals.
                    result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = string.Format("'{0}'", value);
                    break;
            }
            return result;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the label when the lookup found no row, so no stale name remains.
            if (txtMaKhach.RowResult != null) lblTenKhach.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else lblTenKhach.Text = "";
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtMaCT_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtMaDVCS_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.F11)
                {
                    OnF11();
                }
            }
        }

        private void OnF11()
        {
            // Loads every unit with a tag column set to false; tag holds each row's tick in the
            // pick list.
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT CAST(0 as BIT) as tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs ORDER BY ma_dvcs"));
            if (ds == null || ds.Tables.Count == 0)
                return;

            string[] master_select = txtMaDVCS.Text.Split(',');
            foreach (string value in master_select)
            {
                // Pre-ticks units already in the box; parts are not trimmed, so " 02" matches
                // nothing.
                DataRow[] drs = ds.Tables[0].Select(string.Format("ma_dvcs = '{0}'",value.Replace("'", "''")));
                foreach (DataRow dr in drs)
                {
                    dr["tag"] = true;
                }
            }

            frmDvcs frm = new frmDvcs();
            frm.GrdCt.DataSource = ds.Tables[0].DefaultView;
            if (StartupBase.M_LAN != "V") frm.Title = "Unit list";

            if (frm.ShowDialog() == true)
            {
                // Rebuilds the box from ticked rows in ma_dvcs order: ticking 01 and 03 gives
                // "01,03" for the box and "'01','03'" for the lookup filter.
                DataRow[] drs = ds.Tables[0].Select("tag = 1");
                string master = "";
                string detail = "";
                foreach (DataRow dr in drs)
                {
                    master = master + (master == "" ? "" : ",") + dr["ma_dvcs"].ToString().Trim();
                    detail = detail + (detail == "" ? "" : ",") + "'" + dr["ma_dvcs"].ToString().Trim() +"'";
                }
                // The txtMaKhach lookup then offers rows with a blank ma_dvcs or one of the chosen
                // units; with none chosen it offers all.
                if (!detail.Equals(""))
                   txtMaKhach.Filter = "ma_dvcs = ''  OR ma_dvcs IN(" + detail + ")";
                else txtMaKhach.Filter = "1=1";
                txtMaDVCS.Text = master;
            }
        }

        private void txtNguoiSD_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box falls back to 1, the value GetFilter treats as current user only.
            if (string.IsNullOrEmpty(txtNguoiSD.Text)) txtNguoiSD.Value = 1;
        }

        private void txtMaQs_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box leaves the name label unchanged.
            if (!String.IsNullOrEmpty(txtMaQs.Text))
            {
                if (txtMaQs.RowResult != null)
                {
                    lblten_qs.Text = (StartupBase.M_LAN.Equals("V")) ? txtMaQs.RowResult["ten_qs"].ToString() : txtMaQs.RowResult["ten_qs2"].ToString();
                }
                else
                    lblten_qs.Text = string.Empty;
            }
        }
    }
}
