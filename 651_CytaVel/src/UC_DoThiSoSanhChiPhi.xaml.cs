/*
 * Draws a cost chart for one year from a stored procedure's result, and redraws it when the user
 * changes the period filter, the chart style or the unit code in txtMDVCS. Reload_Data runs the
 * procedure named in drInfo, keeps the returned tables in dsReport and calls ShowBieuDo.
 * ShowBieuDo picks flat, quasi-3D or 3D rendering from cbbKieuBieuDo and, from cbbNgayLoc, which
 * series to build. Each series builder binds Tables[0] (current year) or Tables[1] (previous year)
 * and reads hienSoLieu and the static legend strings, so data and labels must be set before
 * drawing. The flag field keeps change handlers from reloading until the first load has run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Data.SqlClient;
using DevExpress.Wpf.Charts;
using SysLib;
using JalroTra;
using System.Data;
using System.Windows.Input;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_DoThiSoSanhChiPhi.xaml
    /// </summary>
    public partial class UC_DoThiSoSanhChiPhi : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Rebuilt on every Reload_Data call and only used to pass the procedure call to
        /// SysObj.ExcuteReader.
        /// </summary>
        private SqlCommand cmd;

        /// <summary>
        /// Legend text for the current-year bar series; static, so a value set by one instance's
        /// period handler is shared by every instance of this control.
        /// </summary>
        public static string legend_namnay = JalroTra.StartupBase.M_LAN.Equals("V")
                    ? "Chi phí"
                    : "Costs";

        /// <summary>
        /// Legend text for the previous-year bar series; starts empty and is set only when the
        /// period filter is "2", "3" or "4", so it keeps its last value when the filter goes back
        /// to "0" or "1".
        /// </summary>
        public static string legend_namtrc = "";

        /// <summary>
        /// Configuration row for this chart, looked up by Id; supplies the procedure name, the bar
        /// colours, the unit label and whether values are shown.
        /// </summary>
        public DataRow drInfo;

        /// <summary>
        /// Bound straight to txtMDVCS; the getter trims, so leading or trailing spaces typed by the
        /// user never reach the caller.
        /// </summary>
        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }


        /// <summary>
        /// Replaced wholesale by each Reload_Data call; series builders read Tables[0] and, for
        /// comparison views, Tables[1], so they must only run after a load has filled it.
        /// </summary>
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// ham khoi tao
        /// </summary>
        public UC_DoThiSoSanhChiPhi(string id, bool show_title_)
        {
            // Id must be set before GetBusinessCenterInfo, and InitializeComponent must run before
            // Ma_dvcs is set because the setter writes to txtMDVCS.
            this.Id = id;
            flag = false;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = show_title_;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        /// <summary>
        /// False until the first load finishes; the change handlers check it so that selection
        /// events raised while the XAML is initialised do not query or draw before drInfo and
        /// dsReport are ready.
        /// </summary>
        public bool flag = false;
        private bool show_title = false;
        /// <summary>
        /// Set from drInfo on each reload; when true the bar series show their values as whole
        /// numbers, when false their labels are hidden.
        /// </summary>
        public bool hienSoLieu;

        public string Id = "0";



        /// <summary>
        /// First load always uses group "1", the same group the period handler sends for filter
        /// values "0" and "3", and only then enables the change handlers.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Reload_Data(txtMDVCS.Text, "1");
            flag = true;
        }

        /// <summary>
        /// Loads the data for the whole calendar year of FrmMain.ngayBaoCao, then redraws the chart
        /// and refreshes the unit label. The nhom argument is the group code produced by the period
        /// handler.
        /// </summary>
        public void Reload_Data(string ma_dvcs, string nhom)
        {
            // Only the year of the report date is used; the day and month are ignored.
            DateTime dt = new DateTime();
            dt = FrmMain.ngayBaoCao;

            // Clears the old tables before the query; dsReport is then replaced by the reader's
            // result anyway.
            this.dsReport.Tables.Clear();
            this.cmd = new SqlCommand();
            // The procedure name is taken from drInfo["store_proc"] and joined into the text,
            // while the values go in as typed parameters.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @TuNg, @DenNg, @Ma_dvcs, @nhom, @User_id";
            // Dates go as yyyyMMdd text: a report date in year Y gives "Y0101" here and "Y1231"
            // for @DenNg, so the range always covers the full year.
            cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}",new DateTime(dt.Year, 1, 1));
            cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}",  new DateTime(dt.Year, 12, 31));
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar,4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Nhom", SqlDbType.Char, 1).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
            // The result must hold at least one table for any chart, and a second one whenever the
            // period filter is "2", "3" or "4", because those views read Tables[1].
            this.dsReport = StartupBase.SysObj.ExcuteReader(cmd);

            // Read before ShowBieuDo because every series builder uses it to decide label
            // visibility.
            hienSoLieu = StartUp.Get_HienThiSoLuong(drInfo);

            this.ShowBieuDo();

            tblDonViTinh.Text = StartUp.Load_DonViTinh(drInfo);
        }

        /// <summary>
        /// Turns the period choice into a group code and legend texts, then reloads. Values "0" and
        /// "3" send group "1", "1" and "4" send "2", and "2" sends "3"; any other value leaves the
        /// code empty. The sender and event arguments are not used, which lets
        /// txtMDVCS_ValueChanged call it with nulls.
        /// </summary>
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.flag)
            {
                string thoiGian = "";
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    // "0" and "1" draw only current-year series, so the legend just says "Chi phí"
                    // or "Costs" depending on StartupBase.M_LAN.
                    case "0":
                        thoiGian = "1";
                        legend_namnay = JalroTra.StartupBase.M_LAN.Equals("V")
                            ? "Chi phí"
                            : "Costs";
                        break;
                    case "1":
                        thoiGian = "2";
                        legend_namnay = JalroTra.StartupBase.M_LAN.Equals("V")
                            ? "Chi phí"
                            : "Costs";
                        break;
                    // "2", "3" and "4" compare two years, so both legend texts are set to
                    // this-year and last-year wording in the current language.
                    case "2":
                        legend_namnay = JalroTra.StartupBase.M_LAN.Equals("V")
                            ? "Năm nay"
                            : "This year";
                        legend_namtrc = JalroTra.StartupBase.M_LAN.Equals("V")
                            ? "Năm Trước"
                            : "Last year";
                        thoiGian = "3";
                        break;
                    case "3":
                        thoiGian = "1";
                        legend_namnay = JalroTra.StartupBase.M_LAN.Equals("V")
                            ? "Năm nay"
                            : "This year";
                        legend_namtrc = JalroTra.StartupBase.M_LAN.Equals("V")
                            ? "Năm Trước"
                            : "Last year";
                        break;
                    case "4":
                        thoiGian = "2";
                        legend_namnay = JalroTra.StartupBase.M_LAN.Equals("V")
                            ? "Năm nay"
                            : "This year";
                        legend_namtrc = JalroTra.StartupBase.M_LAN.Equals("V")
                            ? "Năm Trước"
                            : "Last year";
                        break;
                }
                // The unit code is read from the text box rather than a field, so a changed code
                // is used on every period change.
                Reload_Data(txtMDVCS.Text.Trim(), thoiGian);
            }
        }

        /// <summary>
        /// Chooses the renderer from cbbKieuBieuDo: "1" flat bars with trend lines, "2" quasi-3D
        /// bars, "3" true 3D bars. Any other value draws nothing and leaves the previous chart in
        /// place.
        /// </summary>
        public void ShowBieuDo()
        {
            switch (cbbKieuBieuDo.Value.ToString().Trim())
            {
                case "1":
                    ShowBieuDoPhang();
                    break;
                case "2":
                    ShowBieuDo2Chieu();
                    break;
                case "3":
                    ShowBieuDo3Chieu();
                    break;
            }
        }
        /// <summary>
        /// Builds a new 2D diagram each time, so series from the earlier chart are discarded rather
        /// than added to.
        /// </summary>
        private void ShowBieuDoPhang()
        {
            //Khoi tao truc hoanh, tung chart control
            XYDiagram2D xyDiagram = new XYDiagram2D();//diag


            // "0" and "1" show current-year bars plus a matching line; "2" shows previous and
            // current bars; "3" and "4" add a line for each year. The previous-year bar is added
            // first so it is drawn to the left of the current-year bar in each group.
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    xyDiagram.Series.AddRange(
                        this.ShowBieuDoNamNayPhang(),
                    this.ShowBieuDoNamNayLine());
                    break;
                case "1":
                    xyDiagram.Series.AddRange(
                        this.ShowBieuDoNamNayPhang(),
                    this.ShowBieuDoNamNayLine());
                    break;
                case "2":
                    xyDiagram.Series.AddRange(
                        this.ShowBieuDoNamTrcPhang(),
                    this.ShowBieuDoNamNayPhang());
                    break;
                case "3":
                    xyDiagram.Series.AddRange(
                        this.ShowBieuDoNamTrcPhang(),
                    this.ShowBieuDoNamNayPhang(),
                    this.ShowBieuDoNamNayLine(),
                    this.ShowBieuDoNamTruocLine()
                    );
                    break;
                case "4":
                    xyDiagram.Series.AddRange(
                        this.ShowBieuDoNamTrcPhang(),
                    this.ShowBieuDoNamNayPhang(),
                    this.ShowBieuDoNamNayLine(),
                    this.ShowBieuDoNamTruocLine()
                    );
                    break;
            }

            // Y-axis labels are plain numbers with no decimals, in the same format as the bar
            // value labels.
            NumericOptions numericOptions = new NumericOptions();
            numericOptions.Format = NumericFormat.Number;
            numericOptions.Precision = 0;
                AxisY2D yAxis0 = new AxisY2D();
            yAxis0.NumericOptions = numericOptions;
            xyDiagram.AxisY = yAxis0;

            // Removes border, padding and the gap between legend and diagram so the legend takes
            // as little space as possible.
            Legend l = new Legend();
            l.BorderThickness = new Thickness(0, 0, 0, 0);
            l.Padding = new Thickness(0, 0, 0, 0);
            l.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            // Assigning a new diagram and legend replaces the whole chart; the bound series read
            // dsReport at this point.
            chartControl1.Diagram = xyDiagram;
            chartControl1.Legend = l;
        }

        /// <summary>
        /// Same period logic as the flat view but without trend lines: one current-year series for
        /// "0" and "1", both years for "2" to "4".
        /// </summary>
        private void ShowBieuDo2Chieu()
        {
            //Khoi tao truc hoanh, tung chart control
            XYDiagram2D xyDiagram = new XYDiagram2D();//diag


            // The period filter is read again here, so cbbNgayLoc must keep the value used for the
            // last reload or the series may ask for a table the load did not return.
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamNay2Chieu()
                    );
                    break;
                case "1":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamNay2Chieu()
                    );
                    break;
                case "2":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamTrc2Chieu(),
                         this.ShowBieuDoNamNay2Chieu()
                    );
                    break;
                case "3":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamTrc2Chieu(),
                         this.ShowBieuDoNamNay2Chieu()
                    );
                    break;
                case "4":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamTrc2Chieu(),
                         this.ShowBieuDoNamNay2Chieu()
                    );
                    break;
            }

            NumericOptions numericOptions = new NumericOptions();
            numericOptions.Format = NumericFormat.Number;
            numericOptions.Precision = 0;
            AxisY2D yAxis0 = new AxisY2D();
            yAxis0.NumericOptions = numericOptions;
            xyDiagram.AxisY = yAxis0;

            Legend l = new Legend();
            l.BorderThickness = new Thickness(0, 0, 0, 0);
            l.Padding = new Thickness(0, 0, 0, 0);
            l.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            chartControl1.Diagram = xyDiagram;
            chartControl1.Legend = l;
        }

        /// <summary>
        /// Same series choice as the quasi-3D view, but built on an XYDiagram3D with a 3D Y axis,
        /// so only the 3D series builders fit it.
        /// </summary>
        private void ShowBieuDo3Chieu()
        {
            //Khoi tao truc hoanh, tung chart control
            XYDiagram3D xyDiagram = new XYDiagram3D();//diag


            // For "2" to "4" the previous-year series is added before the current-year one,
            // matching the 2D views.
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamNay3Chieu()
                    );
                    break;
                case "1":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamNay3Chieu()
                    );
                    break;
                case "2":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamTrc3Chieu(),
                         this.ShowBieuDoNamNay3Chieu()
                    );
                    break;
                case "3":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamTrc3Chieu(),
                         this.ShowBieuDoNamNay3Chieu()
                    );
                    break;
                case "4":
                    xyDiagram.Series.AddRange(
                         this.ShowBieuDoNamTrc3Chieu(),
                         this.ShowBieuDoNamNay3Chieu()
                    );
                    break;
            }

            NumericOptions numericOptions = new NumericOptions();
            numericOptions.Format = NumericFormat.Number;
            numericOptions.Precision = 0;
            AxisY3D yAxis0 = new AxisY3D();
            yAxis0.NumericOptions = numericOptions;
            xyDiagram.AxisY = yAxis0;

            Legend l = new Legend();
            l.BorderThickness = new Thickness(0, 0, 0, 0);
            l.Padding = new Thickness(0, 0, 0, 0);
            l.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            chartControl1.Diagram = xyDiagram;
            chartControl1.Legend = l;
        }


        /// <summary>
        /// Current-year flat bar series: bars per "dien_giai" with heights from "chi_phi" in
        /// Tables[0], coloured with colour 1 from drInfo.
        /// </summary>
        private Series ShowBieuDoNamNayPhang()
        {
            SeriesLabel serLbl = new SeriesLabel();
            serLbl.Visible = hienSoLieu;

            // BarWidth 0.1 keeps bars narrow so that a second year's bar fits beside it in the
            // same argument group.
            Series ser = new BarSideBySideSeries2D()
            {
                Name = "chiphinamnay",
                BarWidth = 0.1,
                DisplayName = legend_namnay,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "chi_phi",
                DataSource = this.dsReport.Tables[0],
                Label = serLbl
            };

            // Value labels are configured only when numbers are shown; they then display the value
            // itself with zero decimals.
            if (hienSoLieu)
            {
                NumericOptions numericOptions = new NumericOptions();
                numericOptions.Format = NumericFormat.Number;
                numericOptions.Precision = 0;
                PointOptions pointOptions = new PointOptions();
                pointOptions.PointView = PointView.Values;
                pointOptions.ValueNumericOptions = numericOptions;
                ser.PointOptions = pointOptions;
            }

            ((XYSeries)ser).Brush = StartUp.Get_MauCot(drInfo, 1);

            // The returned series is not yet attached; the caller adds it to a diagram.
            return ser;
        }

        /// <summary>
        /// Same binding and colour as the flat current-year bar, with the Quasi3DBar2DModel set on
        /// it to give a raised look on a 2D diagram.
        /// </summary>
        private Series ShowBieuDoNamNay2Chieu()
        {
            SeriesLabel serLbl2 = new SeriesLabel();
            serLbl2.Visible = hienSoLieu;

            Series ser = new BarSideBySideSeries2D()
            {
                Name = "chiphinamnay",
                BarWidth = 0.1,
                DisplayName = legend_namnay,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "chi_phi",
                DataSource = this.dsReport.Tables[0],
                Label = serLbl2
            };

            if (hienSoLieu)
            {
                NumericOptions numericOptions2 = new NumericOptions();
                numericOptions2.Format = NumericFormat.Number;
                numericOptions2.Precision = 0;
                PointOptions pointOptions2 = new PointOptions();
                pointOptions2.PointView = PointView.Values;
                pointOptions2.ValueNumericOptions = numericOptions2;
                ser.PointOptions = pointOptions2;
            }

            ((XYSeries)ser).Brush = StartUp.Get_MauCot(drInfo, 1);

            ((BarSeries2D)ser).Model = new Quasi3DBar2DModel();
            // The model is set last because it needs the cast to BarSeries2D after the series is
            // fully built.
            return ser;
        }

        /// <summary>
        /// Current-year series for the 3D diagram; it has no BarWidth, unlike the 2D builders.
        /// </summary>
        private Series ShowBieuDoNamNay3Chieu()
        {
            SeriesLabel serLbl3 = new SeriesLabel();
            serLbl3.Visible = hienSoLieu;

            // Uses the same data fields and Tables[0] as the 2D builders, so a change to the
            // procedure's column names must be made in every builder.
            Series ser = new BarSeries3D()
            {
                Name = "chiphinamnay",
                DisplayName = legend_namnay,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "chi_phi",
                DataSource = this.dsReport.Tables[0],
                Label = serLbl3
            };

            if (hienSoLieu)
            {
                NumericOptions numericOptions3 = new NumericOptions();
                numericOptions3.Format = NumericFormat.Number;
                numericOptions3.Precision = 0;
                PointOptions pointOptions3 = new PointOptions();
                pointOptions3.PointView = PointView.Values;
                pointOptions3.ValueNumericOptions = numericOptions3;
                ser.PointOptions = pointOptions3;
            }

            ((XYSeries)ser).Brush = StartUp.Get_MauCot(drInfo, 1);
            return ser;
        }

        /// <summary>
        /// Line through the current-year values, drawn over the bars in the flat view; it shares
        /// colour 1 with the current-year bars so the two read as one year.
        /// </summary>
        private Series ShowBieuDoNamNayLine()
        {
            SeriesLabel serLbl = new SeriesLabel()
            {
                Visible = false
            };

            // Markers and labels are off so the line does not repeat the values already shown on
            // the bars.
            Series ser = new LineSeries2D()
            {
                Name = "chiphinamnay_line",
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "chi_phi",
                DataSource = this.dsReport.Tables[0],
                Label = serLbl,
                MarkerVisible = false
            };
            ((XYSeries)ser).Brush = StartUp.Get_MauCot(drInfo, 1);
            // Kept out of the legend so each year appears there once, through its bar series.
            ser.ShowInLegend = false;

            return ser;
        }


        /// <summary>
        /// Previous-year flat bar series from Tables[1], coloured with colour 2 and labelled with
        /// legend_namtrc.
        /// </summary>
        private Series ShowBieuDoNamTrcPhang()
        {
            SeriesLabel serLbl = new SeriesLabel();
            serLbl.Visible = hienSoLieu;

            // Shares BarWidth 0.1 with the current-year bar so the pair sit side by side at equal
            // width.
            Series ser = new BarSideBySideSeries2D()
            {
                Name = "chiphinamtrc",
                BarWidth = 0.1,
                DisplayName = legend_namtrc,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "chi_phi",
                DataSource = this.dsReport.Tables[1],
                Label = serLbl
            };

            if (hienSoLieu)
            {
                NumericOptions numericOptions = new NumericOptions();
                numericOptions.Format = NumericFormat.Number;
                numericOptions.Precision = 0;
                PointOptions pointOptions = new PointOptions();
                pointOptions.PointView = PointView.Values;
                pointOptions.ValueNumericOptions = numericOptions;
                ser.PointOptions = pointOptions;
            } 
            
            ((XYSeries)ser).Brush = StartUp.Get_MauCot(drInfo, 2);
          
            return ser;
        }
 
 
         /// <summary>
         /// Previous-year bars for the quasi-3D view: Tables[1], colour 2 and the same
         /// Quasi3DBar2DModel as the current-year series.
         /// </summary>
         private Series ShowBieuDoNamTrc2Chieu()
        {
            SeriesLabel serLbl = new SeriesLabel();
            serLbl.Visible = hienSoLieu;

            Series ser = new BarSideBySideSeries2D()
            {
                Name = "chiphinamtrc",
                BarWidth = 0.1,
                DisplayName = legend_namtrc,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "chi_phi",
                DataSource = this.dsReport.Tables[1],
                Label = serLbl
            };

            if (hienSoLieu)
            {
                NumericOptions numericOptions = new NumericOptions();
                numericOptions.Format = NumericFormat.Number;
                numericOptions.Precision = 0;
                PointOptions pointOptions = new PointOptions();
                pointOptions.PointView = PointView.Values;
                pointOptions.ValueNumericOptions = numericOptions;
                ser.PointOptions = pointOptions;
            }

            ((XYSeries)ser).Brush = StartUp.Get_MauCot(drInfo, 2);   

            ((BarSeries2D)ser).Model = new Quasi3DBar2DModel();
            return ser;
        }

        /// <summary>
        /// Previous-year bar series for the 3D diagram, reading Tables[1] with colour 2.
        /// </summary>
        private Series ShowBieuDoNamTrc3Chieu()
        {
            SeriesLabel serLbl = new SeriesLabel();
            serLbl.Visible = hienSoLieu;

            Series ser = new BarSeries3D()
            {
                Name = "chiphinamtrc",
                DisplayName = legend_namtrc,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "chi_phi",
                DataSource = this.dsReport.Tables[1],
                Label = serLbl
            };

            if (hienSoLieu)
            {
                NumericOptions numericOptions = new NumericOptions();
                numericOptions.Format = NumericFormat.Number;
                numericOptions.Precision = 0;
                PointOptions pointOptions = new PointOptions();
                pointOptions.PointView = PointView.Values;
                pointOptions.ValueNumericOptions = numericOptions;
                ser.PointOptions = pointOptions;
            }

            ((XYSeries)ser).Brush = StartUp.Get_MauCot(drInfo, 2);
            return ser;
        }

        /// <summary>
        /// Line through the previous-year values in Tables[1], coloured like the previous-year bars
        /// and kept out of the legend.
        /// </summary>
        private Series ShowBieuDoNamTruocLine()
        {
            SeriesLabel serLbl = new SeriesLabel()
            {
                Visible = false
            };

            Series ser = new LineSeries2D()
            {
                Name = "chiphinamtruoc_line",
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "chi_phi",
                DataSource = this.dsReport.Tables[1],
                Label = serLbl,
                MarkerVisible = false
            };
            ((XYSeries)ser).Brush = StartUp.Get_MauCot(drInfo, 2);
            ser.ShowInLegend = false;

            return ser;
        }


        /// <summary>
        /// A change of unit code reuses the period handler, so the reload uses the current period
        /// choice; like that handler, it does nothing until flag is set.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            this.cbbNgayLoc_SelectedItemChanged(null, null);
        }
        /// <summary>
        /// Changing the chart style only redraws from the data already in dsReport; it does not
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
        /// When Enter is held and the unit code box is empty, focus moves to the period filter
        /// instead of staying in the box.
        /// </summary>
        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the current keyboard state rather than the key in the event arguments, so it
            // is true while Return is down whatever key raised the event.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (String.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbNgayLoc.Focus();
                }
            }
        }
    }
}
