/*
 * A WPF user control that charts revenue against costs for one business unit over a chosen date
 * range. On load it queries the full calendar year of FrmMain.ngayBaoCao. After that, the period
 * combo box and the unit text box trigger a new query, and the chart-type combo box only redraws.
 * Reload_Data runs the stored procedure named in drInfo and puts the returned tables in dsReport.
 * ShowBieuDo then builds one of three chart layouts from dsReport.Tables[0] (revenue) and
 * Tables[1] (costs). The flag field, set true only after the first load, keeps both combo-box
 * handlers from acting before then.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalroTra;
using System.Data.SqlClient;
using System.Collections.Generic;
using Infragistics.Windows.Editors;
using DevExpress.Wpf.Charts;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_DoThiDanhThuChiPhi.xaml
    /// </summary>
    public partial class UC_DoThiDanhThuChiPhi : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Rebuilt from scratch on every Reload_Data call, so it only ever holds the most recent
        /// query.
        /// </summary>
        SqlCommand cmd;
        
        /// <summary>
        /// Refreshed on each reload from drInfo. The chart builders read it to decide whether value
        /// labels and point options are shown.
        /// </summary>
        public bool hienSoLieu;
        public DataRow drInfo;     
        /// <summary>
        /// The getter trims the text box value but the setter writes the value as given. Because it
        /// reads and writes txtMDVCS directly, it can only be used after InitializeComponent has
        /// run.
        /// </summary>
        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text =value; }
        }
        /// <summary>
        /// Reload_Data replaces this with the result of ExcuteReader. Every chart builder indexes
        /// Tables[0] and Tables[1], so the query must return at least two tables.
        /// </summary>
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// Stays false until UserControl_Loaded has finished its first query. Until then the
        /// combo-box handlers do nothing, so events raised while the XAML initializes cannot
        /// trigger a query or redraw.
        /// </summary>
        public bool flag = false;
        bool show_title = false;
        public string Id ="0";
        /// <summary>
        /// InitializeComponent must come before the Ma_dvcs assignment, because that setter writes
        /// into txtMDVCS, which does not exist until the XAML is loaded.
        /// </summary>
        public UC_DoThiDanhThuChiPhi(string id,bool show_title_)
        {
            Id = id;
            flag = false;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = show_title_;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }
        
        /// <summary>
        /// Queries 1 January to 31 December of the report date's year, with an empty nhom. flag is
        /// raised only after this call so that the first load does not also fire the handlers.
        /// </summary>
        private void UserControl_Loaded(object sender,RoutedEventArgs e)
        {
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year,1,1), new DateTime(FrmMain.ngayBaoCao.Year,12,31), txtMDVCS.Text,"");
            flag = true;
        }
        /// <summary>
        /// Gets its result in three steps: it clears the old tables, executes the stored procedure,
        /// then hands the new dsReport to ShowBieuDo. The date arguments are typed as object and
        /// are formatted as strings of four-digit year, two-digit month and two-digit day with no
        /// separators.
        /// </summary>
        public void Reload_Data(Object TuNgay_, Object DenNgay_, string ma_dvcs,string nhom)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name comes from the business-center row. The five placeholders are
            // bound in this order to the parameters added below.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @TuNg, @DenNg, @Ma_dvcs, @nhom, @User_id";
            cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", TuNgay_);
            cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", DenNgay_);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar,4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Nhom", SqlDbType.NVarChar, 4000).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
            // Assigns a new DataSet rather than filling the cleared one. Anything holding the old
            // dsReport reference keeps the emptied set.
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);            
            // Must run before ShowBieuDo, because every chart builder reads hienSoLieu while it
            // builds labels and point options.
            hienSoLieu = StartUp.Get_HienThiSoLuong(drInfo);
            ShowBieuDo();
            tblDonViTinh.Text = StartUp.Load_DonViTinh(drInfo);
        }
        /// <summary>
        /// Turns the period code in cbbNgayLoc into a start and end date relative to
        /// FrmMain.ngayBaoCao, then reloads. txtMDVCS_ValueChanged also calls it with null sender
        /// and args, so the body must not touch either one.
        /// </summary>
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {          
            if (flag)
            {
                // These stay at DateTime.MinValue if the period code matches no case, and are then
                // sent to the query unchanged.
                DateTime tungay = new DateTime();
                DateTime denngay = new DateTime();
                DateTime ngayhienthoi = new DateTime();
                
                ngayhienthoi = FrmMain.ngayBaoCao;
                string nhom = "";
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0": //hom nay
                        {
                            tungay = denngay = ngayhienthoi; break;
                        }
                    case "1": //hom qua
                        {
                            denngay = tungay = ngayhienthoi.AddDays(-1); break;
                        }
                    // Weeks run Monday to Sunday. On a Wednesday, DayOfWeek is 3, so tungay = date
                    // + (1 - 3), which is the Monday two days earlier, and denngay = Monday + 6,
                    // which is Sunday. Sunday has DayOfWeek 0, and the formula would give the next
                    // Monday, hence the separate -6 branch.
                    case "2": //tuan nay
                        {
                            denngay = ngayhienthoi;
                            if (ngayhienthoi.DayOfWeek == DayOfWeek.Sunday)
                                tungay = denngay.AddDays(-6);
                            else
                                tungay = denngay.AddDays(1 - (int)ngayhienthoi.DayOfWeek);
                            denngay = tungay.AddDays(6);
                            break;
                        }
                    // Same calculation shifted back seven days. On a Sunday, -13 reaches the
                    // Monday of the previous week, since this week's Monday is -6.
                    case "3"://tuan truoc
                        {
                            denngay = ngayhienthoi;
                            if (ngayhienthoi.DayOfWeek == DayOfWeek.Sunday)
                                tungay = denngay.AddDays(-13);
                            else
                                tungay = denngay.AddDays(1 - (int)ngayhienthoi.DayOfWeek - 7);
                            denngay = tungay.AddDays(6);
                            break;
                        }
                    // Adding one month to the first day and then stepping back one day gives the
                    // true last day, whether the month has 28, 29, 30 or 31 days.
                    case "4"://thang nay
                        {
                            tungay = new DateTime(ngayhienthoi.Year, ngayhienthoi.Month, 1);
                            denngay = tungay.AddMonths(1).AddDays(-1);
                            break;
                        }
                    case "5":// thang truoc
                        {
                            // Starts from the first of the current month and then goes back one
                            // month, so a January report date correctly yields December of the
                            // previous year.
                            tungay = new DateTime(ngayhienthoi.Year, ngayhienthoi.Month, 1).AddMonths(-1);
                            denngay = tungay.AddMonths(1).AddDays(-1);
                            break;
                        }
                    // The quarter cases use fixed calendar quarters of the report date's year,
                    // wherever the report date itself falls.
                    case "6": //quy I
                        {
                            tungay = new DateTime(ngayhienthoi.Year, 1, 1);
                            denngay = tungay.AddMonths(3).AddDays(-1);
                            break;
                        }
                    case "7"://quy II
                        {
                            tungay = new DateTime(ngayhienthoi.Year, 4, 1);
                            denngay = tungay.AddMonths(3).AddDays(-1);
                            break;
                        }
                    case "8": //quy III
                        {
                            tungay = new DateTime(ngayhienthoi.Year, 7, 1);
                            denngay = tungay.AddMonths(3).AddDays(-1);
                            break;
                        }
                    case "9": //quy IV
                        {
                            tungay = new DateTime(ngayhienthoi.Year, 10, 1);
                            denngay = tungay.AddMonths(3).AddDays(-1);
                            break;
                        }
                    case "10"://6 thang dau nam
                        {
                            tungay = new DateTime(ngayhienthoi.Year, 1, 1);
                            denngay = tungay.AddMonths(6).AddDays(-1);
                            break;
                        }
                    // The end date is set directly rather than with the AddMonths pattern; both
                    // give 31 December.
                    case "11": //6 thang cuoi nam 
                        {
                            tungay = new DateTime(ngayhienthoi.Year, 7, 1);
                            denngay = new DateTime(ngayhienthoi.Year, 12, 31);
                            break;
                        }
                    case "12": // nam nay
                        {
                            tungay = new DateTime(ngayhienthoi.Year, 1, 1);
                            denngay = new DateTime(ngayhienthoi.Year, 12, 31);
                            break;
                        }
                    case "13"://Nam truoc
                        {
                            tungay = new DateTime(ngayhienthoi.Year - 1, 1, 1);
                            denngay = new DateTime(ngayhienthoi.Year - 1, 12, 31);
                            break;
                        }
                    default: break;
                }
                
                // int.Parse throws if the combo value is not numeric. Codes 0 to 5 (day, week and
                // month periods) send the combo's display text as nhom; for example, code "4"
                // sends its text, while code "12" sends an empty string.
                if (int.Parse(cbbNgayLoc.Value.ToString().Trim()) < 6)
                    nhom = cbbNgayLoc.Text.Trim();
                // Reads the unit code freshly from the text box, so a changed unit is picked up
                // together with the current period.
                Reload_Data(tungay, denngay, txtMDVCS.Text.Trim(),nhom);
            }
        }
        /// <summary>
        /// Value "1" draws bars with overlaid lines, "2" draws 2D bars, and "3" draws 3D bars. Any
        /// other value draws nothing and leaves the previous diagram on screen. A null Value throws
        /// on ToString.
        /// </summary>
        public void ShowBieuDo()
        {
            if (cbbKieuBieuDo.Value.ToString() == "1")
            {
                ShowBieuDoPhang();
            }
            if (cbbKieuBieuDo.Value.ToString() == "2")
            {
                ShowBieuDo2Chieu();
            }
            if (cbbKieuBieuDo.Value.ToString() == "3")
            {
                ShowBieuDo3Chieu();
            }
        }
        /// <summary>
        /// Draws revenue and cost as side-by-side 2D bars using the quasi-3D bar model. It uses the
        /// same number format for the Y axis and, when enabled, for the point values.
        /// </summary>
        public void ShowBieuDo2Chieu()
        {
            // Number format with zero decimal places, shared by the axis and the point labels.
            NumericOptions tookptip = new NumericOptions();
            tookptip.Format = NumericFormat.Number;
            tookptip.Precision = 0;
            XYDiagram2D diagram = new XYDiagram2D();
            // One label instance is shared by both series, so its visibility and overlap settings
            // apply to both.
            SeriesLabel label = new SeriesLabel();
            label.Visible = hienSoLieu;
            label.ResolveOverlappingMode = ResolveOverlappingMode.HideOverlapped;

            // Revenue comes from Tables[0] with category column dien_giai and value column
            // doanh_thu. The legend text is Vietnamese only when M_LAN equals "V", and English
            // otherwise.
            Series seriesOne = new BarSideBySideSeries2D() { Name = "doanhthu", BarWidth = 0.2, DisplayName = StartupBase.M_LAN.Equals("V")?"Doanh thu":"Revenue", ArgumentDataMember = "dien_giai", ValueDataMember = "doanh_thu", DataSource = dsReport.Tables[0], Label = label };
            ((XYSeries)seriesOne).Brush = StartUp.Get_MauCot(drInfo, 1);
            ((BarSeries2D)seriesOne).Model = new Quasi3DBar2DModel();
            
            // Costs come from Tables[1] with column chi_phi, grouped by the same dien_giai
            // category column so that the bars pair up. Colour index 2 gives it a different colour
            // from revenue.
            Series seriestwo = new BarSideBySideSeries2D() { Name = "chiphi", BarWidth = 0.2, DisplayName = StartupBase.M_LAN.Equals("V") ? "Chi phí" : "Costs", ArgumentDataMember = "dien_giai", ValueDataMember = "chi_phi", DataSource = dsReport.Tables[1], Label = label };
            ((XYSeries)seriestwo).Brush = StartUp.Get_MauCot(drInfo, 2);
            ((BarSeries2D)seriestwo).Model = new Quasi3DBar2DModel();
            
            // Point options are attached only when values are shown. They make each point display
            // its argument together with its zero-decimal value.
            if (hienSoLieu)
            {
                PointOptions pointOptions1 = new PointOptions();
                pointOptions1.PointView = PointView.ArgumentAndValues;
                pointOptions1.ValueNumericOptions = tookptip;
                seriesOne.PointOptions = pointOptions1;
                seriestwo.PointOptions = pointOptions1;
            }
            AxisY2D axisY = new AxisY2D();
            axisY.NumericOptions = tookptip;
            diagram.AxisY = axisY;

            // Zero border, padding and indent let the legend sit flush against the diagram.
            Legend legend = new Legend();
            legend.BorderThickness = new Thickness(0, 0, 0, 0);
            legend.Padding = new Thickness(0, 0, 0, 0);
            legend.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            // Each call assigns a brand-new diagram, so series from an earlier draw are discarded
            // rather than accumulated.
            diagram.Series.AddRange(new Series[] { seriesOne, seriestwo });
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;

        }
        /// <summary>
        /// The 3D counterpart of ShowBieuDo2Chieu, with the same data bindings, colours and number
        /// format. It sets no bar width and no bar model.
        /// </summary>
        public void ShowBieuDo3Chieu()
        {
            XYDiagram3D diagram = new XYDiagram3D();
            SeriesLabel label = new SeriesLabel();
            label.Visible = hienSoLieu;
            label.ResolveOverlappingMode = ResolveOverlappingMode.HideOverlapped;

            Series seriesOne = new BarSeries3D(){ Name="doanhthu",DisplayName=StartupBase.M_LAN.Equals("V")? "Doanh thu":"Revenue",ArgumentDataMember = "dien_giai",ValueDataMember = "doanh_thu",DataSource =dsReport.Tables[0],Label=label};
            ((XYSeries)seriesOne).Brush = StartUp.Get_MauCot(drInfo, 1);

            Series seriestwo = new BarSeries3D() { Name = "chiphi", DisplayName = StartupBase.M_LAN.Equals("V") ? "Chi phí" : "Costs", ArgumentDataMember = "dien_giai", ValueDataMember = "chi_phi", DataSource = dsReport.Tables[1], Label = label };
            ((XYSeries)seriestwo).Brush = StartUp.Get_MauCot(drInfo, 2);

            NumericOptions tookptip = new NumericOptions();
            tookptip.Format = NumericFormat.Number;
            tookptip.Precision = 0;
            if (hienSoLieu)
            {
                PointOptions pointOptions1 = new PointOptions();
                pointOptions1.PointView = PointView.ArgumentAndValues;
                pointOptions1.ValueNumericOptions = tookptip;
                seriesOne.PointOptions = pointOptions1;
                seriestwo.PointOptions = pointOptions1;
            }
            AxisY3D axisY = new AxisY3D();
            axisY.NumericOptions = tookptip;
            diagram.AxisY = axisY;

            Legend legend = new Legend();
            legend.BorderThickness = new Thickness(0, 0, 0, 0);
            legend.Padding = new Thickness(0, 0, 0, 0);
            legend.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            diagram.Series.AddRange(new Series[] { seriesOne,seriestwo});
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;

        }
        /// <summary>
        /// Draws the side-by-side revenue and cost bars and overlays a line series on each, bound
        /// to the same table and column, so a trend line runs through the bar tops.
        /// </summary>
        public void ShowBieuDoPhang()
        {

            XYDiagram2D diagram = new XYDiagram2D();
            SeriesLabel label = new SeriesLabel();
            label.Visible = hienSoLieu;
            label.ResolveOverlappingMode = ResolveOverlappingMode.HideOverlapped;
            SeriesLabel label2 = new SeriesLabel();
            label2.Visible = false;
            Series seriesOne = new BarSideBySideSeries2D() { Name = "doanhthu", BarWidth = 0.2, DisplayName =StartupBase.M_LAN.Equals("V") ? "Doanh thu" : "Revenue", ArgumentDataMember = "dien_giai", ValueDataMember = "doanh_thu", DataSource = dsReport.Tables[0], Label = label };
            ((XYSeries)seriesOne).Brush = StartUp.Get_MauCot(drInfo, 1);

            Series seriestwo = new BarSideBySideSeries2D() { Name = "chiphi", BarWidth = 0.2, DisplayName =StartupBase.M_LAN.Equals("V") ? "Chi phí" : "Costs", ArgumentDataMember = "dien_giai", ValueDataMember = "chi_phi", DataSource = dsReport.Tables[1], Label = label };
            ((XYSeries)seriestwo).Brush = StartUp.Get_MauCot(drInfo, 2);


            // The overlay lines use label2, which is hidden, and no markers. They are kept out of
            // the legend and take the same colour index as their bars, so the legend lists only
            // the two bar series.
            Series seriesthree = new LineSeries2D() { Name = "doanhthu_line", DisplayName = StartupBase.M_LAN.Equals("V") ? "Doanh thu" : "Revenue", ArgumentDataMember = "dien_giai", ValueDataMember = "doanh_thu", DataSource = dsReport.Tables[0], Label = label2 };
            ((LineSeries2D)seriesthree).MarkerVisible = false;
            ((XYSeries)seriesthree).Brush = StartUp.Get_MauCot(drInfo, 1);
            ((Series)seriesthree).ShowInLegend = false;

            Series seriesfour = new LineSeries2D() { Name = "chiphi_line", DisplayName = StartupBase.M_LAN.Equals("V") ? "Chi phí" : "Costs", ArgumentDataMember = "dien_giai", ValueDataMember = "chi_phi", DataSource = dsReport.Tables[1], Label = label2 };
            ((LineSeries2D)seriesfour).MarkerVisible = false;
            ((XYSeries)seriesfour).Brush = StartUp.Get_MauCot(drInfo, 2);
            ((Series)seriesfour).ShowInLegend = false;

            NumericOptions tookptip = new NumericOptions();
            tookptip.Format = NumericFormat.Number;
            tookptip.Precision = 0;
            if (hienSoLieu)
            {
                PointOptions pointOptions1 = new PointOptions();
                pointOptions1.PointView = PointView.ArgumentAndValues;
                pointOptions1.ValueNumericOptions = tookptip;
                seriesOne.PointOptions = pointOptions1;
                seriestwo.PointOptions = pointOptions1;
            }
            AxisY2D axisY = new AxisY2D();
            axisY.NumericOptions = tookptip;
            diagram.AxisY = axisY;

            Legend legend = new Legend();
            legend.BorderThickness = new Thickness(0, 0, 0, 0);
            legend.Padding = new Thickness(0, 0, 0, 0);
            legend.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            diagram.Series.AddRange(new Series[] { seriesOne, seriestwo, seriesthree, seriesfour });
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }
        /// <summary>
        /// Re-runs the period handler with the currently selected period. The handler only acts
        /// when flag is true, so edits made before the first load do not query.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null,null);            
        }
        static public Label labelDVT = new Label();
        static public bool bieudo3chieu = false;
        
        

        private void Load_DonViTinh()
        {
        }

        /// <summary>
        /// Redraws from the data already in dsReport without querying the database again.
        /// </summary>
        private void cbbKieuBieuDo_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(flag)
            {
                ShowBieuDo();
            }
        }
        /// <summary>
        /// Checks the live keyboard state for Enter rather than e.Key. Only when the unit box is
        /// empty does Enter move focus to the period combo; otherwise nothing happens here.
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
