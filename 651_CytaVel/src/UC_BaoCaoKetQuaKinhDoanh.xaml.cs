/*
 * A WPF user control that shows a business-results report in a grid. The stored procedure and the
 * grid column layouts come from the business-center row that the constructor loads. On load it
 * fills the template combo from the dmmaubc table and fetches the whole year of
 * FrmMain.ngayBaoCao. After that, changing the period selector, the template or the unit code
 * works out a date range and calls Reload_Data, which replaces dsReport and rebuilds the grid
 * through ShowBaoCao. The isFirstLoad flag keeps the period handler idle until that first
 * full-year load has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Data;

namespace CytaVel
{
    /// <summary>
    /// Báo cáo kết quả kinh doanh
    /// </summary>
    public partial class UC_BaoCaoKetQuaKinhDoanh : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Business-center row from StartUp.GetBusinessCenterInfo; it supplies the stored procedure
        /// name, the vbrowse1/ebrowse1 grid layouts and the file_maubc used to preselect a
        /// template.
        /// </summary>
        public DataRow drInfo;
        SqlCommand cmd;

        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }
        /// <summary>
        /// Replaced on every Reload_Data; ShowBaoCao binds only its first table.
        /// </summary>
        public DataSet dsReport = new DataSet();
        bool show_title = false;
        /// <summary>
        /// Cờ đánh dấu chỉ load lần đầu tiên
        /// </summary>
        public bool isFirstLoad = true;

        public string Id = "0";
        /// <summary>
        /// InitializeComponent must run before Ma_dvcs is set, because that setter writes into
        /// txtMDVCS.
        /// </summary>
        public UC_BaoCaoKetQuaKinhDoanh(string id, bool flag)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = flag;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadReportTemplate();
            if (cboChon_mau.SelectedIndex < 0)
                cboChon_mau.SelectedIndex = 0;
            string mau = "";
            if (cboChon_mau.SelectedItem != null)
                mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
            // The first load always covers the full calendar year, e.g. ngayBaoCao 2024-05-15
            // gives 2024-01-01 to 2024-12-31.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, mau);
            isFirstLoad = false;
            // Any language other than "V" gets the English label.
            if (JalroTra.StartupBase.M_LAN != "V")
                lblChon_mau.Text = "Select";
        }
        /// <summary>
        /// TuNgay_ and DenNgay_ are typed object but are cast to DateTime, so any other value
        /// throws.
        /// </summary>
        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string mau)
        {
            dsReport.Tables.Clear();

            cmd = new SqlCommand();
            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = (DateTime)TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = (DateTime)DenNgay_;
            // The third and fourth dates are the same range one year earlier, as a comparison
            // period, e.g. 2024-01-01 to 2024-12-31 gives 2023-01-01 to 2023-12-31; AddMonths
            // clamps 2024-02-29 to 2023-02-28.
            cmd.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = ((DateTime)TuNgay_).AddMonths(-12);
            cmd.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = ((DateTime)DenNgay_).AddMonths(-12);
            // The unit code is sent as a prefix pattern: "A1" becomes "A1%", and an empty code
            // becomes "%".
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@Mau", SqlDbType.VarChar).Value = mau;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = this.Id;

            dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            ShowBaoCao();
            // The unit-of-measure caption is refreshed after every reload.
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // The old layouts are cleared first so the grid holds only the layout built for the
            // current result columns.
            GrdBrowse.FieldLayouts.Clear();
            // Picks the layout in the current language from drInfo.
            string vbrowse = JalroTra.StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            Infragistics.Windows.DataPresenter.FieldLayout vFieldLayout = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowse, vbrowse, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(vFieldLayout);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            StartUp.To_mau(GrdBrowse);
            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowse, vbrowse);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Does nothing until the first load has finished, so the selector cannot trigger a
            // query before the template list is ready.
            if (!isFirstLoad)
            {
                DateTime TuNgay, DenNgay;
                TuNgay = new DateTime(); DenNgay = new DateTime();
                DateTime NgayLapBaoCao;
                NgayLapBaoCao = FrmMain.ngayBaoCao;

                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    //xem ngay hien tai
                    case "0":
                        TuNgay = DenNgay = NgayLapBaoCao;
                        break;
                    //xem ngay truoc
                    case "1":
                        DenNgay = TuNgay = NgayLapBaoCao.AddDays(-1);
                        break;
                    //xem tuan hien tai
                    case "2":
                        // Weeks run Monday to Sunday: for Wednesday 2024-05-15, DayOfWeek is 3, so
                        // TuNgay is 15 + 1 − 3 = 13 (Monday) and DenNgay is 19 (Sunday).
                        DenNgay = NgayLapBaoCao;
                        // Sunday is value 0 in DayOfWeek, so it is handled apart: going back 6
                        // days reaches the Monday of the same week.
                        if (NgayLapBaoCao.DayOfWeek == DayOfWeek.Sunday)
                        {
                            TuNgay = DenNgay.AddDays(-6);
                        }
                        else
                        {
                            TuNgay = DenNgay.AddDays(1 - (int)NgayLapBaoCao.DayOfWeek);
                        }
                        DenNgay = TuNgay.AddDays(6);
                        break;
                    //xem tuan truoc
                    case "3":
                        DenNgay = NgayLapBaoCao;
                        if (NgayLapBaoCao.DayOfWeek == DayOfWeek.Sunday)
                        {
                            TuNgay = DenNgay.AddDays(-13);
                        }
                        else
                        {
                            // The same Monday calculation moved back 7 days, so the range is the
                            // whole previous week; for a Sunday it is 13 days back.
                            TuNgay = DenNgay.AddDays(1 - (int)NgayLapBaoCao.DayOfWeek - 7);
                        }
                        DenNgay = TuNgay.AddDays(6);
                        break;
                    //xem thang nay
                    case "4":
                        TuNgay = new DateTime(NgayLapBaoCao.Year, NgayLapBaoCao.Month, 1);
                        // The first of the next month minus one day is the last day of the month,
                        // e.g. 2024-02-01 gives 2024-02-29.
                        DenNgay = TuNgay.AddMonths(1).AddDays(-1);
                        break;
                    //xem thang truoc
                    case "5":
                        // In January this gives December 1 of the year before.
                        TuNgay = new DateTime(NgayLapBaoCao.Year, NgayLapBaoCao.Month, 1).AddMonths(-1);
                        DenNgay = TuNgay.AddMonths(1).AddDays(-1);
                        break;
                    //xem quy 1
                    case "6":
                        TuNgay = new DateTime(NgayLapBaoCao.Year, 1, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1);
                        break;
                    //xem quy 2
                    case "7":
                        TuNgay = new DateTime(NgayLapBaoCao.Year, 4, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1);
                        break;
                    //xem quy 3
                    case "8":
                        TuNgay = new DateTime(NgayLapBaoCao.Year, 7, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1);
                        break;
                    //xem quy 4
                    case "9":
                        TuNgay = new DateTime(NgayLapBaoCao.Year, 10, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1);
                        break;
                    //xem bao cao 6 thang dau nam
                    case "10":
                        TuNgay = new DateTime(NgayLapBaoCao.Year, 1, 1);
                        DenNgay = TuNgay.AddMonths(6).AddDays(-1);
                        break;
                    //xem 6 thang cuoi nam
                    case "11":
                        TuNgay = new DateTime(NgayLapBaoCao.Year, 7, 1);
                        DenNgay = new DateTime(NgayLapBaoCao.Year, 12, 31);
                        break;
                    //xem bao cao nam nay
                    case "12":
                        TuNgay = new DateTime(NgayLapBaoCao.Year, 1, 1);
                        DenNgay = new DateTime(NgayLapBaoCao.Year, 12, 31);
                        break;
                    //xem bao cao nam truoc
                    case "13":
                        TuNgay = new DateTime(NgayLapBaoCao.Year - 1, 1, 1);
                        DenNgay = new DateTime(NgayLapBaoCao.Year - 1, 12, 31);
                        break;
                    // Any other value leaves both dates at DateTime's default.
                    default:
                        break;
                }

                // The same template fallback as on load, so Reload_Data always gets the current
                // template's file_maubc when one exists.
                if (cboChon_mau.SelectedIndex < 0)
                    cboChon_mau.SelectedIndex = 0;
                string mau = "";
                if (cboChon_mau.SelectedItem != null)
                    mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
                Reload_Data(TuNgay, DenNgay, txtMDVCS.Text.Trim(), mau);
            }
        }

        private void txtMDVCS_ValueChanged()
        {
            // Reuses the period handler so a new unit code reloads the currently chosen period;
            // the handler does not read its arguments.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }
        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter on an empty unit code only moves focus to the period selector.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbNgayLoc.Focus();
                }
            }
        }
        private void LoadReportTemplate()
        {
            // Lists the templates whose ma_maubc is GLTCC200, in their [order] sequence.
            string sql = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]", "dmmaubc", "GLTCC200");
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(new SqlCommand(sql));
            // With no result table the combo is left as it was, and the caller then falls back to
            // index 0.
            if (ds.Tables.Count == 0)
                return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = JalroTra.StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            // The first row is the default; the loop below replaces it with the row whose
            // file_maubc matches drInfo, and if several rows match, the last one wins.
            cboChon_mau.SelectedIndex = 0;
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                if (ds.Tables[0].Rows[i]["file_maubc"].ToString().Trim() == drInfo["file_maubc"].ToString())
                    cboChon_mau.SelectedIndex = i;
        }
        private void cboChon_mau_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string mau = "";
            if (cboChon_mau.SelectedItem != null)
                mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
            // Once loading has finished, changing the template reloads the chosen period.
            if (!isFirstLoad)
            {
                cbbNgayLoc_SelectedItemChanged(null, null);
                return;
            }
            // The first template change does the full-year load and clears isFirstLoad, so later
            // changes take the branch above.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, mau);
            isFirstLoad = false;
        }
    }
}
