/*
 * Shows a data report for a date period, a unit code and a row limit in an Infragistics grid. The
 * constructor loads a configuration row by Id. After the control loads, the period combo gets its
 * default selection. Changes to the period, the row-count combo or the unit code all go through
 * cbbNgayLoc_SelectedItemChanged, which turns the chosen period into start and end dates relative
 * to DkLoc.Ngay_bc and calls Reload_Data. Reload_Data runs the stored procedure named in the
 * configuration row and replaces dsReport. ShowBaoCao then rebuilds the grid layout from the
 * language-specific browse string and binds the first result table.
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
    /// Interaction logic for UC_BaoCaoDoanhThuMatHang.xaml
    /// </summary>
    public partial class UC_BaoCaoDoanhThuMatHang : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Configuration row fetched by Id; its store_proc, vbrowse1 and ebrowse1 columns drive the
        /// query and the grid layout. It stays null in the designer because the constructor returns
        /// before loading it.
        /// </summary>
        public DataRow drInfo;
        /// <summary>
        /// Holds the latest query result; Reload_Data replaces the whole DataSet, and ShowBaoCao
        /// reads only Tables[0].
        /// </summary>
        public DataSet dsReport = new DataSet();
        public string Id = "0";
        SqlCommand cmd;
        public bool IsDashboard { get; set; }
        /// <summary>
        /// Backed directly by the unit-code text box and trimmed on read, so the value always
        /// matches what the box currently shows.
        /// </summary>
        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }
        public ReportTypes ReportType { get => ReportTypes.Data; }

        public UC_BaoCaoDoanhThuMatHang(string id)
        {
            Id = id;
            InitializeComponent();
            // Set before the design-mode check, so the default unit code also appears in the
            // designer.
            Ma_dvcs = DkLoc.M_Ma_dvcs;
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            drInfo = Func.GetBusinessCenterInfo(id);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority, so the default period is selected only after
            // higher-priority loading and layout work has run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                cbbNgayLoc.SelectedIndex = 12;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();

            cmd = new SqlCommand();
            // The procedure name comes from the configuration row, and the arguments are bound
            // positionally in the order listed here.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @TuNg, @DenNg, @Ma_dvcs, @top, @User_id";
            // Dates are sent as yyyyMMdd text; for example, 15 March 2024 becomes "20240315".
            cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", TuNgay_);
            cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", DenNgay_);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            // The row limit comes from cbbSoDongLoc and is sent as two-character fixed text.
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            // The result needs at least one table, because ShowBaoCao indexes Tables[0].
            dsReport = Sql.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Old layouts are cleared first, so the grid holds only the layout built for the new
            // result.
            GrdBrowse.FieldLayouts.Clear();

            // "V" selects vbrowse1 and any other language selects ebrowse1; the same string drives
            // both the field layout and the sum fields.
            string Browse_str = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();

            var layout = SysFunc.CreateFieldLayout(this.GrdBrowse, Browse_str, dsReport.Tables[0]); 
            GrdBrowse.FieldLayouts.Add(layout);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            SysFunc.CreateSumFieldList(GrdBrowse, Browse_str);

            Update(IsDashboard);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An index of -1 means no period is chosen, so no reload happens.
            if (cbbNgayLoc.SelectedIndex < 0) return;

            // If the period value matches no case, both dates stay at DateTime's default of 1
            // January 0001.
            DateTime TuNg = new DateTime(), DenNg = new DateTime();
            DateTime NgayCT = DkLoc.Ngay_bc;
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    TuNg = DenNg = NgayCT;
                    break;
                case "1":
                    TuNg = DenNg = NgayCT.AddDays(-1);
                    break;
                case "2":
                    DenNg = NgayCT;
                    // Weeks run Monday to Sunday, and Sunday has DayOfWeek 0, so it is handled
                    // separately. A Wednesday (3) moves 1 - 3 = -2 days back to Monday, and DenNg
                    // lands six days later, on Sunday.
                    if (NgayCT.DayOfWeek == DayOfWeek.Sunday) TuNg = DenNg.AddDays(-6);
                    else TuNg = DenNg.AddDays(1 - (int)NgayCT.DayOfWeek);
                    DenNg = TuNg.AddDays(6);
                    break;
                case "3":
                    DenNg = NgayCT;
                    // This is the current week shifted back seven days; from a Sunday it goes back
                    // 13 days to the previous week's Monday.
                    if (NgayCT.DayOfWeek == DayOfWeek.Sunday) TuNg = DenNg.AddDays(-13);
                    else TuNg = DenNg.AddDays(1 - (int)NgayCT.DayOfWeek - 7);
                    DenNg = TuNg.AddDays(6);
                    break;                
                case "4":
                    TuNg = new DateTime(NgayCT.Year, NgayCT.Month, 1);
                    // The day before the first of next month is the last day of this month; for
                    // example, February 2024 ends on the 29th.
                    DenNg = TuNg.AddMonths(1).AddDays(-1);
                    break;
                case "5":
                    // For January, AddMonths rolls back to December of the previous year.
                    TuNg = new DateTime(NgayCT.Year, NgayCT.Month, 1).AddMonths(-1);
                    DenNg = TuNg.AddMonths(1).AddDays(-1);
                    break;
                case "6":
                    // Cases 6 to 9 are the four quarters of NgayCT's year, each ending the day
                    // before the next quarter starts, such as 1 January to 31 March.
                    TuNg = new DateTime(NgayCT.Year, 1, 1);
                    DenNg = TuNg.AddMonths(3).AddDays(-1);
                    break;
                case "7":
                    TuNg = new DateTime(NgayCT.Year, 4, 1);
                    DenNg = TuNg.AddMonths(3).AddDays(-1);
                    break;
                case "8":
                    TuNg = new DateTime(NgayCT.Year, 7, 1);
                    DenNg = TuNg.AddMonths(3).AddDays(-1);
                    break;
                case "9":
                    TuNg = new DateTime(NgayCT.Year, 10, 1);
                    DenNg = TuNg.AddMonths(3).AddDays(-1);
                    break;
                case "10":
                    // Cases 10 and 11 are the first and second half-year, 12 is the whole year,
                    // and 13 is the whole previous year.
                    TuNg = new DateTime(NgayCT.Year, 1, 1);
                    DenNg = TuNg.AddMonths(6).AddDays(-1);
                    break;
                case "11":
                    TuNg = new DateTime(NgayCT.Year, 7, 1);
                    DenNg = new DateTime(NgayCT.Year, 12, 31);
                    break;
                case "12":
                    TuNg = new DateTime(NgayCT.Year, 1, 1);
                    DenNg = new DateTime(NgayCT.Year, 12, 31);
                    break;
                case "13":
                    TuNg = new DateTime(NgayCT.Year - 1, 1, 1);
                    DenNg = new DateTime(NgayCT.Year - 1, 12, 31);
                    break;
            }

            // The unit code and row count are read from the controls rather than from the event,
            // so calls with null sender and args still work.
            Reload_Data(TuNg, DenNg, txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());

        }

        private void txtMDVCS_ValueChanged()
        {
            // Reruns the period calculation and the reload using the current period and row-count
            // selections.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live keyboard state for Enter instead of e.Key; when the unit code is
            // empty, focus moves to the period combo, and otherwise nothing happens.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                    cbbNgayLoc.Focus();
            }
        }

        public void Update(bool isframe)
        {
            // Before the first load there is no layout, so there is nothing to adjust.
            if (GrdBrowse.FieldLayouts.Count == 0) return;

            foreach (var field in GrdBrowse.FieldLayouts[0].Fields)
            {
                // Users may pin each field of the first layout to the near edge, but every field
                // starts unpinned and scrollable.
                field.Settings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Near;
                field.FixedLocation = Infragistics.Windows.DataPresenter.FixedFieldLocation.Scrollable;
            }
        }
    }
}
