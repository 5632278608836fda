/*
 * Loads a report grid from a stored procedure over a date range picked from a list of presets, for
 * the unit code typed in txtMDVCS. The constructor reads the report's settings row (drInfo) by id,
 * including No_co, which decides which account-list column is sent. Picking a preset in cbbNgayLoc
 * turns it into from/to dates and calls Reload_Data. Reload_Data runs the procedure, replaces
 * dsReport and hands its first table to ShowBaoCao, which builds the grid layout and totals from
 * XML held in drInfo. Leaving the unit-code box reruns the same path with the current preset.
 */
using DalnoLio;
using LorlaNor;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenveDor.Components
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoPhatSinhTk.xaml
    /// </summary>
    public partial class UC_BaoCaoPhatSinhTk : UserControl, IBusinessCenter
    {
        public bool IsDashboard { get; set; }
        public DataRow drInfo;

        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }
        public ReportTypes ReportType => ReportTypes.Data;
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// Overwritten in the constructor from the settings column no_co1; "1" makes Reload_Data
        /// send the danh_sach_tk_no list, any other value sends the danh_sach_tk_co list.
        /// </summary>
        public string No_co = "1";
        public string Id = "0";

        SqlCommand cmd;

        public UC_BaoCaoPhatSinhTk(string id)
        {
            Id = id;
            InitializeComponent();
            // In the designer the constructor returns here, so drInfo stays null and no settings
            // are read.
            if (DesignerProperties.GetIsInDesignMode(this)) { return; }
            drInfo = Func.GetBusinessCenterInfo(id);
            No_co = drInfo["no_co1"].ToString().Trim();
            Ma_dvcs = DkLoc.M_Ma_dvcs;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Queued at Background priority so it runs after loading finishes; data is fetched
                // only by the selection handler, which reads cbbNgayLoc.Value rather than this
                // index.
                cbbNgayLoc.SelectedIndex = 12;

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs)
        {
            var tk = "";
            if (No_co == "1")
                tk = drInfo["danh_sach_tk_no"].ToString().Trim();
            else
                tk = drInfo["danh_sach_tk_co"].ToString().Trim();

            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name comes from drInfo and the arguments are positional, so the order
            // of the six placeholders must match the procedure's own parameter order.
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk, @No_co, @User_id";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = DenNgay_;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@No_co", SqlDbType.Int).Value = No_co;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            // dsReport is replaced by the returned set; ShowBaoCao reads its first table, so the
            // procedure must return at least one result set.
            dsReport = Sql.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Old layouts are cleared first so each reload leaves a single layout, which Update
            // reads at index 0.
            GrdBrowse.FieldLayouts.Clear();
            // When M_LAN is "V" the layout comes from vbrowse1, otherwise from ebrowse1; the same
            // XML drives both the fields and the summary list.
            string s_xml = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            var f = SysFunc.CreateFieldLayout(GrdBrowse, s_xml, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(f);

            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            SysFunc.CreateSumFieldList(GrdBrowse, s_xml);
            Update(IsDashboard);
        }

        private void txtMDVCS_ValueChanged()
        {
            // Only Enter on an empty box moves focus on to the date preset list.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text)) cbbNgayLoc.Focus();
            }
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // No selection means there is no range to compute, so nothing is loaded.
            if (cbbNgayLoc.SelectedIndex < 0) return;

            DateTime fromDate = default(DateTime), toDate = default(DateTime);
            var now = DkLoc.Ngay_bc;
            // Every preset is resolved against the report date DkLoc.Ngay_bc, not the system
            // clock.
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    fromDate = toDate = now;
                    break;
                case "1":
                    toDate = fromDate = now.AddDays(-1);
                    break;
                case "2": //tuần này
                    toDate = now;
                    // DayOfWeek counts Sunday as 0, so weeks run Monday to Sunday: on a Wednesday
                    // (3) fromDate is now minus 2 days, the Monday; on a Sunday it is now minus 6.
                    if (now.DayOfWeek == DayOfWeek.Sunday) fromDate = toDate.AddDays(-6);
                    else fromDate = toDate.AddDays(1 - (int)now.DayOfWeek);
                    toDate = fromDate.AddDays(6);
                    break;
                case "3": //tuần trước
                    toDate = now;
                    // Same Monday as case "2", moved back 7 more days; toDate is then that Monday
                    // plus 6.
                    if (now.DayOfWeek == DayOfWeek.Sunday) fromDate = toDate.AddDays(-13);
                    else fromDate = toDate.AddDays(1 - (int)now.DayOfWeek - 7);
                    toDate = fromDate.AddDays(6);
                    break;
                case "4": //tháng này
                    fromDate = new DateTime(now.Year, now.Month, 1);
                    // The first of next month minus one day gives the month's last day, whatever
                    // its length.
                    toDate = fromDate.AddMonths(1).AddDays(-1);
                    break;
                case "5": //tháng trước
                    // In January this rolls back to December 1 of the previous year.
                    fromDate = new DateTime(now.Year, now.Month, 1).AddMonths(-1);
                    toDate = fromDate.AddMonths(1).AddDays(-1);
                    break;
                case "6": //quý 1
                    fromDate = new DateTime(now.Year, 1, 1);
                    toDate = fromDate.AddMonths(3).AddDays(-1);
                    break;
                case "7": //quý 2
                    fromDate = new DateTime(now.Year, 4, 1);
                    toDate = fromDate.AddMonths(3).AddDays(-1);
                    break;
                case "8": //quý 3
                    fromDate = new DateTime(now.Year, 7, 1);
                    toDate = fromDate.AddMonths(3).AddDays(-1);
                    break;
                case "9": //quý 4
                    fromDate = new DateTime(now.Year, 10, 1);
                    toDate = fromDate.AddMonths(3).AddDays(-1);
                    break;
                case "10": //6 tháng đầu năm
                    fromDate = new DateTime(now.Year, 1, 1);
                    toDate = fromDate.AddMonths(6).AddDays(-1);
                    break;
                case "11": //6 tháng cuối năm
                    fromDate = new DateTime(now.Year, 7, 1);
                    toDate = new DateTime(now.Year, 12, 31);
                    break;
                case "12": //năm nay
                    fromDate = new DateTime(now.Year, 1, 1);
                    toDate = new DateTime(now.Year, 12, 31);
                    break;
                case "13": //năm trước
                    fromDate = new DateTime(now.Year - 1, 1, 1);
                    toDate = new DateTime(now.Year - 1, 12, 31);
                    break;
            }
            // A preset value not listed above leaves both dates at default(DateTime).
            Reload_Data(fromDate, toDate, txtMDVCS.Text.Trim());
        }

        private void txtMDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Rerunning the selection handler reloads the current range with the unit code just
            // typed; the handler does not read its event arguments, so null is accepted.
            cbbNgayLoc_SelectedItemChanged(cbbNgayLoc, null);
        }

        public void Update(bool isframe)
        {
            // Called at the end of ShowBaoCao; with no layout there are no fields to adjust.
            if (GrdBrowse.FieldLayouts.Count == 0) return;
            // Every field of the first layout may be pinned to the near edge by the user but
            // starts out scrollable.
            foreach (var f in GrdBrowse.FieldLayouts[0].Fields)
            {
                f.Settings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Near;
                f.FixedLocation = Infragistics.Windows.DataPresenter.FixedFieldLocation.Scrollable;
            }
        }
    }
}
