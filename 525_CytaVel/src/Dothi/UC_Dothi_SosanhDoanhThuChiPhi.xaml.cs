/*
 * Charts revenue against cost for one report-centre entry, either as two column series or as a
 * pie. The constructor loads the entry's settings row. RefreshData works out a date range from the
 * date filter and calls Reload_Data, which runs the entry's stored procedure with both the debit
 * and the credit account lists. Reload_Data reuses dsReport while the hash of the command text is
 * unchanged. ShowBieuDo draws from the first result table: the column chart splits rows by their
 * tag value into two series, while the pie uses every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using CytaVel;
using DalnoLio;
using DalnoLio.Messagess;
using System.Data.SqlClient;
using DalnoLio.Base;
using DalnoLio.Rptview;
using System.Windows.Media.Media3D;
using DevExpress.Wpf.Charts;

namespace CytaVel.Dothi
{
    /// <summary>
    /// Interaction logic for UC_Dothi_SosanhDoanhThuChiPhi.xaml
    /// </summary>
    public partial class UC_Dothi_SosanhDoanhThuChiPhi : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Settings row for this entry, looked up by Id; it holds store_proc, danh_sach_tk_no,
        /// danh_sach_tk_co, no_co1/no_co2 and the colour, unit and label options read through
        /// StartUp.
        /// </summary>
        public DataRow drInfo;
        SqlCommand cmd;
        public bool hienSoLieu;
        /// <summary>
        /// InitializeComponent must come before the Ma_dvcs assignment, since that setter writes to
        /// txtMDVCS.
        /// </summary>
        public UC_Dothi_SosanhDoanhThuChiPhi(string id)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            Ma_dvcs = StartUp.M_MA_DVCS_;
            hienSoLieu = StartUp.Get_HienThiSoLuong(drInfo);
        }
        /// <summary>
        /// Backed by the unit text box, so the value passed to the query is whatever the user last
        /// typed, trimmed.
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
        public ReportTypes ReportType
        {
            get
            {
                return ReportTypes.Chart;
            }
        }
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// Set to false only after the first RefreshData in UserControl_Loaded, so cbbNgayLoc
        /// changes made while loading do not query a second time.
        /// </summary>
        public bool isFirstLoad = true;
        public int No_co = 0;
        public string Id = "0";
        /// <summary>
        /// MD5 of the last SQL text plus no_co1/no_co2 whose query returned tables. While it
        /// matches, dsReport is not re-queried.
        /// </summary>
        string Hash = "";
        /// <summary>
        /// Reset to null each time dsReport is re-queried, so it never outlives the data set it was
        /// made from.
        /// </summary>
        DataTable tblChartTron = null;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshData();

            isFirstLoad = false;
        }

        public void Reload_Data(DateTime tungay, DateTime denngay, string ma_dvcs, string nhom)
        {
            string tk_no = "";
            string tk_co = "";

            tk_no = drInfo["danh_sach_tk_no"].ToString().Trim();
            tk_co = drInfo["danh_sach_tk_co"].ToString().Trim();
            cmd = new SqlCommand();
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk_no, @Tk_co, @nhom, @User_id,@Id";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = tungay;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = denngay;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = tk_no;
            cmd.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = tk_co;
            cmd.Parameters.Add("@nhom", SqlDbType.VarChar).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            string    so = StartupBase.SysObj.SqlString(cmd);
            // no_co1 and no_co2 are not query parameters here; appending them to the hashed text
            // still forces a re-query whenever either setting changes.
            so += string.Format("\n-- {0}, {1}", drInfo["no_co1"], drInfo["no_co2"]);
            string hash = Sys.Data.GetMd5Hash(so);
            if (hash != Hash)
            {
                // Clearing Hash before the query means a null or table-less result is never
                // cached, so the next refresh tries the database again.
                Hash = "";
                tblChartTron = null;
                dsReport.Tables.Clear();
                dsReport = Sql.ExcuteReader(cmd);
                if (dsReport != null && dsReport.Tables.Count > 0) Hash = hash;
            }
            
            ShowBieuDo(tungay, denngay, nhom);
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        #region CHART


        // Hien thi bieu do cot, thanh
        public void ShowBieuDo(DateTime tungay, DateTime denngay, string nhom)
        {
            // A value other than "1" or "2" draws nothing and leaves the current diagram on
            // screen.
            switch(cbbChart.Value.ToString())
            {
                case "1":
                    {
                        ShowBieuDo_cot(tungay, denngay); break;
                    }
                case "2":
                    {
                        ShowBieuDo_tron(tungay, denngay); break;
                    }
            }
        }
        // Bieu do cot, thanh
        public void ShowBieuDo_cot(DateTime tungay, DateTime denngay)
        {
           

            Series column = null;
            Series column1 = null;

            Diagram2D diagram = new XYDiagram2D();

            diagram = new XYDiagram2D();

            column = ChartBuilder.Bar.GetSeries("doanhthu", StartUp.Get_MauCot(drInfo, 1));
            column1 = ChartBuilder.Bar.GetSeries("chiphi", StartUp.Get_MauCot(drInfo, 2));

            
            // for chart series with "Value 1" being as quantitative type
            XYDiagram2D xyDiagram = diagram as XYDiagram2D;
            AxisY2D axisY = new AxisY2D();
            // The Y axis borrows the revenue series' number format; the cost series shares that
            // axis.
            axisY.NumericOptions = column.PointOptions.ValueNumericOptions;
            xyDiagram.AxisY = axisY;


            // Both views read the same first table. Example: rows tagged 1, 2, 1 give two revenue
            // bars and one cost bar, and rows with any other tag appear in neither series.
            DataView dv = new DataView(dsReport.Tables[0]);
            dv.RowFilter = "tag = 1";

            DataView dv1 = new DataView(dsReport.Tables[0]);
            dv1.RowFilter = "tag = 2";
            // When the interface language is "V", labels come from dien_giai; otherwise they come
            // from dien_giai2.
            column.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            column.ValueDataMember = "tien";
            column.DataSource = dv;

            column1.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            column1.ValueDataMember = "tien";
            column1.DataSource = dv1;
            diagram.Series.AddRange(new Series[] { column, column1 });

            chartControl1.Diagram = diagram;
            // The legend is hidden for the two-series column chart but shown for the pie.
            chartControl1.Legend.Visibility = Visibility.Collapsed;

            if (hienSoLieu == false)
            {
                foreach (Series s in diagram.Series)
                    s.Label.Visible = false;
            }
        }
            // Bieu do tron
        public void ShowBieuDo_tron(DateTime tungay, DateTime denngay)
        {
            Series column = null;
            Diagram2D diagram1 = new SimpleDiagram2D();

            column = ChartBuilder.Pie.GetSeries("Chart");
            column.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            column.ValueDataMember = "tien";
            // The pie is bound to the unfiltered table, so rows of both tags become slices of the
            // same pie.
            column.DataSource = dsReport.Tables[0];

            diagram1.Series.AddRange(new Series[] { column });

            chartControl1.Diagram = diagram1;
            chartControl1.Legend.Visibility = Visibility.Visible;
        }

         #endregion

        /// <summary>
        /// The date-filter text gives the date range through GetDkNgay, and the same text is also
        /// sent to the procedure as nhom.
        /// </summary>
        private void RefreshData()
        {
            string ngayloc = cbbNgayLoc.Value.ToString().Trim();

            (DateTime tungay, DateTime denngay) = ChartBuilder.Ult.GetDkNgay(ngayloc);

            Reload_Data(tungay, denngay, txtMDVCS.Text.Trim(), cbbNgayLoc.Value.ToString().Trim());
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isFirstLoad)
                RefreshData();
        }
        private void txtMDVCS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Each time focus leaves the unit box, the chart is redrawn; the database is queried
            // again only if the hashed command text has changed.
            RefreshData();
        }
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any held modifier key cancels the refresh, so only a plain Enter reloads.
            if (Keyboard.Modifiers != ModifierKeys.None) return;

            switch (e.Key)
            {
                case Key.Return:
                    RefreshData();
                    break;
            }
        }
    }
}
