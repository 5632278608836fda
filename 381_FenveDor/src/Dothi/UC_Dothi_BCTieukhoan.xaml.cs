/*
 * Draws a bar or pie chart of amounts per account, using a stored procedure and settings read from
 * the business-center row that the constructor loads. Three events lead to RefreshData: a change
 * of the date filter, focus leaving the unit box, and Return pressed with no modifier keys.
 * RefreshData turns the filter value into a date range and calls Reload_Data. Reload_Data builds
 * the procedure call and hashes its text, and it queries the database only when that hash differs
 * from the last successful load. It then redraws through ShowBieuDo, which chooses the bar or pie
 * builder from the chart selector.
 */
using DevExpress.Xpf.Charts;
using Infragistics.Windows.Editors;
using DalnoLio;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace FenveDor.Dothi
{
    public partial class UC_Dothi_BCTieukhoan : System.Windows.Controls.UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        SqlCommand cmd = null;
        public DataSet dsReport = new DataSet();

        /// <summary>
        /// Chooses which account list is sent: "1" picks danh_sach_tk_no and any other value picks
        /// danh_sach_tk_co. The constructor overwrites it from no_co1.
        /// </summary>
        public string No_co = "1";

        public string Id = "0";
        /// <summary>
        /// Hash of the command text behind the data now in dsReport; an empty value means nothing
        /// is cached.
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

        public UC_Dothi_BCTieukhoan(string id)
        {
            this.Id = id;
            InitializeComponent();

            // In the designer there is no business-center row to load, so setup stops here.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            drInfo = Func.GetBusinessCenterInfo(id);
            this.Ma_dvcs = DkLoc.M_Ma_dvcs;
            this.No_co = drInfo["no_co1"].ToString().Trim();
            this.hienSoLieu = Func.Get_HienThiSoLuong(drInfo);
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The filter selection is deferred to Background priority so it runs after loading
            // finishes. Setting it raises SelectedItemChanged, which performs the first load;
            // cbbChart is set synchronously below, so a chart type already exists when that load
            // runs.
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                cbbNgayLoc.SelectedIndex = 12;
            }), System.Windows.Threading.DispatcherPriority.Background);
            cbbChart.SelectedIndex = 0;
        }

        public void Reload_Data(DateTime tungay, DateTime denngay, string ma_dvcs, string nhom)
        {
            string Tk = "";
            if (No_co == "1")
                Tk = drInfo["danh_sach_tk_no"].ToString().Trim();
            else
                Tk = drInfo["danh_sach_tk_co"].ToString().Trim();
            cmd = new SqlCommand();
            // Only the procedure name comes from the row; all values go in as typed parameters, in
            // a positional order that must match the procedure's parameter list.
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk, @No_co, @nhom, @User_id,@Id";

            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = tungay;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = denngay;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
            cmd.Parameters.Add("@No_co", SqlDbType.Int).Value = No_co;
            cmd.Parameters.Add("@nhom", SqlDbType.VarChar).Value = nhom;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = DalnoLio.Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            string sqlSource = StartupBase.SysObj.SqlString(cmd);
            // no_co1 and no_co2 are added to the hashed text so that a change to either setting
            // produces a new hash even when every parameter value is the same.
            sqlSource += string.Format("\n-- {0}, {1}", drInfo["no_co1"], drInfo["no_co2"]);
            string userHash = DalnoLio.Sys.Data.GetMd5Hash(sqlSource);

            // Choosing the same filter again produces the same text and hash, so the cached
            // dsReport is redrawn without a new query.
            if (userHash != Hash)
            {
                // The hash is cleared before querying; if the query returns null or no tables, the
                // next call retries instead of matching stale data.
                Hash = "";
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

            Diagram2D d;
            d = new XYDiagram2D();
            SeriesPoint = ChartBuilder.Bar.GetSeries("doanhthu", Func.Get_MauCot(drInfo, 1));

            ((d as XYDiagram2D).AxisY) = new AxisY2D
            {
                NumericOptions = SeriesPoint.PointOptions.ValueNumericOptions,
            };

            // Each row of the first result table becomes one bar, labelled by tk with height tien.
            SeriesPoint.ArgumentDataMember = "tk";
            SeriesPoint.ValueDataMember = "tien";
            SeriesPoint.DataSource = dsReport.Tables[0];

            d.Series.AddRange(new Series[] { SeriesPoint });
            chartControl1.Diagram = d;
            chartControl1.Legend.Visibility = System.Windows.Visibility.Visible;
            // When the setting says amounts should not be shown, value labels are hidden on every
            // series.
            if (!hienSoLieu)
            {
                foreach (Series item in d.Series)
                    item.Label.Visible = false;
            }
        }

        public void ShowBieuDo_tron(DateTime tungay, DateTime denngay)
        {
            Series SeriesPoint = null;

            Diagram2D d;
            d = new SimpleDiagram2D();
            SeriesPoint = ChartBuilder.Pie.GetSeries("Chart");

            SeriesPoint.ArgumentDataMember = "tk";
            SeriesPoint.ValueDataMember = "tien";
            SeriesPoint.DataSource = dsReport.Tables[0];

            d.Series.AddRange(new Series[] { SeriesPoint });
            chartControl1.Diagram = d;
            chartControl1.Legend.Visibility = System.Windows.Visibility.Visible;
        }

        private void RefreshData()
        {
            // Stops when no filter is selected yet, for example if the unit box loses focus before
            // the deferred selection has run.
            if (cbbNgayLoc.SelectedIndex < 0)
                return;

            string loc = cbbNgayLoc.Value.ToString().Trim();
            var (d1, d2) = ChartBuilder.Ult.GetDkNgay(loc);

            Reload_Data(d1, d2, this.txtMDVCS.Text.Trim(), loc);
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
            // Return is handled only on its own; with Ctrl, Shift or Alt held the key passes
            // through.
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
