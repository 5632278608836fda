/*
 * Shows a data report for a date period, a unit code and a row limit in an Infragistics grid. Its
 * query also takes an account list and a No_co value from the configuration row. After loading,
 * the period combo is given a default index. The period, row-count and unit-code handlers all run
 * cbbNgayLoc_SelectedItemChanged, which derives start and end dates from DkLoc.Ngay_bc and calls
 * Reload_Data. Reload_Data executes the configured stored procedure and replaces dsReport, and
 * ShowBaoCao rebuilds and binds the grid from the first returned table.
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
    /// Interaction logic for UC_BaoCaoDoanhThuTheoKhachHang.xaml
    /// </summary>
    public partial class UC_BaoCaoDoanhThuTheoKhachHang : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Configuration row loaded by Id in the constructor. It supplies the procedure name, the
        /// account list, the no_co1 value and the browse strings, and it is null in design mode.
        /// </summary>
        public DataRow drInfo;
        public DataSet dsReport = new DataSet();
        public string Id = "0";
        SqlCommand cmd;
        public string No_co = "1";

        public bool IsDashboard { get; set; }
        /// <summary>
        /// Wraps the unit-code text box, trimming on read.
        /// </summary>
        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }
        public ReportTypes ReportType { get => ReportTypes.Data; }

        public UC_BaoCaoDoanhThuTheoKhachHang(string id)
        {
            Id = id;
            InitializeComponent();
            Ma_dvcs = DkLoc.M_Ma_dvcs;
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            drInfo = Func.GetBusinessCenterInfo(id);
            No_co = drInfo["no_co1"].ToString().Trim();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The default period index is set at Background priority, after higher-priority work
            // queued during loading.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                cbbNgayLoc.SelectedIndex = 12;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();

            // The account list is read from the configuration row on every reload and passed as
            // @Tk.
            string stk = drInfo["danh_sach_tk_co"].ToString().Trim();

            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The command text lists eight parameters in the order the procedure receives them,
            // including @Id.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk, @No_co, @top, @User_id, @Id";

            // Unlike the formatted-text dates used elsewhere, the dates are passed as DateTime
            // values typed as SmallDateTime.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = DenNgay_;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = stk;
            cmd.Parameters.Add("@No_co", SqlDbType.Int).Value = No_co;
            // The row limit is two-character fixed text taken from cbbSoDongLoc.
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            // This replaces dsReport with a new DataSet, which must contain at least one table for
            // ShowBaoCao.
            dsReport = Sql.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Clearing first leaves a single layout matching the new result's columns.
            GrdBrowse.FieldLayouts.Clear();

            // Language "V" reads vbrowse1 and anything else reads ebrowse1; both the layout and
            // the sum fields use this one string.
            string Browse_str = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();

            var layout = SysFunc.CreateFieldLayout(this.GrdBrowse, Browse_str, dsReport.Tables[0]); 
            GrdBrowse.FieldLayouts.Add(layout);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            SysFunc.CreateSumFieldList(GrdBrowse, Browse_str);

            Update(IsDashboard);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Without a selected period, the handler returns before any query runs.
            if (cbbNgayLoc.SelectedIndex < 0) return;

            // Dates left unset by an unmatched period value stay at 1 January 0001.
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
                    // The current Monday-to-Sunday week is computed this way. Sunday (DayOfWeek 0)
                    // steps back 6 days; for example, Friday (5) steps 1 - 5 = -4 days to Monday,
                    // and the end date is Monday plus 6.
                    if (NgayCT.DayOfWeek == DayOfWeek.Sunday) TuNg = DenNg.AddDays(-6);
                    else TuNg = DenNg.AddDays(1 - (int)NgayCT.DayOfWeek);
                    DenNg = TuNg.AddDays(6);
                    break;
                case "3":
                    DenNg = NgayCT;
                    // The previous week is computed the same way with 7 more days subtracted; a
                    // Sunday steps back 13 days.
                    if (NgayCT.DayOfWeek == DayOfWeek.Sunday) TuNg = DenNg.AddDays(-13);
                    else TuNg = DenNg.AddDays(1 - (int)NgayCT.DayOfWeek - 7);
                    DenNg = TuNg.AddDays(6);
                    break;                
                case "4":
                    TuNg = new DateTime(NgayCT.Year, NgayCT.Month, 1);
                    // This runs from the first of the month to the day before the next month's
                    // first, so April gives 1 to 30 April.
                    DenNg = TuNg.AddMonths(1).AddDays(-1);
                    break;
                case "5":
                    // AddMonths(-1) on the first of January yields 1 December of the previous
                    // year.
                    TuNg = new DateTime(NgayCT.Year, NgayCT.Month, 1).AddMonths(-1);
                    DenNg = TuNg.AddMonths(1).AddDays(-1);
                    break;
                case "6":
                    // Quarters start on 1 January, 1 April, 1 July and 1 October, and each ends
                    // three months later minus a day.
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
                    // The half-years run from 1 January to 30 June and from 1 July to 31 December;
                    // case 12 covers the full year and case 13 the previous year.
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

            // The unit code and row count come from the controls, so the null arguments passed by
            // the other handlers are harmless.
            Reload_Data(TuNg, DenNg, txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());

        }

        private void txtMDVCS_ValueChanged()
        {
            // Changing the unit code reloads the data for the current period and row limit.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Changing the row limit recomputes the period and reloads.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads Enter from the keyboard state; with an empty unit code, focus moves to the
            // row-count combo, and otherwise nothing happens.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                    cbbSoDongLoc.Focus();
            }
        }

        public void Update(bool isframe)
        {
            // Without a layout there are no fields to configure.
            if (GrdBrowse.FieldLayouts.Count == 0) return;

            foreach (var field in GrdBrowse.FieldLayouts[0].Fields)
            {
                // Every field of the first layout can be pinned to the near side but starts in the
                // scrollable area.
                field.Settings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Near;
                field.FixedLocation = Infragistics.Windows.DataPresenter.FixedFieldLocation.Scrollable;
            }
        }
    }
}
