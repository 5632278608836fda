/*
 * Shows chart data for a configured entry. It loads a settings row by id, runs the stored
 * procedure named in that row, and draws bar or pie charts from the returned tables. The query
 * takes a date range, unit code, two account lists, a group code, the user id and the entry id.
 * The result is cached under an MD5 key built from the command text and two more settings. Which
 * chart layout is used depends on the group code from cbbNgayLoc and the chart kind from cbbChart.
 * Reload_Data fills dsReport before any Show method reads its tables. It runs when the period
 * combobox changes, when the unit textbox loses focus, or when Enter is pressed without modifiers.
 */
using DevExpress.Xpf.Charts;
using DalnoLio;
using static DalnoLio.Sys;
using LorlaNor;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;

namespace FenveDor.Dothi
{
    /// <summary>
    /// Interaction logic for UC_DoThiDanhThuChiPhi.xaml
    /// </summary>
    public partial class UC_DoThiDanhThuChiPhi : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Settings row from the constructor. It supplies the account lists, the procedure name and
        /// the no_co1/no_co2 values, and it is passed to Func helpers for bar colours, the label
        /// flag and the unit text.
        /// </summary>
        public DataRow drInfo;
        private SqlCommand cmd;
        /// <summary>
        /// When false, point labels are hidden on bar charts only; pie labels stay visible.
        /// </summary>
        public bool hienSoLieu;
        public bool IsDashboard { get; set; }
        /// <summary>
        /// The getter trims the textbox text; the setter writes the value unchanged.
        /// </summary>
        public string Ma_dvcs
        {
            get => txtMDVCS.Text.Trim();
            set => txtMDVCS.Text = value;
        }
        public ReportTypes ReportType => ReportTypes.Chart;

        /// <summary>
        /// Table 0 is charted under the chosen year and table 1 under the year before it. The
        /// yearly chart combines both tables.
        /// </summary>
        public DataSet dsReport = new();
        public int No_co = 0;
        /// <summary>
        /// Bound to an Int SQL parameter, so it must hold integer text.
        /// </summary>
        public string Id = "0";
        /// <summary>
        /// MD5 of the last query that returned tables. An empty value means nothing is cached, so
        /// the next reload always fetches.
        /// </summary>
        private string Hash = "";

        /// <summary>
        /// Combined table for the yearly chart. It is built lazily and reset whenever data is
        /// fetched again.
        /// </summary>
        private DataTable tblChartNam = null;
        public UC_DoThiDanhThuChiPhi(string id)
        {
            Id = id;
            InitializeComponent();
            // Stops here in the designer, so no database lookups run at design time.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            drInfo = Func.GetBusinessCenterInfo(id);
            Ma_dvcs = DkLoc.M_Ma_dvcs;
            hienSoLieu = Func.Get_HienThiSoLuong(drInfo);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority defers the selection until loading work is done. Picking the
            // first period entry lets the period combobox drive the initial load.
            this.Dispatcher.BeginInvoke(
                  new Action(() =>
                  {
                      // Set default month to query data
                      cbbNgayLoc.SelectedIndex = 0;
                  }),
                  DispatcherPriority.Background);
        }

        // Hàm load toàn bộ dữ liệu
        public void Reload_Data(DateTime tungay, DateTime denngay, string ma_dvcs, string nhom)
        {
            // Get column, value in info store
            string tk_no = "", tk_co = "";
            tk_no = drInfo["danh_sach_tk_no"].ToString().Trim();
            tk_co = drInfo["danh_sach_tk_co"].ToString().Trim();

            string storeProc = drInfo["store_proc"]?.ToString().Trim() ?? "";
            // The procedure name is concatenated into the SQL text, so only word characters, dots
            // and brackets are accepted. Any other name returns without loading or redrawing.
            if (!Regex.IsMatch(storeProc, @"^[\w\.\[\]]+$")) return;

            // Set filter to query data
            cmd = new();
            // The procedure must accept these eight arguments in this order.
            cmd.CommandText = "Exec " + storeProc + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk_no, @Tk_co, @nhom, @User_id,@Id";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = tungay;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = denngay;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = tk_no;
            cmd.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = tk_co;
            cmd.Parameters.Add("@nhom", SqlDbType.VarChar).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            String hash = StartupBase.SysObj.SqlString(cmd);
            // Adding no_co1/no_co2 to the key forces a new fetch when those settings change, even
            // if the command text stays the same.
            hash += String.Format("\n-- {0}, {1}", drInfo["no_co1"], drInfo["no_co2"]);
            String Hash2 = Data.GetMd5Hash(hash);
            // On a cache hit, the database is skipped but the chart is still redrawn from the
            // existing dsReport.
            if (Hash2 != Hash)
            {
                // Hash is cleared before fetching. If the fetch returns null or no tables, nothing
                // counts as cached and the next reload tries again.
                Hash = "";
                tblChartNam = null;
                dsReport.Tables.Clear();
                dsReport = Sql.ExcuteReader(cmd);
                if (dsReport != null && dsReport.Tables.Count > 0) Hash = Hash2;
            }
            // The nhom passed here is the combobox value, not a GetDkNgay code.
            ShowBieuDo(tungay, denngay, nhom);
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        #region Show biểu đồ
        public void ShowBieuDo(DateTime tungay, DateTime denngay, string nhom)
        {
            // "1" and "2" draw one year, "3" draws the combined yearly table, and "4" and "5"
            // compare denngay.Year with the year before it. Any other code leaves the current
            // chart unchanged.
            switch (nhom)
            {
                case "1":
                case "2":
                    ShowChart_Theothangquy_cungnam(denngay.Year);
                    break;

                case "3":
                    ShowChart_Theonam();
                    break;

                case "4":
                case "5":
                    ShowChart_Theothangquy_khacnam(denngay.Year);
                    break;
            }
        }

        /// <summary>
        /// cbbChart "1" draws bars and "2" draws a pie. Any other value returns before anything is
        /// changed.
        /// </summary>
        public void ShowChart_Theothangquy_cungnam(int nam)
        {
            Series series = null;
            Diagram diagram = new XYDiagram2D();
            switch (cbbChart.Value?.ToString())
            {
                case "1":
                    diagram = new XYDiagram2D();
                    series = ChartBuilder.Bar.GetSeries("kynay", Func.Get_MauCot(drInfo, 1));
                    XYDiagram2D myDiagram = diagram as XYDiagram2D;
                    myDiagram.AxisY = new AxisY2D() { NumericOptions = series.PointOptions.ValueNumericOptions };
                    if (!hienSoLieu) series.Label.Visible = false;
                    grdChart.RowDefinitions[1].Height = new GridLength(0);
                    break;

                case "2":
                    diagram = new SimpleDiagram2D();
                    series = ChartBuilder.Pie.GetSeries("kynay");
                    grdChart.RowDefinitions[1].Height = new GridLength(25);
                    break;

                default:
                    return;
            }
            // StartupBase.M_LAN "V" selects the Vietnamese caption; every other value gets the
            // English one.
            lblChart1.Text = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + nam;

            series.ArgumentDataMember = ("dien_giai");
            series.ValueDataMember = ("tien");
            series.DataSource = dsReport.Tables[0];
            // A new diagram is built on every call, so series from earlier calls are dropped when
            // it is assigned.
            diagram.Series.AddRange(new Series[] { series });
            chartControl1.Diagram = diagram;
            chartControl1.Legend.Visibility = Visibility.Hidden;

            // Width 0 on column 1 gives the whole width to chartControl1.
            grdChart.ColumnDefinitions[1].Width = new GridLength(0);
        }
        public void ShowChart_Theothangquy_khacnam(int nam)
        {
            // nam1 is the chosen year and nam2 is the year before it.
            int nam1 = nam, nam2 = nam - 1;
            Series series, series2;
            // Any cbbChart value other than "1", including null, takes the two-pie branch.
            if (cbbChart.Value?.ToString() == "1")
            {
                Diagram diagram = new XYDiagram2D();
                series = ChartBuilder.Bar.GetSeries("kynay", Func.Get_MauCot(drInfo, 1));
                series2 = ChartBuilder.Bar.GetSeries("kytruoc", Func.Get_MauCot(drInfo, 2));

                XYDiagram2D myDiagram = diagram as XYDiagram2D;
                // The Y axis reuses the label number format so that axis ticks and bar labels
                // match.
                myDiagram.AxisY = new AxisY2D() { NumericOptions = series.PointOptions.ValueNumericOptions };

                series.DisplayName = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + nam1;
                series.ArgumentDataMember = ("dien_giai");
                series.ValueDataMember = ("tien");
                series.DataSource = dsReport.Tables[0];


                series2.DisplayName = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + nam2;
                series2.ArgumentDataMember = ("dien_giai");
                series2.ValueDataMember = ("tien");
                // The result needs at least two tables for this comparison.
                series2.DataSource = dsReport.Tables[1];


                diagram.Series.AddRange(new Series[] { series, series2 });
                chartControl1.Diagram = diagram;
                chartControl1.Legend.Visibility = Visibility.Visible;
                // chartControl2 is hidden and column 1 collapsed, so both years share one chart
                // with a visible legend.
                chartControl2.Visibility = Visibility.Hidden;

                if (!hienSoLieu)
                {
                    foreach (Series serie in diagram.Series) serie.Label.Visible = false;
                }

                grdChart.ColumnDefinitions[1].Width = new GridLength(0);
                grdChart.RowDefinitions[1].Height = new GridLength(0);
                grdChart.RowDefinitions[1].Height = new GridLength(0);
            }
            else
            {
                // Draws two pies side by side, one for each year.
                Diagram diagram1 = new SimpleDiagram2D();
                Diagram diagram2 = new SimpleDiagram2D();
                series = ChartBuilder.Pie.GetSeries("kynay");
                series2 = ChartBuilder.Pie.GetSeries("kytruoc");

                series.ArgumentDataMember = ("dien_giai");
                series.ValueDataMember = ("tien");
                series.DataSource = dsReport.Tables[0];

                series2.ArgumentDataMember = ("dien_giai");
                series2.ValueDataMember = ("tien");
                series2.DataSource = dsReport.Tables[1];

                // Table 1 (nam2) goes to chartControl1 and table 0 (nam1) to chartControl2, so
                // lblChart1 shows the earlier year and lblChart2 the later one.
                lblChart2.Text = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + nam1;
                lblChart1.Text = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + nam2;

                diagram1.Series.AddRange(new Series[] { series2 });
                diagram2.Series.AddRange(new Series[] { series });
                chartControl1.Diagram = diagram1;
                chartControl2.Diagram = diagram2;
                chartControl2.Visibility = Visibility.Visible;
                chartControl1.Legend.Visibility = Visibility.Hidden;
                chartControl2.Legend.Visibility = Visibility.Hidden;

                // A star width on column 1 splits the space so both chart controls are shown.
                grdChart.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                grdChart.RowDefinitions[1].Height = new GridLength(25);
            }
        }

        /// <summary>
        /// Draws one series over the combined table, as bars or a pie depending on cbbChart.
        /// </summary>
        public void ShowChart_Theonam()
        {
            Diagram diagram = new XYDiagram2D();
            switch (cbbChart.Value?.ToString())
            {
                case "1":
                    diagram = new XYDiagram2D();
                    diagram.Series.AddRange(new Series[] { ChartBuilder.Bar.GetSeries("tien", Func.Get_MauCot(drInfo, 1)) });
                    XYDiagram2D myDiagram = diagram as XYDiagram2D;
                    myDiagram.AxisY = new AxisY2D() { NumericOptions = diagram.Series[0].PointOptions.ValueNumericOptions };

                    if (!hienSoLieu)
                    {
                        foreach (Series serie in diagram.Series) serie.Label.Visible = false;
                    }
                    break;

                case "2":
                    diagram = new SimpleDiagram2D();
                    diagram.Series.AddRange(new Series[] { ChartBuilder.Pie.GetSeries("tien") });
                    break;

                default:
                    return;
            }

            // Built once per fetched dataset: a copy of table 1 with table 0 merged into it.
            // Without a primary key the rows are appended, so table 1's rows come first.
            if (tblChartNam == null)
            {
                tblChartNam = dsReport.Tables[1].Copy();
                tblChartNam.Merge(dsReport.Tables[0]);
            }

            Series series = diagram.Series[0];
            series.ArgumentDataMember = ("dien_giai");
            series.ValueDataMember = ("tien");
            series.DataSource = tblChartNam;
            chartControl1.Diagram = diagram;

            //Hide chart2, width=0 to chart 1 fit with its group box
            grdChart.ColumnDefinitions[1].Width = new GridLength(0);
            grdChart.RowDefinitions[1].Height = new GridLength(0);
        }
        #endregion

        /// <summary>
        /// Does nothing until a period is selected.
        /// </summary>
        private void RefreshData()
        {
            if (cbbNgayLoc.SelectedIndex < 0)
                return;

            DateTime ngayctu = DkLoc.Ngay_bc;
            // The range is always the whole calendar year of Ngay_bc, whatever the period. nhom
            // only reaches the procedure and the chart choice.
            DateTime tu_ngay = new DateTime(ngayctu.Year, 1, 1);
            DateTime den_ngay = new DateTime(ngayctu.Year, 12, 31);
            string nhom = cbbNgayLoc.Value.ToString().Trim();

            Reload_Data(tu_ngay, den_ngay, txtMDVCS.Text.Trim(), nhom);
        }
        #region ==== ___CBB & TXT EVENT__ ====
        // Load data when combobox value was changed
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            RefreshData();
        }

        // Load data when fucus was changed
        private void txtMDVCS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            RefreshData();
        }
        #endregion

        #region ==== ___KEY PRESS EVENT__ ====
        // Load data when pressed Enter
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter pressed with Ctrl, Shift or Alt held is ignored.
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None) return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.Return:
                    RefreshData();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Has an empty body, so calling it changes nothing in this control.
        /// </summary>
        public void Update(bool isframe) { }
    }
}
