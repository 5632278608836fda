/*
 * Compares two groups of rows, told apart by a tag column, that one stored procedure returns in a
 * single table. Reload_Data sends both the debit and the credit account lists, caches the result
 * under an MD5 hash of the command text, and then redraws through ShowBieuDo. The bar view splits
 * rows with tag 1 and tag 2 into two series, each with its own configured colour. The pie view
 * binds the whole table. Both views label points with dien_giai when the language flag is "V", and
 * with dien_giai2 otherwise.
 */
using DevExpress.Xpf.Charts;
using Infragistics.Windows.Editors;
using DalnoLio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace FenveDor.Dothi
{
    public partial class UC_Dothi_SosanhDoanhThuChiPhi : System.Windows.Controls.UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        SqlCommand cmd = null;
        public DataSet dsReport = new DataSet();

        public int No_co = 0;

        public string Id = "0";
        /// <summary>
        /// Hash of the command text behind the data now in dsReport; an empty value means no
        /// successful load is cached.
        /// </summary>
        string Hash = "";
        public bool IsDashboard { get; set; }

        public bool hienSoLieu;

        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }

        public ReportTypes ReportType => ReportTypes.Chart;

        private DataTable tblChartTron = null;

        public UC_Dothi_SosanhDoanhThuChiPhi(string id)
        {
            this.Id = id;
            InitializeComponent();

            // In the designer there is no business-center row to load, so setup stops here.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            drInfo = Func.GetBusinessCenterInfo(id);
            this.Ma_dvcs = DkLoc.M_Ma_dvcs;
            this.hienSoLieu = Func.Get_HienThiSoLuong(drInfo);

        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The filter selection is deferred to Background priority so it runs after loading
            // finishes; setting it raises SelectedItemChanged, which performs the first load.
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                cbbNgayLoc.SelectedIndex = 12;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void Reload_Data(DateTime tungay, DateTime denngay, string ma_dvcs, string nhom)
        {
            string Tk_no = "";
            string Tk_co = "";
            Tk_no = drInfo["danh_sach_tk_no"].ToString().Trim();
            Tk_co = drInfo["danh_sach_tk_co"].ToString().Trim();
            cmd = new SqlCommand();
            // Unlike a single-list chart, both account lists go to the procedure together. The
            // parameters must keep this positional order.
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk_no, @Tk_co, @nhom, @User_id,@Id";

            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = tungay;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = denngay;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = Tk_no;
            cmd.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = Tk_co;
            cmd.Parameters.Add("@nhom", SqlDbType.VarChar).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = DalnoLio.Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            string sqlSource = StartupBase.SysObj.SqlString(cmd);
            // no_co1 and no_co2 are added to the hashed text so that changes to those settings
            // force a new query even when the parameters are unchanged.
            sqlSource += string.Format("\n-- {0}, {1}", drInfo["no_co1"], drInfo["no_co2"]);
            string userHash = DalnoLio.Sys.Data.GetMd5Hash(sqlSource);

            // Repeating the same filter and unit code reproduces the hash, so the cached table is
            // redrawn without going to the database.
            if (userHash != Hash)
            {
                // The hash is cleared before querying so that a null or empty result leads to a
                // retry on the next call.
                Hash = "";
                tblChartTron = null;
                dsReport.Tables.Clear();
                dsReport = DalnoLio.Sql.ExcuteReader(cmd);
                if (dsReport != null && dsReport.Tables.Count > 0) Hash = userHash;
            }
            ShowBieuDo(tungay, denngay, nhom);

            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        public void ShowBieuDo(DateTime tungay, DateTime denngay, string nhom)
        {
            // A selector value other than "1" or "2" leaves the current chart as it is.
            switch (cbbChart.Value.ToString())
            {
                case "1":
                    ShowBieuDo_cot(tungay, denngay);
                    break;
                case "2":
                    ShowBieuDo_tron(tungay, denngay);
                    break;

            }
        }

        public void ShowBieuDo_cot(DateTime tungay, DateTime denngay)
        {
            Series SeriesPoint = null;
            Series SeriesPoint2 = null;

            Diagram2D d;
            d = new XYDiagram2D();
            // Colour slots 1 and 2 from the row give the two series different colours.
            SeriesPoint = ChartBuilder.Bar.GetSeries("doanhthu", Func.Get_MauCot(drInfo, 1));
            SeriesPoint2 = ChartBuilder.Bar.GetSeries("chiphi", Func.Get_MauCot(drInfo, 2));

            ((d as XYDiagram2D).AxisY) = new AxisY2D
            {
                NumericOptions = SeriesPoint.PointOptions.ValueNumericOptions,
            };

            // Two views over the same table split rows by tag without copying them. For example,
            // three rows tagged 1, 2, 1 give two bars in the first series and one in the second;
            // rows with any other tag appear in neither.
            DataView dv = new DataView(dsReport.Tables[0]);
            dv.RowFilter = "tag = 1";

            DataView dv2 = new DataView(dsReport.Tables[0]);
            dv2.RowFilter = "tag = 2";

            // The label column follows the language flag: "V" uses dien_giai and any other value
            // uses dien_giai2.
            SeriesPoint.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            SeriesPoint.ValueDataMember = "tien";
            SeriesPoint.DataSource = dv;

            SeriesPoint2.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            SeriesPoint2.ValueDataMember = "tien";
            SeriesPoint2.DataSource = dv2;

            d.Series.AddRange(new Series[] { SeriesPoint, SeriesPoint2 });
            chartControl1.Diagram = d;
            // The legend is collapsed for the bar view but shown for the pie view.
            chartControl1.Legend.Visibility = System.Windows.Visibility.Collapsed;
            // When the setting says amounts should not be shown, value labels are hidden on both
            // series.
            if (!hienSoLieu)
            {
                foreach (Series item in d.Series)
                    item.Label.Visible = false;
            }
        }

        private void RefreshData()
        {
            // Stops when no filter is selected yet, for example if focus leaves the unit box
            // before the deferred selection has run.
            if (cbbNgayLoc.SelectedIndex < 0)
                return;

            string loc = cbbNgayLoc.Value.ToString().Trim();
            var (d1, d2) = ChartBuilder.Ult.GetDkNgay(loc);

            Reload_Data(d1, d2, this.txtMDVCS.Text.Trim(), loc);
        }

        public void ShowBieuDo_tron(DateTime tungay, DateTime denngay)
        {

            Series SeriesPoint = null;

            Diagram2D d;
            d = new SimpleDiagram2D();
            SeriesPoint = ChartBuilder.Pie.GetSeries("Chart");

            SeriesPoint.ArgumentDataMember = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai2";
            SeriesPoint.ValueDataMember = "tien";
            // The pie binds the unfiltered table, so rows of both tags become slices of the same
            // pie.
            SeriesPoint.DataSource = dsReport.Tables[0];

            d.Series.AddRange(new Series[] { SeriesPoint });
            chartControl1.Diagram = d;
            chartControl1.Legend.Visibility = System.Windows.Visibility.Visible;
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            RefreshData();
        }

        private void txtMDVCS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            RefreshData();
        }

        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return is handled only on its own; with a modifier key held, the key passes through.
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None) return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.Return:
                    RefreshData();
                    break;
            }
        }
        public void Update(bool isframe)
        {

        }
    }
}
