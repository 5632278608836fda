/*
 * Loads cost figures from a stored procedure for a chosen date range and unit code, and draws them
 * as a DevExpress chart in this user control. Reload_Data runs the procedure named in drInfo,
 * keeps the result in dsReport and calls ShowBieuDo. ShowBieuDo picks a flat or 3D pie, or a flat
 * or 3D bar chart, from cbbKieuBieuDo. The date-preset combo, the chart-type combo and the unit
 * box all route back into these two methods. The flag field is set only after the first load on
 * Loaded, so the handlers do nothing before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalroTra;
using DevExpress.Xpf.Charts;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_DoThiChiPhiYeuTo.xaml
    /// </summary>
    public partial class UC_DoThiChiPhiYeuTo : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Rebuilt on every Reload_Data call and not kept after the query.
        /// </summary>
        SqlCommand cmd;
        /// <summary>
        /// Settings row for this business-center Id. It supplies the procedure name, the
        /// show-numbers setting, the bar colour and the unit-of-measure text.
        /// </summary>
        public DataRow drInfo;
        /// <summary>
        /// Result of the last query. Every chart reads Tables[0], so the procedure must return at
        /// least one table before any Show method runs.
        /// </summary>
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// When true, the pie charts get a fixed 400x400 diagram with a 50 left/top margin.
        /// Otherwise they size automatically.
        /// </summary>
        public bool xem_chi_tiet = false;
        /// <summary>
        /// Unit code is kept in txtMDVCS itself. The getter trims it, but the setter stores the
        /// value unchanged.
        /// </summary>
        public string Ma_dvcs
        {
            get
            {
                return txtMDVCS.Text.Trim();
            }
            set
            {
                txtMDVCS.Text = value;
            }
        }
        bool show_title = false;
        /// <summary>
        /// Cached from drInfo in Reload_Data. It decides whether bar charts show value labels.
        /// </summary>
        public bool hienSoLieu;
        /// <summary>
        /// Gates both combo handlers. It stays false until UserControl_Loaded has done the first
        /// load.
        /// </summary>
        public bool flag = false;
        public string Id = "0";

        /// <summary>
        /// InitializeComponent must run before Ma_dvcs is assigned, because the setter writes into
        /// txtMDVCS.
        /// </summary>
        public UC_DoThiChiPhiYeuTo(string id, bool show_title_)
        {
            Id = id;
            flag = false;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            xem_chi_tiet = false;
            show_title = show_title_;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        /// <summary>
        /// Initial view covers the whole calendar year of FrmMain.ngayBaoCao. Setting flag
        /// afterwards means combo events raised while the control loads do not trigger a second
        /// query.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text);
            flag = true;
        }

        /// <summary>
        /// TuNgay_ and DenNgay_ are cast to DateTime, so callers must pass DateTime values. The new
        /// result replaces dsReport, then the chart and the unit label are redrawn from it.
        /// </summary>
        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @TuNg, @DenNg, @Ma_dvcs, @User_id";
            // Dates go to the procedure as yyyyMMdd strings. For example, 31 March 2024 becomes
            // "20240331".
            cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", (DateTime)TuNgay_);
            cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", (DateTime)DenNgay_);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = this.Id;
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);
            // Read before ShowBieuDo because the bar-chart methods use hienSoLieu for their
            // labels.
            hienSoLieu = StartUp.Get_HienThiSoLuong(drInfo);
            ShowBieuDo();
            tblDonViTinh.Text = StartUp.Load_DonViTinh(drInfo);
        }

        /// <summary>
        /// Turns the preset code in cbbNgayLoc into a from/to range based on FrmMain.ngayBaoCao,
        /// then reloads for the trimmed unit code. The sender and e arguments are not used, so it
        /// can be called with nulls.
        /// </summary>
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (flag)
            {
                DateTime tu_ngay = new DateTime();
                DateTime den_ngay = new DateTime();
                DateTime ngay_bao_cao = new DateTime();
                ngay_bao_cao = FrmMain.ngayBaoCao;
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0": //Ngay nay
                        tu_ngay = den_ngay = ngay_bao_cao;
                        break;
                    case "1": //Ngay hom qua
                        tu_ngay = den_ngay = ngay_bao_cao.AddDays(-1);
                        break;
                    case "2": //Tuan nay
                        den_ngay = ngay_bao_cao;
                        // DayOfWeek counts Sunday as 0. For Sunday, 1-0 would give the next
                        // Monday, so the code steps back 6 days instead. For a Wednesday (3), 1-3
                        // = -2 gives that Monday. The end date is then Monday plus 6, which is
                        // Sunday.
                        if (ngay_bao_cao.DayOfWeek == DayOfWeek.Sunday) tu_ngay = den_ngay.AddDays(-6);//neu chu nhat
                        else tu_ngay = den_ngay.AddDays(1 - (int)ngay_bao_cao.DayOfWeek);
                        den_ngay = tu_ngay.AddDays(6);
                        break;
                    case "3": //Tuan truoc
                        den_ngay = ngay_bao_cao;
                        // Same idea, one week earlier. For a Wednesday, 1-3-7 = -9 gives the
                        // previous Monday. For a Sunday, -13 days reaches the Monday of the week
                        // before.
                        if (ngay_bao_cao.DayOfWeek == DayOfWeek.Sunday) tu_ngay = den_ngay.AddDays(-13);//neu chu nhat
                        else tu_ngay = den_ngay.AddDays(1 - (int)ngay_bao_cao.DayOfWeek - 7);
                        den_ngay = tu_ngay.AddDays(6);
                        break;
                    case "4": //Thang nay
                        tu_ngay = new DateTime(ngay_bao_cao.Year, ngay_bao_cao.Month, 1);
                        // Month end is the first of the next month minus a day. For a date in
                        // February 2024, this gives 29 Feb.
                        den_ngay = tu_ngay.AddMonths(1).AddDays(-1);
                        break;
                    case "5": //Thang truoc
                        // AddMonths(-1) crosses the year boundary. For any day in January 2024,
                        // the range is 1 Dec 2023 to 31 Dec 2023.
                        tu_ngay = new DateTime(ngay_bao_cao.Year, ngay_bao_cao.Month, 1).AddMonths(-1);
                        den_ngay = tu_ngay.AddMonths(1).AddDays(-1);
                        break;
                    case "6": //Quy I
                        tu_ngay = new DateTime(ngay_bao_cao.Year, 1, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "7": //Quy II
                        tu_ngay = new DateTime(ngay_bao_cao.Year, 4, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "8": //Quy III
                        tu_ngay = new DateTime(ngay_bao_cao.Year, 7, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "9": //Quy IV
                        tu_ngay = new DateTime(ngay_bao_cao.Year, 10, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "10": //6 tháng đầu năm
                        tu_ngay = new DateTime(ngay_bao_cao.Year, 1, 1);
                        den_ngay = tu_ngay.AddMonths(6).AddDays(-1);
                        break;
                    case "11": //6 tháng cuối năm
                        tu_ngay = new DateTime(ngay_bao_cao.Year, 7, 1);
                        den_ngay = new DateTime(ngay_bao_cao.Year, 12, 31);
                        break;
                    case "12": //Năm nay
                        tu_ngay = new DateTime(ngay_bao_cao.Year, 1, 1);
                        den_ngay = new DateTime(ngay_bao_cao.Year, 12, 31);
                        break;
                    case "13": //Năm trước
                        tu_ngay = new DateTime(ngay_bao_cao.Year - 1, 1, 1);
                        den_ngay = new DateTime(ngay_bao_cao.Year - 1, 12, 31);
                        break;
                    // An unknown code leaves both dates at DateTime's default value, and these are
                    // still passed to Reload_Data.
                    default:
                        break;
                }
                Reload_Data(tu_ngay, den_ngay, txtMDVCS.Text.Trim());
            }
        }

        /// <summary>
        /// The chart-type codes "1" to "4" map to flat pie, 3D pie, flat bar and 3D bar. Any other
        /// value leaves the current chart in place.
        /// </summary>
        public void ShowBieuDo()
        {
            if (cbbKieuBieuDo.Value.ToString() == "1")
            {
                ShowDoThiTronPhang();
            }

            if (cbbKieuBieuDo.Value.ToString() == "2")
            {
                ShowDoThiTron3D();
            }

            if (cbbKieuBieuDo.Value.ToString() == "3")
            {
                ShowBieuDoCotPhang();
            }
            if (cbbKieuBieuDo.Value.ToString() == "4")
            {
                ShowBieuDoCot3D();
            }
        }

        /// <summary>
        /// Builds a new diagram and legend on each call and replaces the chart's ones. Series
        /// therefore never pile up across reloads.
        /// </summary>
        public void ShowDoThiTronPhang()
        {
            SimpleDiagram2D diagram = new SimpleDiagram2D();
            if (xem_chi_tiet)
            {
                diagram.Width = 400;
                diagram.Height = 400;
                diagram.Margin = new Thickness(50, 50, 0, 0);
            }
            else
            {
                diagram.Width = Double.NaN;
                diagram.Height = Double.NaN;
                diagram.Margin = new Thickness(0, 0, 0, 0);
            }
            PieSeries2D pieSeries1 = new PieSeries2D() { Name = "chiphi" };
            // When the language is "V", slice names come from dien_giai. Otherwise they come from
            // dien_giai2. Slice sizes come from chi_phi.
            pieSeries1.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            pieSeries1.ValueDataMember = "chi_phi";
            pieSeries1.DataSource = dsReport.Tables[0];
            // A hole radius of 0 draws a full pie, not a doughnut.
            pieSeries1.HoleRadiusPercent = 0;
            // Values are shown as percentages with 2 decimals, in both the point labels and the
            // "{A}: {V}" legend entries.
            NumericOptions valueOptions = new NumericOptions { Format = NumericFormat.Percent, Precision = 2 };
            Legend legend = new Legend() { BorderThickness = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), IndentFromDiagram = new Thickness(0, 0, 0, 0) };
            pieSeries1.PointOptions = new PointOptions { ValueNumericOptions = valueOptions };
            pieSeries1.LegendPointOptions = new PointOptions { Pattern = "{A}: {V}", ValueNumericOptions = valueOptions, PointView = PointView.ArgumentAndValues };
            diagram.Series.AddRange(new Series[] { pieSeries1 });
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }
        
        /// <summary>
        /// Same data binding, sizing and percent formatting as the flat pie, but drawn on a 3D
        /// diagram.
        /// </summary>
        public void ShowDoThiTron3D()
        {
            SimpleDiagram3D diagram = new SimpleDiagram3D();
            if (xem_chi_tiet)
            {
                diagram.Width = 400;
                diagram.Height = 400;
                diagram.Margin = new Thickness(50, 50, 0, 0);
            }
            else
            {
                diagram.Width = Double.NaN;
                diagram.Height = Double.NaN;
                diagram.Margin = new Thickness(0, 0, 0, 0);
            }
            PieSeries3D pieSeries1 = new PieSeries3D() { Name = "chiphi" };
            pieSeries1.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            pieSeries1.ValueDataMember = "chi_phi";
            pieSeries1.DataSource = dsReport.Tables[0];
            pieSeries1.HoleRadiusPercent = 0;
            NumericOptions valueOptions = new NumericOptions { Format = NumericFormat.Percent, Precision = 2 };
            Legend legend = new Legend() { BorderThickness = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), IndentFromDiagram = new Thickness(0, 0, 0, 0) };
            pieSeries1.PointOptions = new PointOptions { ValueNumericOptions = valueOptions };
            pieSeries1.LegendPointOptions = new PointOptions { Pattern = "{A}: {V}", ValueNumericOptions = valueOptions, PointView = PointView.ArgumentAndValues };
            diagram.Series.AddRange(new Series[] { pieSeries1 });
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }

        /// <summary>
        /// Draws one bar per row, with the tk column as the category and chi_phi as the height. The
        /// bar brush comes from Get_MauCot for this center.
        /// </summary>
        public void ShowBieuDoCotPhang()
        {
            XYDiagram2D diagram = new XYDiagram2D();
            // Labels are visible only when hienSoLieu is true.
            SeriesLabel seriesLabel = new SeriesLabel() { Visible = hienSoLieu };
            Series barSideBySideSeries1 = new BarSideBySideSeries2D() { Name = "chiphi", BarWidth = 0.3, DisplayName = StartupBase.M_LAN.Equals("V") ? "Chi phí" : "Costs" };
            barSideBySideSeries1.ArgumentDataMember = "tk";
            barSideBySideSeries1.ValueDataMember = "chi_phi";
            barSideBySideSeries1.DataSource = dsReport.Tables[0];
            barSideBySideSeries1.Label = seriesLabel;
            ((BarSideBySideSeries2D)barSideBySideSeries1).Brush = StartUp.Get_MauCot(drInfo, 1);
            // Whole-number format is shared by the Y axis and, when labels are on, by the bar
            // labels.
            NumericOptions sv = new NumericOptions { Format = NumericFormat.Number, Precision = 0 };
            diagram.AxisY = new AxisY2D() { NumericOptions = sv };
            if (hienSoLieu)
            {
                barSideBySideSeries1.PointOptions = new PointOptions { PointView = PointView.Values, ValueNumericOptions = sv };
            }
            Legend legend = new Legend() { BorderThickness = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), IndentFromDiagram = new Thickness(0, 0, 0, 0) };
            diagram.Series.AddRange(new Series[] { barSideBySideSeries1 });
            
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }
        
        /// <summary>
        /// 3D version of the bar chart, with the same columns, brush and label rule as
        /// ShowBieuDoCotPhang.
        /// </summary>
        public void ShowBieuDoCot3D()
        {
            XYDiagram3D diagram = new XYDiagram3D();
            SeriesLabel seriesLabel = new SeriesLabel() { Visible = hienSoLieu };
            Series barSideBySideSeries1 = new BarSeries3D() { Name = "chiphi", DisplayName = StartupBase.M_LAN.Equals("V") ? "Chi phí" : "Costs" };
            barSideBySideSeries1.ArgumentDataMember = "tk";
            barSideBySideSeries1.ValueDataMember = "chi_phi";
            barSideBySideSeries1.DataSource = dsReport.Tables[0];
            barSideBySideSeries1.Label = seriesLabel;
            ((BarSeries3D)barSideBySideSeries1).Brush = StartUp.Get_MauCot(drInfo, 1);
            NumericOptions sv = new NumericOptions { Format = NumericFormat.Number, Precision = 0 };

            if (hienSoLieu)
            {
                barSideBySideSeries1.PointOptions = new PointOptions { PointView = PointView.Values, ValueNumericOptions = sv };
            }
            diagram.AxisY = new AxisY3D() { NumericOptions = sv };
            Legend legend = new Legend() { BorderThickness = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0), IndentFromDiagram = new Thickness(0, 0, 0, 0) };
            diagram.Series.AddRange(new Series[] { barSideBySideSeries1 });
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }

        /// <summary>
        /// A unit change reuses the date-preset handler, so the data reloads for the currently
        /// selected period. Like that handler, it does nothing until flag is set.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void Load_DonViTinh()
        {
        }

        /// <summary>
        /// Only redraws from the dsReport already loaded. Changing the chart type does not run the
        /// query again.
        /// </summary>
        private void cbbKieuBieuDo_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (flag)
            {
                ShowBieuDo();
            }
        }

        /// <summary>
        /// When Return is pressed in an empty unit box, focus moves to the date-preset combo. A
        /// non-empty box keeps focus.
        /// </summary>
        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbNgayLoc.Focus();
                }
            }
        }
    }
}
