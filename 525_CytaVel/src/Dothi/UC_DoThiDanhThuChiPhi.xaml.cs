/*
 * Loads yearly figures from a stored procedure named in a settings row and draws them as bar or
 * pie charts on one or two chart controls. The Loaded event, a grouping combo change, leaving the
 * unit box and pressing Enter all go through RefreshData to Reload_Data. Reload_Data caches the
 * returned DataSet under an MD5 hash of the rendered SQL text. ShowBieuDo then picks one of three
 * chart builders from the grouping code. The builders read the shared dsReport, and the yearly
 * builder also keeps a merged table in tblChartNam, which Reload_Data clears whenever it queries
 * again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using DalnoLio;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.DataPresenter;
using DevExpress.Wpf.Charts;
using System.Windows.Input;
using SmLib4;

namespace CytaVel.Dothi
{
    /// <summary>
    /// Interaction logic for UC_DoThiDanhThuChiPhi.xaml
    /// </summary>
    public partial class UC_DoThiDanhThuChiPhi : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Settings row fetched by Id. It supplies the procedure name, the debit and credit account
        /// lists, the bar colours and the no_co1/no_co2 values that are folded into the cache key.
        /// </summary>
        public DataRow drInfo;
        SqlCommand cmd;
        /// <summary>
        /// When false, value labels on bar series are hidden.
        /// </summary>
        public bool hienSoLieu = false;

        #region override method

        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }

        public ReportTypes ReportType
        {
            get { return ReportTypes.Chart; }
        }

        #endregion

        /// <summary>
        /// Result of the last successful query. The chart builders bind table 0 as the current-year
        /// series and table 1 as the previous-year series.
        /// </summary>
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// Stays true until Loaded has run its first refresh, so combo changes made during
        /// initialization do not start a query.
        /// </summary>
        public bool isFirstLoad = true;
        public int No_co = 0;
        public string Id = "0";
        /// <summary>
        /// MD5 of the last query text that returned data. An empty value forces the next
        /// Reload_Data to query.
        /// </summary>
        private string Hash = "";

        #region Init

        public UC_DoThiDanhThuChiPhi(string id)
        {
            Id = id;
            isFirstLoad = true;
            this.InitializeComponent();

            drInfo = StartUp.GetBusinessCenterInfo(id);
            Ma_dvcs = StartUp.M_MA_DVCS_;
            hienSoLieu = StartUp.Get_HienThiSoLuong(drInfo);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshData();
            isFirstLoad = false;
        }
        #endregion

        #region Events

        // Khởi tạo data source
        private DataTable tblChartNam = null;
        /// <summary>
        /// Builds the procedure call from the dates, unit code, account lists, grouping, user and
        /// Id. It runs the call only when the text hash differs from Hash, so changing only the
        /// chart type redraws from cached data.
        /// </summary>
        public void Reload_Data(DateTime tungay, DateTime denngay, string ma_dvcs, string nhom)
        {
            var tk_no = "";
            var tk_co = "";
            tk_no = drInfo["danh_sach_tk_no"].ToString().Trim();
            tk_co = drInfo["danh_sach_tk_co"].ToString().Trim();
            cmd = new SqlCommand();
            // The procedure name is concatenated into the command text; every other input goes in
            // as a typed parameter.
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() +
                " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk_no, @Tk_co, @nhom, @User_id,@Id";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = tungay;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = denngay;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = tk_no;
            cmd.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = tk_co;
            cmd.Parameters.Add("@nhom", SqlDbType.VarChar).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            string sqlText = StartupBase.SysObj.SqlString(cmd);
            // Appends no_co1 and no_co2 as a trailing SQL comment, so a change in either value
            // alters the hash and forces a reload even though neither is sent to the procedure.
            sqlText += string.Format("\n-- {0}, {1}", drInfo["no_co1"], drInfo["no_co2"]);
            
            string newHash = Sys.Data.GetMd5Hash(sqlText);
            if (newHash != Hash)
            {
                // Hash is cleared before the query, so a null or tableless result leaves it empty
                // and the next call retries. tblChartNam is reset because it was derived from the
                // old tables.
                Hash = "";
                tblChartNam = null;
                dsReport.Tables.Clear();
                dsReport = Sql.ExcuteReader(cmd);
                if (dsReport != null && dsReport.Tables.Count > 0) Hash = newHash;
            }

            ShowBieuDo(tungay, denngay, nhom);
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        /// <summary>
        /// Grouping codes 1 and 2 chart the current year, 3 charts yearly totals, and 4 and 5
        /// compare with the previous year. Any other code leaves the chart as it was.
        /// </summary>
        public void ShowBieuDo(DateTime tungay, DateTime denngay, string nhom)
        {
            switch (nhom)
            {
                case "1": // tháng
                case "2": // quý
                    {
                        ShowChart_Theothangquy_cungnam(denngay.Year);
                    }
                    break;

                case "3": // năm
                    {
                        ShowChart_Theonam();
                    }
                    break;

                case "4": // so sánh quý cùng năm khác
                case "5": // so sánh tháng cùng năm khác
                    {
                        ShowChart_Theothangquy_khacnam(denngay.Year);
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws one series from table 0 on chartControl1. Chart type 1 gives a bar chart and 2
        /// gives a pie; any other value returns before the chart is touched.
        /// </summary>
        public void ShowChart_Theothangquy_cungnam(int nam)
        {
            Series gr_kynay = null;
            Diagram2D diagram = new XYDiagram2D();

            switch (cbbChart.Value.ToString())
            {
                case "1": // bar
                    {
                        diagram = new XYDiagram2D();
                        gr_kynay = ChartBuilder.Bar.GetSeries(
                            "kynay", StartUp.Get_MauCot(drInfo, 1));

                        XYDiagram2D diagramBar = (XYDiagram2D)diagram;
                        AxisY2D axisY = new AxisY2D();
                        // Copies the series value format onto the Y axis so axis ticks use the
                        // same number format as the point labels.
                        axisY.NumericOptions = gr_kynay.PointOptions.ValueNumericOptions;
                        diagramBar.AxisY = axisY;

                        if (!hienSoLieu)
                            gr_kynay.Label.Visible = false;

                        // Row 1 of grdChart is collapsed for bars and given 25 units for pies.
                        grdChart.RowDefinitions[1].Height = new GridLength(0);
                    }
                    break;

                case "2": // pie
                    {
                        diagram = new SimpleDiagram2D();
                        gr_kynay = ChartBuilder.Pie.GetSeries("kynay");

                        grdChart.RowDefinitions[1].Height = new GridLength(25);
                    }
                    break;

                default: return;
            }

            lblChart1.Text = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + nam.ToString();
            gr_kynay.ArgumentDataMember = "dien_giai";
            gr_kynay.ValueDataMember = "tien";
            gr_kynay.DataSource = dsReport.Tables[0];

            diagram.Series.AddRange(new DevExpress.Wpf.Charts.Series[] { gr_kynay }); // add series

            chartControl1.Diagram = diagram;
            chartControl1.Legend.Visibility = Visibility.Hidden;
            // Width 0 collapses column 1, so chartControl1 fills the grid.
            grdChart.ColumnDefinitions[1].Width = new GridLength(0);
        }

        /// <summary>
        /// Compares two years. For nam 2024, table 0 becomes "Year 2024" and table 1 "Year 2023".
        /// Bar mode puts both series in one diagram with a legend. Any other chart type draws two
        /// pies: the previous year on chartControl1 and the current year on chartControl2.
        /// </summary>
        public void ShowChart_Theothangquy_khacnam(int nam)
        {
            // The previous year is always nam minus one, matching table 1 of the result.
            int namhientai = nam, namtruoc = nam - 1;
            Series gr_kynay = null;
            Series gr_kytruoc = null;

            if (cbbChart.Value.ToString() == "1")
            {
                Diagram2D diagramBar = new XYDiagram2D();

                gr_kynay = ChartBuilder.Bar.GetSeries(
                    "kynay", StartUp.Get_MauCot(drInfo, 1));

                gr_kytruoc = ChartBuilder.Bar.GetSeries(
                    "kytruoc", StartUp.Get_MauCot(drInfo, 2));

                XYDiagram2D diagram = (XYDiagram2D)diagramBar;
                AxisY2D axisY = new AxisY2D();
                axisY.NumericOptions = gr_kynay.PointOptions.ValueNumericOptions;
                diagram.AxisY = axisY;

                gr_kynay.DisplayName = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + namhientai.ToString();
                gr_kynay.ArgumentDataMember = "dien_giai";
                gr_kynay.ValueDataMember = "tien";
                gr_kynay.DataSource = dsReport.Tables[0];

                gr_kytruoc.DisplayName = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + namtruoc.ToString();
                gr_kytruoc.ArgumentDataMember = "dien_giai";
                gr_kytruoc.ValueDataMember = "tien";
                gr_kytruoc.DataSource = dsReport.Tables[1];

                diagramBar.Series.AddRange(new DevExpress.Wpf.Charts.Series[] { gr_kynay, gr_kytruoc }); // add series

                chartControl1.Diagram = diagramBar;
                chartControl1.Legend.Visibility = Visibility.Visible;
                // Both bar series share chartControl1, so the second control is hidden.
                chartControl2.Visibility = Visibility.Hidden;
                if (!hienSoLieu)
                {
                    foreach (var item in diagram.Series)
                        item.Label.Visible = false;
                }
                grdChart.ColumnDefinitions[1].Width = new GridLength(0);
                grdChart.RowDefinitions[1].Height = new GridLength(0);
                grdChart.RowDefinitions[1].Height = new GridLength(0);
            }
            else
            {
                Diagram2D diagram = new SimpleDiagram2D();
                Diagram2D diagram2 = new SimpleDiagram2D();

                gr_kynay = ChartBuilder.Pie.GetSeries("kynay");
                gr_kytruoc = ChartBuilder.Pie.GetSeries("kytruoc");

                gr_kynay.ArgumentDataMember = "dien_giai";
                gr_kynay.ValueDataMember = "tien";
                gr_kynay.DataSource = dsReport.Tables[0];

                gr_kytruoc.ArgumentDataMember = "dien_giai";
                gr_kytruoc.ValueDataMember = "tien";
                gr_kytruoc.DataSource = dsReport.Tables[1];

                // The labels are swapped on purpose: lblChart1 sits with chartControl1, which
                // shows the previous year.
                lblChart2.Text = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + namhientai.ToString();
                lblChart1.Text = (StartupBase.M_LAN.Equals("V") ? "Năm " : "Year ") + namtruoc.ToString();

                diagram.Series.AddRange(new DevExpress.Wpf.Charts.Series[] { gr_kytruoc }); // add series
                diagram2.Series.AddRange(new DevExpress.Wpf.Charts.Series[] { gr_kynay }); // add series

                chartControl1.Diagram = diagram;
                chartControl2.Diagram = diagram2;
                chartControl2.Visibility = Visibility.Visible;

                chartControl1.Legend.Visibility = Visibility.Hidden;
                chartControl2.Legend.Visibility = Visibility.Hidden;

                // A star width reopens column 1 so chartControl2 appears beside the first pie.
                grdChart.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                grdChart.RowDefinitions[1].Height = new GridLength(25);
            }
        }

        /// <summary>
        /// Draws one series of yearly totals built from both result tables. Chart type 1 gives
        /// bars, 2 gives a pie, and any other value returns before the chart is changed.
        /// </summary>
        public void ShowChart_Theonam()
        {
            Series gr = null;
            Diagram2D diagram = new XYDiagram2D();

            switch (cbbChart.Value.ToString())
            {
                case "1": // bar
                    {
                        diagram = new XYDiagram2D();
                        diagram.Series.AddRange(new DevExpress.Wpf.Charts.Series[] {
                            ChartBuilder.Bar.GetSeries("tien",
                                 StartUp.Get_MauCot(drInfo, 1)) });

                        XYDiagram2D diagramBar = (XYDiagram2D)diagram;
                        AxisY2D axisY = new AxisY2D();
                        // The axis format is read from the series just added, which has index 0 in
                        // the new diagram.
                        axisY.NumericOptions = diagram.Series[0].PointOptions.ValueNumericOptions;
                        diagramBar.AxisY = axisY;
                        if (!hienSoLieu)
                        {
                            foreach (var item in diagram.Series)
                                item.Label.Visible = false;
                        }
                    }
                    break;

                case "2": // pie
                    {
                        diagram = new SimpleDiagram2D();
                        diagram.Series.AddRange(new DevExpress.Wpf.Charts.Series[] {
                            ChartBuilder.Pie.GetSeries("tien") });
                    }
                    break;

                default: return;
            }

            // The combined table is built once per loaded dataset, so switching between bar and
            // pie reuses it until Reload_Data queries again.
            if (tblChartNam == null)
            {
                // A copy keeps the merge from changing dsReport.Tables[1]. Rows of table 1 come
                // first, then table 0 is merged in.
                tblChartNam = dsReport.Tables[1].Copy();
                tblChartNam.Merge(dsReport.Tables[0]);
            }

            gr = diagram.Series[0];
            gr.ArgumentDataMember = "dien_giai";
            gr.ValueDataMember = "tien";
            gr.DataSource = tblChartNam;

            chartControl1.Diagram = diagram;
            grdChart.ColumnDefinitions[1].Width = new GridLength(0);
            grdChart.RowDefinitions[1].Height = new GridLength(0);
        }

        /// <summary>
        /// Always queries the whole calendar year of FrmMain.ngayBaoCao. A report date of 15 May
        /// 2024 gives 1 Jan 2024 to 31 Dec 2024, and the chart builders take the year from the end
        /// date.
        /// </summary>
        private void RefreshData()
        {
            DateTime d = FrmMain.ngayBaoCao;
            DateTime tungay = new DateTime(d.Year, 1, 1);
            DateTime denngay = new DateTime(d.Year, 12, 31);
            string nhomdulieu = cbbNgayLoc.Value.ToString().Trim();

            // The unit code is read straight from the text box, the same value the Ma_dvcs getter
            // returns.
            Reload_Data(tungay, denngay, txtMDVCS.Text.Trim(), nhomdulieu);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Skipped during the first load, because UserControl_Loaded already refreshes once.
            if (!isFirstLoad)
                RefreshData();
        }

        private void txtMDVCS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Runs on every focus loss. The hash check in Reload_Data skips the query when nothing
            // has changed.
            RefreshData();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only a plain Enter refreshes; with Ctrl, Shift or Alt held, the key is ignored.
            if (Keyboard.Modifiers != ModifierKeys.None)
                return;

            switch (e.Key)
            {
                case Key.Enter:
                    RefreshData();
                    break;
            }
        }
        #endregion
    }
}
