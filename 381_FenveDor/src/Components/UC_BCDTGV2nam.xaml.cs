/*
 * Shows a date-filtered report grid for one business-center entry whose settings row is loaded in
 * the constructor. Loading the control selects a preset period in the date combo, and each
 * selection turns that preset into a start and end date and calls Reload_Data. Reload_Data runs
 * the stored procedure named in the settings row and replaces dsReport with its result. ShowBaoCao
 * then rebuilds the grid columns from that data, so it needs Reload_Data to have filled dsReport
 * first. Leaving the unit-code box also reloads with the current period.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using static Infragistics.Windows.DataPresenter.AllowFieldFixing;
using static Infragistics.Windows.DataPresenter.FixedFieldLocation;
using static DalnoLio.Sql;
using static DalnoLio.Sys;
using static LorlaNor.SysFunc;


namespace FenveDor.Components
{
    public partial class UC_BCDTGV2nam : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Settings row for this entry; it supplies the procedure name, account lists, grid layout
        /// strings and unit text. It stays null in design mode.
        /// </summary>
        public DataRow drInfo;
        /// <summary>
        /// Holds the last query result; Reload_Data replaces it and ShowBaoCao binds its first
        /// table.
        /// </summary>
        public DataSet dsReport = new DataSet();
        public bool isFirstLoad = true;
        public bool IsDashboard {  get; set; }
        SqlCommand cmd;
        public int No_co = 0;
        /// <summary>
        /// Unit code kept in the text box, so the box and the property always agree.
        /// </summary>
        public string Ma_dvcs
        {
            get => txtMDVCS.Text.Trim();
            set => txtMDVCS.Text = value;
        }
        public string Id = "0";
        /// <summary>
        /// Always Data: this control shows a grid, not a chart.
        /// </summary>
        public ReportTypes ReportType
        {
            get
            {
                return ReportTypes.Data;
            }
        }

        public UC_BCDTGV2nam(string id)
        {
            Id = id;
            InitializeComponent();
            // Stop here in the designer so that no database lookup runs at design time.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            drInfo = Func.GetBusinessCenterInfo(id);
            Ma_dvcs = DkLoc.M_Ma_dvcs;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred to Background priority so the selection is made once the control is loaded.
            // Setting it raises cbbNgayLoc_SelectedItemChanged, which does the first data load.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cbbNgayLoc.SelectedIndex = 7;
            }), DispatcherPriority.Background);
        }
        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs)
        {
            string strtk_no, strtk_co;

            strtk_no = ""; strtk_co = "";

            // Account lists come from the settings row and are sent as-is to the procedure.
            strtk_no = drInfo["danh_sach_tk_no"].ToString().Trim();
            strtk_co = drInfo["danh_sach_tk_co"].ToString().Trim();
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name is joined into the text from the settings row, while every filter
            // value is passed as a typed parameter.
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk_no, @Tk_co, @User_id";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = DenNgay_;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = strtk_no;
            cmd.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = strtk_co;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
            // The previous DataSet is replaced, not merged.
            dsReport = ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }
        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            string sKeys;
            // Column layout string chosen by the interface language flag.
            if (StartupBase.M_LAN.Equals("V"))
                sKeys = drInfo["vbrowse1"].ToString();
            else
                sKeys = drInfo["ebrowse1"].ToString();
            // Needs at least one result table; the layout is built from the key string and that
            // table's columns.
            var fl = SysFunc.CreateFieldLayout(GrdBrowse, sKeys, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            CreateSumFieldList(GrdBrowse, sKeys);
            Update(IsDashboard);
        }

        private void txtMDVCS_ValueChanged()
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                // Enter on an empty unit code moves focus on to the date combo.
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                    cbbNgayLoc.Focus();
            }
        }
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A cleared selection gives -1, and no reload is done for it.
            if (cbbNgayLoc.SelectedIndex < 0) return;
            DateTime ct1 = new DateTime(),
                ct2 = new DateTime();
            var dt = DkLoc.Ngay_bc;
            // Maps the preset code to a date range around the report date. For example, on a
            // Wednesday (DayOfWeek 3) "2" gives an offset of 1-3 = -2, so the range runs Monday to
            // Monday+6. Sunday counts as the week's last day, hence -6. A code not listed leaves
            // both dates at DateTime's default.
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0"://hôm nay
                    ct1 = ct2 = dt;
                    break;
                case "1"://hôm qua
                    ct2 = ct1 = dt.AddDays(-1);
                    break;
                case "2"://tuần này
                    ct2 = dt;
                    if (dt.DayOfWeek == DayOfWeek.Sunday)
                        ct1 = ct2.AddDays(-6);
                    else ct1 = ct2.AddDays((1 - (int)dt.DayOfWeek));
                    ct2 = ct1.AddDays(6);
                    break;
                case "3"://tuần trước
                    ct2 = dt;
                    if (dt.DayOfWeek == DayOfWeek.Sunday)
                        ct1 = ct2.AddDays(-13);
                    else ct1 = ct2.AddDays((1 - (int)dt.DayOfWeek) - 7);
                    ct2 = ct1.AddDays(6);
                    break;
                case "4"://tháng này
                    ct1 = new DateTime(dt.Year, dt.Month, 1);
                    // First of the next month minus one day gives the month's last day, for
                    // example day 1 to day 30 in a 30-day month.
                    ct2 = ct1.AddMonths(1).AddDays(-1);
                    break;
                case "5"://tháng trước
                    ct1 = new DateTime(dt.Year, dt.Month, 1).AddMonths(-1);
                    ct2 = ct1.AddMonths(1).AddDays(-1);
                    break;
                case "6"://quý 1
                    ct1 = new DateTime(dt.Year, 1, 1);
                    ct2 = ct1.AddMonths(3).AddDays(-1);
                    break;
                case "7"://quý 2
                    ct1 = new DateTime(dt.Year, 4, 1);
                    ct2 = ct1.AddMonths(3).AddDays(-1);
                    break;
                case "8"://quý 3
                    ct1 = new DateTime(dt.Year, 7, 1);
                    ct2 = ct1.AddMonths(3).AddDays(-1);
                    break;
                case "9"://quý 4
                    ct1 = new DateTime(dt.Year, 10, 1);
                    ct2 = ct1.AddMonths(3).AddDays(-1);
                    break;
                case "10"://6 tháng đầu năm
                    ct1 = new DateTime(dt.Year, 1, 1);
                    ct2 = ct1.AddMonths(6).AddDays(-1);
                    break;
                case "11"://6 tháng cuối năm
                    ct1 = new DateTime(dt.Year, 7, 1);
                    ct2 = new DateTime(dt.Year, 12, 31);
                    break;
                case "12"://năm nay
                    ct1 = new DateTime(dt.Year, 1, 1);
                    ct2 = new DateTime(dt.Year, 12, 31);
                    break;
                case "13"://năm trước
                    ct1 = new DateTime(dt.Year - 1, 1, 1);
                    ct2 = new DateTime(dt.Year - 1, 12, 31);
                    break;
            }
            Reload_Data(ct1, ct2, txtMDVCS.Text.Trim());
        }

        private void txtMDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Reloads for the current preset with the new unit code; the handler does not read its
            // arguments.
            cbbNgayLoc_SelectedItemChanged(cbbNgayLoc, null);
        }

        public void Update(bool isframe)
        {
            // Nothing to set before the first load has built a layout.
            if (GrdBrowse.FieldLayouts.Count == 0)
                return;
            foreach (var f in GrdBrowse.FieldLayouts[0].Fields)
            {
                // Users may pin each column to the near side, but every column starts scrollable.
                f.Settings.AllowFixing = Near;
                f.FixedLocation = Scrollable;
            }
        }
    }
}
