/*
 * Draws a column or pie chart of amounts per account (data field "tk") for one report-centre
 * entry. The constructor loads that entry's settings row by id. RefreshData turns the date-filter
 * choice into a date range, and Reload_Data runs the entry's stored procedure with those dates,
 * the unit text and the debit or credit account list. Reload_Data keeps the result in dsReport and
 * skips the database while the hash of the command text is unchanged. ShowBieuDo then builds the
 * diagram that cbbChart selects from the first result table.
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
using CytaVel.Dothi;

namespace CytaVel.Dothi
{
    /// <summary>
    /// Interaction logic for UC_Dothi_BCTieukhoan.xaml
    /// </summary>
    public partial class UC_Dothi_BCTieukhoan : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Settings row for this entry, looked up by Id; it supplies the procedure name, both
        /// account lists, no_co1/no_co2 and the colour, unit and label options read through
        /// StartUp.
        /// </summary>
        public DataRow drInfo;
        SqlCommand cmd;
        public bool hienSoLieu;
        /// <summary>
        /// InitializeComponent has to run before Ma_dvcs is assigned, because the setter writes
        /// into txtMDVCS, which exists only after the XAML is loaded.
        /// </summary>
        public UC_Dothi_BCTieukhoan(string id)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            Ma_dvcs = StartUp.M_MA_DVCS_;
            // Kept as text; in Reload_Data the value "1" selects danh_sach_tk_no and any other
            // value selects danh_sach_tk_co.
            No_co = drInfo["no_co1"].ToString().Trim();
            hienSoLieu = StartUp.Get_HienThiSoLuong(drInfo);
        }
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
        /// Stays true until the first RefreshData in UserControl_Loaded finishes, so cbbNgayLoc
        /// selection changes during start-up do not trigger another query.
        /// </summary>
        public bool isFirstLoad = true;
        public string No_co = "1";
        public string Id = "0";
        /// <summary>
        /// MD5 of the last SQL text whose query returned tables. While it matches, the cached
        /// dsReport is reused.
        /// </summary>
        string Hash = "";
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Khoi tao dieu kien loc
            cbbChart.SelectedIndex = 0;

            RefreshData();

            isFirstLoad = false;
        }

        public void Reload_Data(DateTime tungay, DateTime denngay, string ma_dvcs, string nhom)
        {
            string tk = "";

            // Example: if no_co1 is "2", the credit account list is sent as @Tk and @No_co
            // receives "2".
            if (No_co == "1")
                tk = drInfo["danh_sach_tk_no"].ToString().Trim();
            else
                tk = drInfo["danh_sach_tk_co"].ToString().Trim();
            
            cmd = new SqlCommand();
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk, @No_co, @nhom, @User_id,@Id";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = tungay;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = denngay;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@No_co", SqlDbType.Int).Value = No_co;
            cmd.Parameters.Add("@nhom", SqlDbType.VarChar).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            // The command text is rendered and hashed only to compare with Hash; cmd itself is
            // what gets executed.
            string so = StartupBase.SysObj.SqlString(cmd);
            // Appends no_co1 and no_co2 as a trailing comment line, so a change in either setting
            // yields a different hash even when the rest of the text is the same.
            so += string.Format("\n-- {0}, {1}", drInfo["no_co1"], drInfo["no_co2"]);
            string hash = Sys.Data.GetMd5Hash(so);
            if (hash != Hash)
            {
                // Hash is cleared first, so a query that returns null or no tables leaves no key,
                // and the next call queries again.
                Hash = "";
                dsReport.Tables.Clear();
                dsReport = Sql.ExcuteReader(cmd);
                if (dsReport != null && dsReport.Tables.Count > 0) Hash = hash;
            }

            ShowBieuDo(tungay, denngay, nhom);
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }
        // Hien thi bieu do cot, thanh
        public void ShowBieuDo(DateTime tungay, DateTime denngay, string nhom)
        {
            // Only "1" (columns) and "2" (pie) draw anything; any other value leaves the previous
            // diagram in chartControl1.
            switch (cbbChart.Value.ToString())
            {
                case "1":
                    {
                        ShowBieuDo_cot(tungay, denngay); 
                        break;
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
            Diagram2D diagram = new XYDiagram2D();

            diagram = new XYDiagram2D();

            column = ChartBuilder.Bar.GetSeries("doanhthu", StartUp.Get_MauCot(drInfo, 1));

            // for chart series with "Value 1" being as quantitative type
            XYDiagram2D xyDiagram = diagram as XYDiagram2D;
            AxisY2D axisY = new AxisY2D();
            // Gives the Y axis the same number format as the series point values, so axis ticks
            // and bar labels format alike.
            axisY.NumericOptions = column.PointOptions.ValueNumericOptions;
            xyDiagram.AxisY = axisY;


            column.ArgumentDataMember = "tk";
            column.ValueDataMember = "tien";
            column.DataSource = dsReport.Tables[0];

            diagram.Series.AddRange(new Series[] { column });

            chartControl1.Diagram = diagram;
            chartControl1.Legend.Visibility = Visibility.Visible;

            // Labels are hidden after the series is added, so the setting applies to every series
            // in the diagram.
            if (hienSoLieu == false)
            {
                foreach(Series s in diagram.Series)
                    s.Label.Visible = false;
            }
        }

        
    
        // Bieu do tron
        public void ShowBieuDo_tron(DateTime tungay, DateTime denngay)
        {
            Series column = null;
            Diagram2D diagram1 = new SimpleDiagram2D();

            // Unlike the column chart, the pie keeps its labels whatever hienSoLieu holds.
            column = ChartBuilder.Pie.GetSeries("Chart");

            column.ArgumentDataMember = "tk";
            column.ValueDataMember = "tien";
            column.DataSource = dsReport.Tables[0];

            diagram1.Series.AddRange(new Series[] { column });

            chartControl1.Diagram = diagram1;
            chartControl1.Legend.Visibility = Visibility.Visible;
        }
        
      
        /// <summary>
        /// The date-filter value serves twice: GetDkNgay turns it into the date range, and it is
        /// also passed on as nhom.
        /// </summary>
        private void RefreshData()
        {
            string ngayloc = cbbNgayLoc.Value.ToString().Trim();

            (DateTime tungay, DateTime denngay) = ChartBuilder.Ult.GetDkNgay(ngayloc);

            Reload_Data(tungay, denngay, txtMDVCS.Text.Trim(), cbbNgayLoc.Value.ToString().Trim());
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var combo = sender as Infragistics.Windows.Editors.XamComboEditor;

            // Changes after the initial load re-query; while isFirstLoad is true they are skipped.
            if(!isFirstLoad)
                RefreshData();
        }
        private void txtMDVCS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Runs each time focus leaves the unit box; if the command text is unchanged, only the
            // chart is rebuilt from the cached dsReport.
            RefreshData();
        }
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only an unmodified Enter refreshes; Ctrl+Enter, Shift+Enter and similar keys are
            // passed through untouched.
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
