/*
 * Loads a business-results table from a stored procedure and shows it in an Infragistics grid.
 * When the control loads, it selects an entry in cbbNgayLoc. The selection handler turns that
 * entry's value into a start and end date, resolves the report template and calls Reload_Data.
 * Reload_Data runs the procedure named in drInfo, stores the result in dsReport and has ShowBaoCao
 * rebuild the grid from it. drInfo must be set by the constructor before any reload, and a change
 * to the unit code runs the same path again.
 */
#pragma warning disable 1591

namespace FenveDor.Components
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Editors;
    using DalnoLio;
    using LorlaNor;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Interaction logic for UC_BaoCaoKetQuaKinhDoanh.xaml
    /// </summary>
    public partial class UC_BaoCaoKetQuaKinhDoanh : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Only passed on to Update after each grid rebuild.
        /// </summary>
        public bool IsDashboard { get; set; }

        /// <summary>
        /// The text box is the only storage: the getter trims, the setter writes the value as
        /// given.
        /// </summary>
        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }

        public ReportTypes ReportType
        {
            get { return ReportTypes.Data; }
        }

        /// <summary>
        /// Settings row for this report id, holding the procedure name, browse column lists,
        /// template codes and unit; every reload reads it, so it must be set before the date
        /// selection changes.
        /// </summary>
        public DataRow drInfo;
        public DataSet dsReport = new DataSet();
        private SqlCommand cmd;
        public string Id = "0";

        public UC_BaoCaoKetQuaKinhDoanh(string id)
        {
            InitializeComponent();
            Id = id;

            Ma_dvcs = DkLoc.M_Ma_dvcs;
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                drInfo = Func.GetBusinessCenterInfo(id);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority, so the selection is set after higher-priority loading
            // work; index 12 picks an item by position, while the handler reads that item's Value,
            // so both depend on the order of items in the combo box.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cbbNgayLoc.SelectedIndex = 12;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The dates arrive as object and are cast to DateTime, so any other type throws
        /// InvalidCastException before the query runs.
        /// </summary>
        public void Reload_Data(Object TuNgay_, Object DenNgay_, string ma_dvcs, string mau)
        {
            dsReport.Tables.Clear();

            cmd = new SqlCommand();
            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = (DateTime)TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = (DateTime)DenNgay_;
            // @Ngay_ct3 and @Ngay_ct4 are the same range one year earlier: 2024-01-01..2024-12-31
            // becomes 2023-01-01..2023-12-31, and AddMonths turns 2024-02-29 into 2023-02-28.
            cmd.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = ((DateTime)TuNgay_).AddMonths(-12);
            cmd.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = ((DateTime)DenNgay_).AddMonths(-12);
            // The unit code is trimmed and given a trailing %, so "01" is sent as "01%" and an
            // empty box as "%".
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@Mau", SqlDbType.VarChar).Value = mau;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = DalnoLio.Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            // The result replaces dsReport entirely; ShowBaoCao then reads Tables[0], so the
            // procedure must return at least one table.
            dsReport = DalnoLio.Sql.ExcuteReader(cmd);
            ShowBaoCao();

            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Clearing first leaves exactly one layout, which Update later reads as
            // FieldLayouts[0].
            GrdBrowse.FieldLayouts.Clear();
            // Language "V" picks the vbrowse1 column list and any other language picks ebrowse1;
            // the same string drives the layout and the summary fields.
            string bien_ngon_ngu = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            var fl = SysFunc.CreateFieldLayout(GrdBrowse, bien_ngon_ngu, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);

            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            Func.To_mau(GrdBrowse);

            SysFunc.CreateSumFieldList(this.GrdBrowse, bien_ngon_ngu);
            this.Update(this.IsDashboard);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // With no selection (index -1) there is no range, so nothing is loaded.
            if (cbbNgayLoc.SelectedIndex < 0)
                return;

            var tungay = new DateTime();
            var denngay = new DateTime();
            var ngayht = DkLoc.Ngay_bc;

            // A value that matches no case leaves both dates at DateTime's default value.
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                //Hiện tại
                case "0":
                    tungay = denngay = ngayht;
                    break;
                //Ngày hôm qua
                case "1":
                    denngay = tungay = ngayht.AddDays(-1);
                    break;
                //Tuần này
                case "2":
                    denngay = ngayht;
                    // Sunday is 0 in DayOfWeek, so it goes back 6 days to Monday; otherwise a
                    // Wednesday (3) goes back 2 days to Monday, and the end becomes that Monday
                    // plus 6, the Sunday, even when that is after ngayht.
                    if (ngayht.DayOfWeek == DayOfWeek.Sunday)
                        tungay = denngay.AddDays(-6);
                    else
                        tungay = denngay.AddDays(1 - Convert.ToInt32(ngayht.DayOfWeek));
                    denngay = tungay.AddDays(6);
                    break;
                //Tuần trước
                case "3":
                    denngay = ngayht;
                    // Same as the current week, 7 days further back: a Wednesday gives 1 - 3 - 7 =
                    // -9, the Monday of the week before.
                    if (ngayht.DayOfWeek == DayOfWeek.Sunday)
                        tungay = denngay.AddDays(-13);
                    else
                        tungay = denngay.AddDays(1 - Convert.ToInt32(ngayht.DayOfWeek) - 7);
                    denngay = tungay.AddDays(6);
                    break;
                //Tháng này
                case "4":
                    tungay = new DateTime(ngayht.Year, ngayht.Month, 1);
                    // Next month's first day minus one day gives the month end: from 2024-02-15
                    // the range is 2024-02-01..2024-02-29.
                    denngay = tungay.AddMonths(1).AddDays(-1);
                    break;
                //Tháng trước
                case "5":
                    // From 2024-03-15 the range is 2024-02-01..2024-02-29; in January,
                    // AddMonths(-1) moves back to December of the prior year.
                    tungay = new DateTime(ngayht.Year, ngayht.Month, 1).AddMonths(-1);
                    denngay = tungay.AddMonths(1).AddDays(-1);
                    break;
                //Quý 1
                case "6":
                    tungay = new DateTime(ngayht.Year, 1, 1);
                    denngay = tungay.AddMonths(3).AddDays(-1);
                    break;
                //Quý 2
                case "7":
                    tungay = new DateTime(ngayht.Year, 4, 1);
                    denngay = tungay.AddMonths(3).AddDays(-1);
                    break;
                //Quý 3
                case "8":
                    tungay = new DateTime(ngayht.Year, 7, 1);
                    denngay = tungay.AddMonths(3).AddDays(-1);
                    break;
                //Quý 4
                case "9":
                    tungay = new DateTime(ngayht.Year, 10, 1);
                    denngay = tungay.AddMonths(3).AddDays(-1);
                    break;
                //6 tháng đầu
                case "10":
                    tungay = new DateTime(ngayht.Year, 1, 1);
                    denngay = tungay.AddMonths(6).AddDays(-1);
                    break;
                //6 tháng cuối
                case "11":
                    tungay = new DateTime(ngayht.Year, 7, 1);
                    denngay = new DateTime(ngayht.Year, 12, 31);
                    break;
                //Năm nay
                case "12":
                    tungay = new DateTime(ngayht.Year, 1, 1);
                    denngay = new DateTime(ngayht.Year, 12, 31);
                    break;
                //Năm trước
                case "13":
                    tungay = new DateTime(ngayht.Year - 1, 1, 1);
                    denngay = new DateTime(ngayht.Year - 1, 12, 31);
                    break;
            }

            // The template is resolved from drInfo on every change, and the reload uses the box's
            // current text rather than the Ma_dvcs argument passed elsewhere.
            var mau = Res.Dmmaubc.GetMauBC(drInfo["ma_maubc"].ToString().Trim(), drInfo["file_maubc"].ToString().Trim());
            Reload_Data(tungay, denngay, txtMDVCS.Text.Trim(), mau);
        }

        private void txtMDVCS_ValueChanged()
        {
            // The handler reads neither argument, so nulls are accepted; this reruns the current
            // date range with the new unit code.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Reads live keyboard state instead of e.Key; only an empty box moves focus to the
            // date combo, and Enter in a filled box does nothing here.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                    cbbNgayLoc.Focus();
            }
        }

        public void Update(bool isframe)
        {
            // Kiểm tra nếu chưa có FieldLayout nào thì dừng lại
            if (GrdBrowse.FieldLayouts.Count == 0)
                return;

            // Every field of the first layout is unpinned and column pinning is disabled, so the
            // layout built by ShowBaoCao never keeps fixed columns.
            foreach (Field field in GrdBrowse.FieldLayouts[0].Fields)
            {
                field.Settings.AllowFixing = AllowFieldFixing.No;
                field.FixedLocation = FixedFieldLocation.NotFixed;
            }
        }
    }
}
