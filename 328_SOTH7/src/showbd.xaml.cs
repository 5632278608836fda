/*
 * Window that draws a comparison chart from the rows of StartUp.dsBieuDo.Tables[0]. It can draw a
 * flat pie, a 3D pie, a flat bar chart or a 3D bar chart. On load it sets the number precision and
 * the interface language, then calls ShowBieuDo. ShowBieuDo sets the title and dispatches on the
 * chart-type combo. Each Show method builds a fresh diagram, series and legend and replaces the
 * ones on chartControl1. The series argument column follows StartupBase.M_LAN. The value column
 * follows cbbTien_SoLuong, where "0" means quantity, and StartUp.kindStyleReport. Combo changes
 * redraw the chart only after the first load has finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LorlaNor;
using JalroTra;
using DevExpress.Wpf.Charts;
using System.Windows.Media.Effects;

namespace SOTH7
{
    /// <summary>
    /// Interaction logic for showbd.xaml
    /// </summary>
    public partial class ShowBD : SmReport.FormFilter
    {
        /// <summary>
        /// Decimal places for the bar charts' Y-axis labels. The pie charts always use percent with
        /// 2 decimals instead.
        /// </summary>
        public int dinhdangsole;

        /// <summary>
        /// Stays false until Window_Loaded has drawn the first chart. The combo handlers check it,
        /// so selection events raised during initialization do not rebuild the chart early.
        /// </summary>
        public bool flag = false;
        public ShowBD()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            this.ShowInTaskbar = false;           
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts at 0 when kindStyleReport is 1, otherwise 2. In the kind-1 case, ShowBieuDo
            // immediately replaces this value based on the quantity/amount combo.
            dinhdangsole = StartUp.kindStyleReport.Equals(1) ? 0 :2;
            this.Title = StartupBase.M_LAN.Equals("V") ? "Bieu do so sanh giua cac ky" : "Comparison chart";
            // Only "E" relabels the two combo captions. Any other language code keeps the captions
            // from the markup.
            if (StartupBase.M_LAN == "E")
            {
                tblKieuBieuDo.Text = "Type";                
                tblTienSoLuong.Text = "Chart";                
            }                    
            // The first chart is drawn before flag is set, so this call is the only draw that runs
            // while flag is false.
            ShowBieuDo();
            flag = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Rebuilds the whole chart from the current combo selections. A chart type other than
        /// "1"–"4" leaves the previous diagram in place, though the title is still updated.
        /// </summary>
        public void ShowBieuDo()
        {

            // Only in kind 1 does precision depend on the data shown: quantity ("0") gets 2
            // decimals and amount gets 0. Other kinds keep the 2 set on load.
            if (StartUp.kindStyleReport.Equals(1)) dinhdangsole = cbbTien_SoLuong.Value.ToString().Equals("0") ? 2 : 0;
            // When M_LAN is "V" the title is Vietnamese, otherwise English. The wording depends on
            // whether quantity ("0") or amount is charted.
            tblTitle.Text = StartupBase.M_LAN.Equals("V") ? (cbbTien_SoLuong.Value.ToString().Equals("0") ? "SO SÁNH SỐ LƯỢNG GIỮA CÁC KỲ" : "SO SÁNH SỐ TIỀN GIỮA CÁC KỲ") : (cbbTien_SoLuong.Value.ToString().Equals("0") ? "QUANTITY COMPARISION IN PERIODS" : "AMOUNT COMPARISION IN PERIODS");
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
        /// Flat pie of the chosen value column, with one slice per row. The value column is
        /// so_luong for quantity, otherwise tien when kindStyleReport is 1, otherwise tien_nt.
        /// </summary>
        public void ShowDoThiTronPhang()
        {
            SimpleDiagram2D diagram = new SimpleDiagram2D();
            PieSeries2D series1 = new PieSeries2D
            {
                Name = "banhang",
                ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2",
                ValueDataMember = cbbTien_SoLuong.Value.ToString().Equals("0") ? "so_luong" : (StartUp.kindStyleReport.Equals(1) ? "tien" : "tien_nt"),
                DataSource = StartUp.dsBieuDo.Tables[0],                
                HoleRadiusPercent = 0,
               
            };
            // This percent format, 2 decimals, is shared by the slice labels and the legend
            // entries. Both therefore show each slice's share rather than the raw value.
            var n = new DevExpress.Wpf.Charts.NumericOptions()
            {
                Format = NumericFormat.Percent,
                Precision = 2
            };

            Legend legend1 = new Legend()
            {   
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),               
                IndentFromDiagram = new Thickness(0, 0, 0, 0)
            };
           
            PointOptions p = new PointOptions();
            p.ValueNumericOptions = n;
            // Each legend entry reads "argument: value". With the shared options, a row "A"
            // holding a quarter of the total shows as A: 25.00%.
            PointOptions t = new PointOptions()
            {
                Pattern = "{A}: {V}",
                ValueNumericOptions = n,
                PointView = PointView.ArgumentAndValues,
            };    
            series1.PointOptions = p;
            series1.LegendPointOptions = t;
            // The assignments below swap out any diagram and legend from an earlier draw, so
            // switching types never stacks series.
            diagram.Series.AddRange(series1);
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend1;
        }

        /// <summary>
        /// Same series, formats and legend as the flat pie, drawn on a 3D diagram.
        /// </summary>
        public void ShowDoThiTron3D()
        {
            SimpleDiagram3D diagram = new SimpleDiagram3D();
            PieSeries3D series1 = new PieSeries3D
            {
                Name = "banhang",
                ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2",
                ValueDataMember = cbbTien_SoLuong.Value.ToString().Equals("0") ? "so_luong" : (StartUp.kindStyleReport.Equals(1) ? "tien" : "tien_nt"),
                DataSource = StartUp.dsBieuDo.Tables[0],
                HoleRadiusPercent = 0,
                
            };
            var n = new DevExpress.Wpf.Charts.NumericOptions()
            {
                Format = NumericFormat.Percent,
                Precision = 2
            };

            Legend legend1 = new Legend()
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                IndentFromDiagram = new Thickness(0, 0, 0, 0)
            };

            PointOptions p = new PointOptions();
            p.ValueNumericOptions = n;
            PointOptions t = new PointOptions()
            {
                Pattern = "{A}: {V}",
                ValueNumericOptions = n,
                PointView = PointView.ArgumentAndValues,
            };    
            series1.PointOptions = p;
            series1.LegendPointOptions = t;
            diagram.Series.AddRange(series1);           
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend1;
        }

        /// <summary>
        /// Flat side-by-side bars in brown with point labels hidden, one bar per row. The series
        /// display name is the current text of the quantity/amount combo.
        /// </summary>
        public void ShowBieuDoCotPhang()
        {
            XYDiagram2D diagram = new XYDiagram2D();
            SeriesLabel lb = new SeriesLabel();
            lb.Visible = false;
            Series series = new BarSideBySideSeries2D
            {
                Name = "banhang",
                BarWidth = 0.15,
                DisplayName=cbbTien_SoLuong.Text,
                ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2",
                ValueDataMember = cbbTien_SoLuong.Value.ToString().Equals("0") ? "so_luong" : (StartUp.kindStyleReport.Equals(1) ? "tien" : "tien_nt"),
                DataSource = StartUp.dsBieuDo.Tables[0],
                Label = lb,
                Brush = new SolidColorBrush(Colors.Brown),
               
           };
            // Y-axis tick labels use plain number format with dinhdangsole decimals. For example,
            // kind 1 with amount selected shows whole numbers.
            var n = new DevExpress.Wpf.Charts.NumericOptions()
            {
                Format = NumericFormat.Number,
                Precision = dinhdangsole,
               
            };
            AxisY2D y = new AxisY2D
            {
                NumericOptions = n,
            };
            diagram.AxisY = y;
            Legend legend1 = new Legend()
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                IndentFromDiagram = new Thickness(0, 0, 0, 0)
            };        
            diagram.Series.AddRange(series);
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend1;        
        }

        /// <summary>
        /// 3D counterpart of the flat bar chart: the same data binding, colour, hidden labels and
        /// Y-axis precision.
        /// </summary>
        public void ShowBieuDoCot3D()
        {
            XYDiagram3D diagram = new XYDiagram3D();
            SeriesLabel lb = new SeriesLabel();
            lb.Visible = false;
            Series series = new BarSeries3D
            {
                Name = "banhang",
                DisplayName = cbbTien_SoLuong.Text,
                ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2",
                ValueDataMember = cbbTien_SoLuong.Value.ToString().Equals("0") ? "so_luong" : (StartUp.kindStyleReport.Equals(1) ? "tien" : "tien_nt"),
                DataSource = StartUp.dsBieuDo.Tables[0],
                Label = lb,
                Brush = new SolidColorBrush(Colors.Brown),
            };
            var n = new DevExpress.Wpf.Charts.NumericOptions()
          {
              Format = NumericFormat.Number,
              Precision = dinhdangsole,               
          };
            AxisY3D y = new AxisY3D
            {
                NumericOptions = n,
            };


            diagram.AxisY = y;
            Legend legend1 = new Legend()
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                IndentFromDiagram = new Thickness(0, 0, 0, 0)
            };
    
            diagram.Series.AddRange(series);           
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend1;          
        }

        /// <summary>
        /// Both combo handlers redraw through ShowBieuDo, but only once flag shows the initial load
        /// is done.
        /// </summary>
        private void cbbKieuBieuDo_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(flag)ShowBieuDo();
        }

        private void cbbTien_SoLuong_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (flag) ShowBieuDo();
        }
    }
}
