/*
 * Shows a revenue chart for one dashboard entry, using a settings row looked up by Id that
 * supplies the stored procedure name, the bar colours, the unit text and whether values are
 * labelled. On load, and whenever cbbNgayLoc changes or txtMDVCS_ValueChanged runs, Reload_Data
 * runs that procedure for the calendar year of FrmMain.ngayBaoCao, stores the result in dsReport
 * and calls ShowBieuDo. ShowBieuDo picks a flat, quasi-3D or 3D builder from cbbKieuBieuDo. Each
 * builder picks series from cbbNgayLoc, with current-year series reading Tables[0] and prior-year
 * series reading Tables[1], and replaces the chart's diagram and legend. Changing only the chart
 * type redraws from the data already held, and the flag field keeps the combo handlers idle until
 * the first load has finished.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Windows.Input;
using SysLib;

namespace CytaVel
{
    public partial class UC_DoThiSoSanhDoanhThu : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Static, so every instance of this control shares the legend texts.
        /// cbbNgayLoc_SelectedItemChanged overwrites them and the series builders read them when
        /// the chart is drawn. An M_LAN of "V" picks the Vietnamese text, and any other value picks
        /// the English one.
        /// </summary>
        public static string legend_namnay = (StartupBase.M_LAN.Equals("V") ? "Doanh thu" : "Revenue");
        /// <summary>
        /// Prior-year legend text. It stays empty until some instance handles a cbbNgayLoc value of
        /// "2", "3" or "4", which are the only selections that draw prior-year series.
        /// </summary>
        public static string legend_namtrc = "";
        /// <summary>
        /// Rebuilt on each Reload_Data call, so the field only ever holds the last command sent.
        /// </summary>
        SqlCommand cmd;
        /// <summary>
        /// Set from drInfo in Reload_Data before the chart is drawn. The bar builders use it for
        /// label visibility and for the value format.
        /// </summary>
        public bool hienSoLieu;
        /// <summary>
        /// Settings row for this chart, fetched by Id in the constructor. It supplies store_proc,
        /// the bar colours through Get_MauCot and the unit text through Load_DonViTinh.
        /// </summary>
        public DataRow drInfo;

        /// <summary>
        /// The getter trims the text box content; the setter writes the value as given.
        /// </summary>
        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim();}
            set { txtMDVCS.Text = value;}
        }
        
        /// <summary>
        /// Replaced by the procedure result on every reload. Tables[0] feeds the current-year
        /// series and Tables[1] the prior-year series.
        /// </summary>
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// False until the first load in UserControl_Loaded completes, so selection events raised
        /// while the control is being set up neither query nor draw.
        /// </summary>
        public bool flag = false;
        bool show_title = false;
        public string Id = "0";

        /// <summary>
        /// InitializeComponent must run before Ma_dvcs is set, because the setter writes into
        /// txtMDVCS. drInfo is fetched here so that Reload_Data can read it on load.
        /// </summary>
        public UC_DoThiSoSanhDoanhThu(string id, bool show_title_)
        {
            Id = id;
            flag = false;
            InitializeComponent();
            
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = show_title_;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }//end constructor UC_DoThiSoSanhDoanhThu(string id, bool show_title_)

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load always uses grouping "1", whatever cbbNgayLoc shows. flag is raised
            // only afterwards, so the combo handlers do nothing during this first query and draw.
            Reload_Data(txtMDVCS.Text, "1");
            flag = true;
        }

        public void Reload_Data(string ma_dvcs, string nhom)
        {
            DateTime ngaybaocao = default(DateTime);

            // Only the year of this date is used.
            ngaybaocao = FrmMain.ngayBaoCao;

            dsReport.Tables.Clear();
            
            cmd = new SqlCommand();
            // The procedure name comes from drInfo and is concatenated into the command text. The
            // filter values are sent as parameters.
            cmd.CommandText = @"Exec " + drInfo["store_proc"] + @" @TuNg, @DenNg, @Ma_dvcs, @nhom, @User_id";
            // The query spans the whole calendar year of the report date. For a report year Y,
            // @TuNg is "Y0101" and @DenNg is "Y1231", both sent as yyyyMMdd strings.
            cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", new DateTime(ngaybaocao.Year, 1, 1));
            cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", new DateTime(ngaybaocao.Year, 12, 31));
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Nhom", SqlDbType.Char, 1).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value =StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value =Id;
            
            // The returned DataSet replaces dsReport, so the earlier Clear only empties the
            // previous object.
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);

            // Must be set before ShowBieuDo, because each series builder reads hienSoLieu when it
            // creates its series.
            hienSoLieu = StartUp.Get_HienThiSoLuong(drInfo);

            ShowBieuDo();

            // The unit text depends only on drInfo, so it is set independently of the chart.
            tblDonViTinh.Text = StartUp.Load_DonViTinh(drInfo);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Ignored until UserControl_Loaded has done the first load.
            if (flag)
            {
                string nhom = "";
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":
                        nhom = "1";
                        legend_namnay = (StartupBase.M_LAN.Equals("V") ? "Doanh thu" : "Revenue");
                        break;
                    case "1":
                        nhom = "2";
                        legend_namnay = (StartupBase.M_LAN.Equals("V") ? "Doanh thu" : "Revenue");
                        break;
                    case "2":
                        legend_namnay = (StartupBase.M_LAN.Equals("V") ? "Năm nay" : "This year");
                        legend_namtrc =(StartupBase.M_LAN.Equals("V") ? "Năm Trước" : "Last year");
                        nhom = "3";
                        break;
                    case "3":
                        nhom = "1";
                        legend_namnay = (StartupBase.M_LAN.Equals("V") ? "Năm nay" : "This year");
                        legend_namtrc = (StartupBase.M_LAN.Equals("V") ? "Năm Trước" : "Last year");
                        break;
                    case "4":
                        nhom = "2";
                        legend_namnay = (StartupBase.M_LAN.Equals("V") ? "Năm nay" : "This year");
                        legend_namtrc = (StartupBase.M_LAN.Equals("V") ? "Năm Trước" : "Last year");
                        break;
                }
                // The legends must be set before this call, because the reload redraws the chart
                // and the builders copy these strings into DisplayName.
                Reload_Data(txtMDVCS.Text.Trim(), nhom);
            }
        }//end method cbbNgayLoc_SelectedItemChanged

        /// <summary>
        /// Chooses the builder from cbbKieuBieuDo: "1" gives flat bars with lines, "2" quasi-3D
        /// bars and "3" true 3D bars. Any other value leaves the current chart as it is. The
        /// builders read dsReport as it stands, so this method can redraw without a query.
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
                default:
                    break;
            }
        }//end method ShowBieuDo

        /// <summary>
        /// Builds a flat 2D diagram. For "0" and "1" it draws current-year bars with a line over
        /// the same points, and for "2" it draws both years' bars. For "3" and "4" it draws both
        /// years' bars plus a line for each year. Values "2" to "4" index Tables[1], which throws
        /// if the procedure returned only one table. An unknown value gives a diagram with no
        /// series.
        /// </summary>
        private void ShowBieuDoPhang()
        {
            var chartAssetCompByLocation = new DevExpress.Wpf.Charts.XYDiagram2D();

            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamNayPhang(),
                            ShowBieuDoNamNayLine(),
                        });
                    break;
                case "1":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamNayPhang(),
                            ShowBieuDoNamNayLine(),
                        });
                    break;
                case "2":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrcPhang(),
                            ShowBieuDoNamNayPhang(),
                        });
                    break;
                case "3":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrcPhang(),
                            ShowBieuDoNamNayPhang(),
                            ShowBieuDoNamNayLine(),
                            ShowBieuDoNamTruocLine(),
                        });
                    break;
                case "4":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrcPhang(),
                            ShowBieuDoNamNayPhang(), 
                            ShowBieuDoNamNayLine(),
                            ShowBieuDoNamTruocLine(),
                        });
                    break;
               
            }

            // Y axis labels are formatted as numbers with no decimal places.
            var numericOptions = new DevExpress.Wpf.Charts.NumericOptions
            {
                Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                Precision = 0
            };

            var axisY = new DevExpress.Wpf.Charts.AxisY2D
            {
                NumericOptions = numericOptions
            };

            chartAssetCompByLocation.AxisY = axisY;


            // Zero border, padding and indent keep the legend tight against the diagram.
            var legend1 = new DevExpress.Wpf.Charts.Legend
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0,0,0,0),
                IndentFromDiagram = new Thickness(0,0,0,0),
            };

            // Assigning a new diagram drops every series of the previous one, so each redraw
            // starts from scratch.
            chartControl1.Diagram = chartAssetCompByLocation;
            chartControl1.Legend = legend1;  
             
        }//end method ShowBieuDoPhang

        /// <summary>
        /// Makes the same choice of years as the flat chart but without lines. Each bar series gets
        /// its quasi-3D model inside its own builder.
        /// </summary>
        private void ShowBieuDo2Chieu()
        {
            var chartAssetCompByLocation = new DevExpress.Wpf.Charts.XYDiagram2D();
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamNay2Chieu(),
                        });
                    break;
                case "1":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamNay2Chieu(),
                        });
                    break;
                case "2":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrc2Chieu(),
                            ShowBieuDoNamNay2Chieu(),
                        });
                    break;
                case "3":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrc2Chieu(),
                            ShowBieuDoNamNay2Chieu(),
                        });
                    break;
                case "4":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrc2Chieu(),
                            ShowBieuDoNamNay2Chieu(),
                        });
                    break;

            }

            var numericOptions = new DevExpress.Wpf.Charts.NumericOptions
            {
                Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                Precision = 0
            };

            var axisY = new DevExpress.Wpf.Charts.AxisY2D
            {
                NumericOptions = numericOptions
            };

            chartAssetCompByLocation.AxisY = axisY;


            var legend1 = new DevExpress.Wpf.Charts.Legend
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                IndentFromDiagram = new Thickness(0, 0, 0, 0),
            };

            chartControl1.Diagram = chartAssetCompByLocation;
            chartControl1.Legend = legend1;
        }//end method ShowBieuDo2Chieu

        /// <summary>
        /// 3D variant that uses an XYDiagram3D with BarSeries3D series. Its choice of series per
        /// cbbNgayLoc value matches ShowBieuDo2Chieu.
        /// </summary>
        private void ShowBieuDo3Chieu()
        {
            var chartAssetCompByLocation = new DevExpress.Wpf.Charts.XYDiagram3D();
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamNay3Chieu(),
                        });
                    break;
                case "1":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamNay3Chieu(),
                        });
                    break;
                case "2":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrc3Chieu(),
                            ShowBieuDoNamNay3Chieu(),
                        });
                    break;
                case "3":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrc3Chieu(),
                            ShowBieuDoNamNay3Chieu(),
                        });
                    break;
                case "4":
                    chartAssetCompByLocation.Series.AddRange(new[]
                        {
                            ShowBieuDoNamTrc3Chieu(),
                            ShowBieuDoNamNay3Chieu(),
                        });
                    break;

            }

            var numericOptions = new DevExpress.Wpf.Charts.NumericOptions
            {
                Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                Precision = 0
            };

            // Same whole-number format as the 2D charts, applied to the 3D axis type that the 3D
            // diagram uses.
            var axisY = new DevExpress.Wpf.Charts.AxisY3D
            {
                NumericOptions = numericOptions
            };

            chartAssetCompByLocation.AxisY = axisY;


            var legend1 = new DevExpress.Wpf.Charts.Legend
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                IndentFromDiagram = new Thickness(0, 0, 0, 0),
            };

            chartControl1.Diagram = chartAssetCompByLocation;
            chartControl1.Legend = legend1;
        }//end method ShowBieuDo3Chieu
        
        /// <summary>
        /// Current-year bars take their x value from dien_giai and their height from doanh_thu in
        /// Tables[0], using colour slot 1 from Get_MauCot. When hienSoLieu is true, each bar is
        /// labelled with its value at zero decimals. Otherwise the label is hidden and the point
        /// options keep their defaults.
        /// </summary>
        private DevExpress.Wpf.Charts.Series ShowBieuDoNamNayPhang()
        {
            var f2 = new DevExpress.Wpf.Charts.SeriesLabel { Visible = hienSoLieu };

            var f1 = new DevExpress.Wpf.Charts.BarSideBySideSeries2D
            {
                Name = "doanhthunamnay",
                BarWidth = 0.1,
                DisplayName = legend_namnay,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "doanh_thu",
                DataSource = dsReport.Tables[0],
                Label = f2,
            };
            if (hienSoLieu)
            {
                var lsf = new DevExpress.Wpf.Charts.NumericOptions
                {
                    Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                    Precision = 0
                };
                var lsp = new DevExpress.Wpf.Charts.PointOptions
                {
                    PointView = DevExpress.Wpf.Charts.PointView.Values,
                    ValueNumericOptions = lsf
                };
                f1.PointOptions = lsp;
            }
            f1.Brush = StartUp.Get_MauCot(drInfo, 1);
            return f1;
        }//end method ShowBieuDoNamNayPhang

        /// <summary>
        /// Same as ShowBieuDoNamNayPhang except for the Quasi3DBar2DModel, which draws the 2D bars
        /// with a 3D look.
        /// </summary>
        private DevExpress.Wpf.Charts.Series ShowBieuDoNamNay2Chieu()
        {
            var f2 = new DevExpress.Wpf.Charts.SeriesLabel { Visible = hienSoLieu };

            var f1 = new DevExpress.Wpf.Charts.BarSideBySideSeries2D
            {
                Name = "doanhthunamnay",
                BarWidth = 0.1,
                DisplayName = legend_namnay,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "doanh_thu",
                DataSource = dsReport.Tables[0],
                Label = f2,
            };
            if (hienSoLieu)
            {
                var lsf = new DevExpress.Wpf.Charts.NumericOptions
                {
                    Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                    Precision = 0
                };
                var lsp = new DevExpress.Wpf.Charts.PointOptions
                {
                    PointView = DevExpress.Wpf.Charts.PointView.Values,
                    ValueNumericOptions = lsf
                };
                f1.PointOptions = lsp;
            }
            f1.Brush = StartUp.Get_MauCot(drInfo, 1);
            f1.Model = new  DevExpress.Wpf.Charts.Quasi3DBar2DModel();
            return f1;
        }//end method ShowBieuDoNamNay2Chieu

        /// <summary>
        /// Current-year 3D bars reading the same columns, labels and colour as the 2D builders.
        /// Unlike those builders, it sets no BarWidth.
        /// </summary>
        private DevExpress.Wpf.Charts.Series ShowBieuDoNamNay3Chieu()
        {
            var f2 = new DevExpress.Wpf.Charts.SeriesLabel { Visible = hienSoLieu };
            var f1 = new DevExpress.Wpf.Charts.BarSeries3D
            {
                Name = "doanhthunamnay",
                DisplayName =legend_namnay,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "doanh_thu",
                DataSource = dsReport.Tables[0],
                Label = f2,
            };
            if (hienSoLieu)
            {
                var lsf = new DevExpress.Wpf.Charts.NumericOptions
                {
                    Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                    Precision = 0
                };
                var lsp = new DevExpress.Wpf.Charts.PointOptions
                {
                    PointView = DevExpress.Wpf.Charts.PointView.Values,
                    ValueNumericOptions = lsf
                };
                f1.PointOptions = lsp;
            }
            f1.Brush = StartUp.Get_MauCot(drInfo, 1);
            return f1;
        }//end method ShowBieuDoNamNay3Chieu

        /// <summary>
        /// A line tracing the same current-year points as the bars, in the same colour. It is
        /// unlabelled, has no markers and is kept out of the legend, so legend entries and labels
        /// come only from the bars.
        /// </summary>
        private DevExpress.Wpf.Charts.Series ShowBieuDoNamNayLine()
        {
            var f2 = new DevExpress.Wpf.Charts.SeriesLabel {Visible = false};
            DevExpress.Wpf.Charts.Series f1 = new DevExpress.Wpf.Charts.LineSeries2D
            {
                Name = "doanhthunamnay_line",
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "doanh_thu",
                DataSource = dsReport.Tables[0],
                Label = f2,
                MarkerVisible = false,
                Brush =StartUp.Get_MauCot(drInfo, 1), 
                ShowInLegend = false,
            };
            return f1;
        }//end method ShowBieuDoNamNayLine

        /// <summary>
        /// Prior-year counterpart of ShowBieuDoNamNayLine, reading Tables[1] with colour slot 2.
        /// </summary>
        private DevExpress.Wpf.Charts.Series ShowBieuDoNamTruocLine()
        {
            var f2 = new DevExpress.Wpf.Charts.SeriesLabel {Visible = false};
            DevExpress.Wpf.Charts.Series f1 = new DevExpress.Wpf.Charts.LineSeries2D
            {
                Name = "doanhthunamtruoc_line",
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "doanh_thu",
                DataSource = dsReport.Tables[1],
                Label = f2,
                MarkerVisible = false,
                Brush =StartUp.Get_MauCot(drInfo, 2),
                ShowInLegend = false,
            };
            return f1;
        }//end method ShowBieuDoNamTruocLine


        /// <summary>
        /// Prior-year bars with the same columns as the current-year builder but taken from
        /// Tables[1]. legend_namtrc and colour slot 2 set the two years apart when they stand side
        /// by side.
        /// </summary>
        private DevExpress.Wpf.Charts.Series ShowBieuDoNamTrcPhang()
        {
            var f2 = new DevExpress.Wpf.Charts.SeriesLabel { Visible = hienSoLieu };

            var f1 = new DevExpress.Wpf.Charts.BarSideBySideSeries2D
            {
                Name = "doanhthunamtrc",
                BarWidth = 0.1,
                DisplayName =legend_namtrc,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "doanh_thu",
                DataSource = dsReport.Tables[1],
                Label = f2,
            };
            if (hienSoLieu)
            {
                var lsf = new DevExpress.Wpf.Charts.NumericOptions
                {
                    Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                    Precision = 0
                };
                var lsp = new DevExpress.Wpf.Charts.PointOptions
                {
                    PointView = DevExpress.Wpf.Charts.PointView.Values,
                    ValueNumericOptions = lsf
                };
                f1.PointOptions = lsp;
            }
            f1.Brush = StartUp.Get_MauCot(drInfo, 2);
            return f1;
        }//end method ShowBieuDoNamTrcPhang


        /// <summary>
        /// Prior-year bars with the quasi-3D model, drawn next to the bars from
        /// ShowBieuDoNamNay2Chieu.
        /// </summary>
        private DevExpress.Wpf.Charts.Series ShowBieuDoNamTrc2Chieu()
        {
            var f2 = new DevExpress.Wpf.Charts.SeriesLabel { Visible = hienSoLieu };

            var f1 = new DevExpress.Wpf.Charts.BarSideBySideSeries2D
            {
                Name = "doanhthunamtrc",
                BarWidth = 0.1,
                DisplayName = legend_namtrc,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "doanh_thu",
                DataSource = dsReport.Tables[1],
                Label = f2,
            };
            if (hienSoLieu)
            {
                var lsf = new DevExpress.Wpf.Charts.NumericOptions
                {
                    Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                    Precision = 0
                };
                var lsp = new DevExpress.Wpf.Charts.PointOptions
                {
                    PointView = DevExpress.Wpf.Charts.PointView.Values,
                    ValueNumericOptions = lsf
                };
                f1.PointOptions = lsp;
            }
            f1.Brush = StartUp.Get_MauCot(drInfo, 2);
            f1.Model = new DevExpress.Wpf.Charts.Quasi3DBar2DModel();
            return f1;
        }//end method ShowBieuDoNamTrc2Chieu

        /// <summary>
        /// Prior-year 3D bars from Tables[1] in colour slot 2.
        /// </summary>
        private DevExpress.Wpf.Charts.Series ShowBieuDoNamTrc3Chieu()
        {
            var f2 = new DevExpress.Wpf.Charts.SeriesLabel { Visible = hienSoLieu };
            var f1 = new DevExpress.Wpf.Charts.BarSeries3D
            {
                Name = "doanhthunamtrc",
                DisplayName = legend_namtrc,
                ArgumentDataMember = "dien_giai",
                ValueDataMember = "doanh_thu",
                DataSource = dsReport.Tables[1],
                Label = f2,
            };
            if (hienSoLieu)
            {
                var lsf = new DevExpress.Wpf.Charts.NumericOptions
                {
                    Format = DevExpress.Wpf.Charts.NumericFormat.Number,
                    Precision = 0
                };
                var lsp = new DevExpress.Wpf.Charts.PointOptions
                {
                    PointView = DevExpress.Wpf.Charts.PointView.Values,
                    ValueNumericOptions = lsf
                };
                f1.PointOptions = lsp;
            }
            f1.Brush = StartUp.Get_MauCot(drInfo, 2);
            return f1;
        }//end method ShowBieuDoNamTrc3Chieu

        /// <summary>
        /// Reuses the cbbNgayLoc handler to reload with the grouping it currently shows. The null
        /// arguments are harmless because that handler reads neither, and it does nothing before
        /// flag is set.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        /// <summary>
        /// Only redraws from dsReport with no new query, because the chart type does not change
        /// which data is needed.
        /// </summary>
        private void cbbKieuBieuDo_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (flag)
            {
                ShowBieuDo();
            }
        }

        /// <summary>
        /// Keyboard.IsKeyDown checks the live key state rather than e.Key. When Enter is down and
        /// txtMDVCS is empty, focus moves to cbbNgayLoc. e.Handled is never set, so the key still
        /// reaches the text box.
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
