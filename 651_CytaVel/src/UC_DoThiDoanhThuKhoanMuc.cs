/*
 * Draws revenue per item as a pie or bar chart, using rows returned by a stored procedure. The
 * constructor loads the business-centre row (`drInfo`) and the default unit code. On Loaded,
 * `Reload_Data` runs for the whole calendar year of `FrmMain.ngayBaoCao`, and then `flag` opens
 * the event handlers. After that, a change of date filter or unit code works out a date range and
 * queries again. A change of chart type only rebuilds the chart from the cached `dsReport`. Every
 * chart builder reads `dsReport.Tables[0]` and replaces the diagram and legend on `chartControl1`.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using DevExpress.Wpf.Charts;
using JalroTra;

namespace CytaVel
{
    public partial class UC_DoThiDoanhThuKhoanMuc : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Created again on every `Reload_Data` call and used only inside it.
        /// </summary>
        private SqlCommand cmd;
        /// <summary>
        /// Row from `StartUp.GetBusinessCenterInfo`. It supplies the `store_proc` column and is
        /// passed to the helpers that give the show-values setting, the unit label and the bar
        /// colour.
        /// </summary>
        public DataRow drInfo;
        /// <summary>
        /// Set again on every reload from `drInfo`. Only the bar charts read it, for label
        /// visibility and point options; the pie charts ignore it.
        /// </summary>
        public bool hienSoLieu;

        /// <summary>
        /// The getter trims `txtMDVCS.Text`, so surrounding spaces never reach the query when
        /// callers use this property.
        /// </summary>
        public String Ma_dvcs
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
        /// <summary>
        /// Replaced by each query result. The chart builders index `Tables[0]`, so the procedure
        /// must return at least one result set.
        /// </summary>
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// Picks between a fixed 400x400 pie with an offset margin (true) and an auto-sized pie
        /// (false). Only the two pie builders read it.
        /// </summary>
        public bool xem_chi_tiet = false;
        /// <summary>
        /// Stays false until the first load in `UserControl_Loaded` finishes. Both selection
        /// handlers check it, so changes raised while the control is being built do not start a
        /// query or redraw.
        /// </summary>
        public bool flag = false;
        private bool show_title = false;
        public string Id = "0";

        /// <summary>
        /// `InitializeComponent` must run before `Ma_dvcs` is set, because the setter writes to
        /// `txtMDVCS`, which does not exist until then. `drInfo` is looked up by `id`.
        /// </summary>
        public UC_DoThiDoanhThuKhoanMuc(string id, bool show_title_)
        {
            Id = id;
            flag = false;
            InitializeComponent();
            xem_chi_tiet = false;
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = show_title_;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        /// <summary>
        /// The first load always covers the full calendar year of the report date, whatever
        /// `cbbNgayLoc` shows. For example, a report date in May loads 1 January to 31 December of
        /// that year. `flag` is set only after this load.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
			Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year,1,1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text);
			flag = true;
        }

		/// <summary>
		/// The date arguments are cast to `DateTime`, so they must hold boxed `DateTime` values or
		/// the cast throws. The steps run in order: clear the old tables, run the procedure, read
		/// the show-values setting, draw the chart, then set the unit label.
		/// </summary>
		public void Reload_Data(object TuNgay_, object DenNgay_, String ma_dvcs)
		{
			dsReport.Tables.Clear();
			cmd = new SqlCommand();
			// The procedure name comes from configuration data, so it is bracket-quoted before it
			// goes into the command text. The date range, unit and user are sent as parameters.
			cmd.CommandText = string.Format("Exec {0} @TuNg, @DenNg, @Ma_dvcs, @User_id", QuoteProcName(Convert.ToString(drInfo["store_proc"])));
			// The dates go to the procedure as `yyyyMMdd` strings. For example, the 5th of March
			// of a year becomes that year followed by "0305".
			cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", (DateTime)TuNgay_);
			cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", (DateTime)DenNgay_);
			cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
			cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;

			cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

			// The whole returned set replaces `dsReport`, and the chart builders below read it.
			dsReport = StartupBase.SysObj.ExcuteReader(cmd);

			hienSoLieu = StartUp.Get_HienThiSoLuong(drInfo);

			ShowBieuDo();
			tblDonViTinh.Text = StartUp.Load_DonViTinh(drInfo);
		}

		/// <summary>
		/// Splits the name on dots, trims each part, strips its leading `[` and trailing `]`
		/// characters, doubles any `]` left inside and wraps the part in brackets. For example,
		/// `dbo.rpt_dt` becomes `[dbo].[rpt_dt]`, and `[dbo].[rpt_dt]` gives the same result.
		/// </summary>
		private static string QuoteProcName(string name)
		{
			string[] parts = name.Trim().Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = "[" + parts[i].Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]";
			}
			return string.Join(".", parts);
		}

        /// <summary>
        /// Turns the date-filter code into a range around `FrmMain.ngayBaoCao`, then reloads with
        /// the current unit code: 0 today, 1 yesterday, 2 this week, 3 last week, 4 this month, 5
        /// last month, 6–9 quarters one to four, 10 and 11 the two halves, 12 this year, 13 last
        /// year.
        /// </summary>
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (flag)
            {
                DateTime fromDate = new DateTime();
                DateTime toDate = new DateTime();

                DateTime currDate = new DateTime();
                currDate = FrmMain.ngayBaoCao;

                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":
                        fromDate = toDate = currDate;
                        break;
                    case "1":
                        fromDate = toDate = currDate.AddDays(-1);
                        break;
                    // Weeks run Monday to Sunday. On a Wednesday (`DayOfWeek` 3), `fromDate` is
                    // the current date plus 1 − 3, which is Monday, and `toDate` is that Monday
                    // plus 6, which is Sunday. Sunday has value 0, so it is handled apart and goes
                    // back 6 days.
                    case "2":
                        toDate = currDate;
                        if (currDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            fromDate = toDate.AddDays(-(6));
                        }
                        else
                        {
                            fromDate = toDate.AddDays(1 - (int)currDate.DayOfWeek);
                        }
                        toDate = fromDate.AddDays(6);
                        break;
                    // Same Monday-based week as case 2, moved back 7 more days to give the week
                    // before. On a Sunday this means going back 13 days.
                    case "3":
                        toDate = currDate;
                        if (currDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            fromDate = toDate.AddDays(-(13));
                        }
                        else
                        {
                            fromDate = toDate.AddDays(1 - (int)currDate.DayOfWeek - 7);
                        }
                        toDate = fromDate.AddDays(6);
                        break;
                    case "4":
                        fromDate = new DateTime(currDate.Year, currDate.Month, 1);
                        // The first of the next month minus one day gives the true last day of the
                        // month, such as 28 or 29 for February.
                        toDate = fromDate.AddMonths(1).AddDays(-1);
                        break;
                    case "5":
                        // `AddMonths(-1)` is applied to the first of the month, so in January it
                        // moves to December of the year before.
                        fromDate = new DateTime(currDate.Year, currDate.Month, 1).AddMonths(-1);
                        toDate = fromDate.AddMonths(1).AddDays(-1);
                        break;
                    case "6":
                        fromDate = new DateTime(currDate.Year, 1, 1);
                        toDate = fromDate.AddMonths(3).AddDays(-1);
                        break;
                    case "7":
                        fromDate = new DateTime(currDate.Year, 4, 1);
                        toDate = fromDate.AddMonths(3).AddDays(-1);
                        break;
                    case "8":
                        fromDate = new DateTime(currDate.Year, 7, 1);
                        toDate = fromDate.AddMonths(3).AddDays(-1);
                        break;
                    case "9":
                        fromDate = new DateTime(currDate.Year, 10, 1);
                        toDate = fromDate.AddMonths(3).AddDays(-1);
                        break;
                    case "10":
                        fromDate = new DateTime(currDate.Year, 1, 1);
                        toDate = fromDate.AddMonths(6).AddDays(-1);
                        break;
                    case "11":
                        fromDate = new DateTime(currDate.Year, 7, 1);
                        toDate = new DateTime(currDate.Year, 12, 31);
                        break;
                    case "12":
                        fromDate = new DateTime(currDate.Year, 1, 1);
                        toDate = new DateTime(currDate.Year, 12, 31);
                        break;
                    case "13":
                        fromDate = new DateTime(currDate.Year - 1, 1, 1);
                        toDate = new DateTime(currDate.Year - 1, 12, 31);
                        break;
                }
                Reload_Data(fromDate, toDate, txtMDVCS.Text.Trim());
              
            }
        }

        /// <summary>
        /// Chooses a builder by the chart-type value "1" to "4": flat pie, 3D pie, flat bar, 3D
        /// bar. Any other value leaves the current chart as it is.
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
        /// The pie slices take their names from `dien_giai` when the language is "V", otherwise
        /// from `dien_giai2`, and their sizes from `doanh_thu`. Slice labels and legend entries use
        /// percent format with two decimals, and the legend shows "name: value".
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
            PieSeries2D series = new PieSeries2D();


            series.Name = "doanhthu";
            series.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            series.ValueDataMember = "doanh_thu";
            series.DataSource = dsReport.Tables[0];
            // A hole radius of 0 draws a full pie instead of a ring.
            series.HoleRadiusPercent = 0;

            NumericOptions numOptions = new NumericOptions();
            numOptions.Format = NumericFormat.Percent;
            numOptions.Precision = 2;

            Legend legend = new Legend();
            legend.BorderThickness = new Thickness(0, 0, 0, 0);
            legend.Padding = new Thickness(0, 0, 0, 0);
            legend.IndentFromDiagram = new Thickness(0, 0, 0, 0);
            PointOptions pointOption = new PointOptions();
            pointOption.ValueNumericOptions = numOptions;

            PointOptions legendOption = new PointOptions();
            legendOption.Pattern = "{A}: {V}";
            legendOption.ValueNumericOptions = numOptions;
            legendOption.PointView = PointView.ArgumentAndValues;

            series.PointOptions = pointOption;
            series.LegendPointOptions = legendOption;

            diagram.Series.AddRange(new Series[] { series });

            // Setting a new diagram and legend replaces the ones already there, so switching chart
            // type never stacks series.
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }

        /// <summary>
        /// Builds the same pie as `ShowDoThiTronPhang` on a 3D diagram, with the same sizing rule,
        /// column choice and percent formatting.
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

            PieSeries3D series = new PieSeries3D();


            series.Name = "doanhthu";
            series.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            series.ValueDataMember = "doanh_thu";
            series.DataSource = dsReport.Tables[0];
            series.HoleRadiusPercent = 0;

            NumericOptions numOptions = new NumericOptions();
            numOptions.Format = NumericFormat.Percent;
            numOptions.Precision = 2;

            Legend legend = new Legend();
            legend.BorderThickness = new Thickness(0, 0, 0, 0);
            legend.Padding = new Thickness(0, 0, 0, 0);
            legend.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            PointOptions pointOption = new PointOptions();
            pointOption.ValueNumericOptions = numOptions;

            PointOptions legendOption = new PointOptions();
            legendOption.Pattern = "{A}: {V}";
            legendOption.ValueNumericOptions = numOptions;
            legendOption.PointView = PointView.ArgumentAndValues;

            series.PointOptions = pointOption;
            series.LegendPointOptions = legendOption;

            diagram.Series.AddRange(new Series[] { series });

            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }

        /// <summary>
        /// The bars take their names from the `tk` column rather than the description columns. The
        /// colour comes from `Get_MauCot(drInfo, 1)`. Values on the bars and on the Y axis are
        /// whole numbers with no decimals.
        /// </summary>
        public void ShowBieuDoCotPhang()
        {
            XYDiagram2D diagram = new XYDiagram2D();

            SeriesLabel label = new SeriesLabel();
            label.Visible = hienSoLieu;

            Series series = new BarSideBySideSeries2D();

            series.Name = "doanhthu";
            ((BarSideBySideSeries2D)series).BarWidth = 0.15;
            series.DisplayName = StartupBase.M_LAN.Equals("V") ? "Doanh thu" : "Revenue";
            series.ArgumentDataMember = "tk";
            series.ValueDataMember = "doanh_thu";
            series.DataSource = dsReport.Tables[0];
            series.Label = label;
            ((BarSideBySideSeries2D)series).Brush = StartUp.Get_MauCot(drInfo, 1);

            #region numoptions
            NumericOptions valueNumericOptions1 = new NumericOptions();
            valueNumericOptions1.Format = NumericFormat.Number;
            valueNumericOptions1.Precision = 0;
            #endregion
            #region PointOptionsx
            // Point options that show the values are attached only when values are to be
            // displayed, matching `label.Visible`.
            if (hienSoLieu)
            {
                PointOptions pointOptions1 = new PointOptions();
                pointOptions1.PointView = PointView.Values;
                pointOptions1.ValueNumericOptions = valueNumericOptions1;
                series.PointOptions = pointOptions1;
            }
            #endregion

            AxisY2D axisY2 = new AxisY2D();
            axisY2.NumericOptions = valueNumericOptions1;
            diagram.AxisY = axisY2;

            Legend legend = new Legend();
            legend.BorderThickness = new Thickness(0, 0, 0, 0);
            legend.Padding = new Thickness(0, 0, 0, 0);
            legend.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            diagram.Series.AddRange(new Series[] { series });
            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }

        /// <summary>
        /// Builds the 3D version of the bar chart. It differs from `ShowBieuDoCotPhang` in its
        /// series name and type, and it does not set a bar width.
        /// </summary>
        public void ShowBieuDoCot3D()
        {
            #region XYDiagram
            XYDiagram3D diagram = new XYDiagram3D();

            #endregion
            SeriesLabel label = new SeriesLabel();
            label.Visible = hienSoLieu;

            Series series = new BarSeries3D();

            series.Name = "chiphi";
            series.DisplayName = StartupBase.M_LAN.Equals("V") ? "Doanh thu" : "Revenue";
            series.ArgumentDataMember = "tk";
            series.ValueDataMember = "doanh_thu";
            series.DataSource = dsReport.Tables[0];
            series.Label = label;
            ((BarSeries3D)series).Brush = StartUp.Get_MauCot(drInfo, 1);
            #region numoptions
            NumericOptions valueNumericOptions1 = new NumericOptions();
            valueNumericOptions1.Format = NumericFormat.Number;
            valueNumericOptions1.Precision = 0;
            #endregion
            #region PointOptionsx
            if (hienSoLieu)
            {
                PointOptions pointOptions1 = new PointOptions();
                pointOptions1.PointView = PointView.Values;
                pointOptions1.ValueNumericOptions = valueNumericOptions1;
                series.PointOptions = pointOptions1;
            }
            #endregion

            AxisY3D axisY2 = new AxisY3D();
            axisY2.NumericOptions = valueNumericOptions1;
            diagram.AxisY = axisY2;

            Legend legend = new Legend();
            legend.BorderThickness = new Thickness(0, 0, 0, 0);
            legend.Padding = new Thickness(0, 0, 0, 0);
            legend.IndentFromDiagram = new Thickness(0, 0, 0, 0);

            diagram.Series.AddRange(new Series[] { series });

            chartControl1.Diagram = diagram;
            chartControl1.Legend = legend;
        }

        /// <summary>
        /// Reuses the date-filter handler, so a new unit code reloads the data for the range
        /// selected now. The handler does not read its arguments, so passing nulls is harmless, and
        /// it still does nothing until `flag` is set.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void Load_DonViTinh()
        {
        }

        /// <summary>
        /// Redraws only from the cached `dsReport` and does not query again, so the date range and
        /// data stay the same.
        /// </summary>
        private void cbbKieuBieuDo_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (flag)
            {
                ShowBieuDo();
            }
        }

        /// <summary>
        /// Reads the live keyboard state instead of `e.Key`. When Return is down and the unit box
        /// is empty, focus moves to the date-filter combo. The event is not marked handled.
        /// </summary>
        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if (String.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbNgayLoc.Focus();                    
                }
            }
        }
    }
}
