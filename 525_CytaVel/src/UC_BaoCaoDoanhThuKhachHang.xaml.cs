/*
 * Shows a revenue grid for a date range, a unit code and a row limit by running the stored
 * procedure named in a report definition row. The constructor loads that row into the static
 * drInfo. Loaded fills the unit code and loads the whole year of FrmMain.ngayBaoCao. After that,
 * changes to the period combo, the row-count combo or the unit code rebuild the range and call
 * Reload_Data, which replaces dsReport and has ShowBaoCao rebuild the grid from language-specific
 * layout XML. All these fields are static, so every instance shares the same definition row, data
 * set and first-load flag.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Printing;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoDoanhThuKhachHang.xaml
    /// </summary>
    public partial class UC_BaoCaoDoanhThuKhachHang : UserControl
    {
        /// <summary>
        /// Replaced on each Reload_Data call; ShowBaoCao binds the grid to its first table.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Reload_Data reads store_proc from this row and ShowBaoCao reads vbrowse1 or ebrowse1
        /// from it.
        /// </summary>
        public static DataRow drInfo;
        private static bool show_title = false;
        private static SqlCommand cmd;
        /// <summary>
        /// Stays true from construction until the first load in Loaded finishes, so selection
        /// changes raised while the control is set up do not start another query.
        /// </summary>
        public static bool isFirstLoad = true;
        public UC_BaoCaoDoanhThuKhachHang(string ma_bao_cao, bool flag)
        {
            // Reset here because the flag is static and an earlier instance will have cleared it.
            isFirstLoad = true;
            InitializeComponent();
            
            // Must be filled before Loaded runs, since every load reads the procedure name and
            // layout XML from this row.
            drInfo = StartUp.GetBusinessCenterInfo(ma_bao_cao);
            show_title = flag;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtMDVCS.Text = StartUp.M_MA_DVCS_.Trim();
            // The first load ignores the period combo and covers January 1 to December 31 of the
            // report year, with an empty row limit.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year,1,1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, "");
            // Cleared only after the first load, so later selection events do reload.
            isFirstLoad = false;
        }

        //---- Xử lý tải dữ liệu ----------
        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs,string sodong)
        {
            dsReport.Tables.Clear();           
            cmd = new SqlCommand();
            // The procedure name comes from the definition row. The arguments go as parameters in
            // a fixed order: start date, end date, unit code, row limit, user id.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @TuNg, @DenNg, @Ma_dvcs, @top, @User_id";
            // Dates are sent as yyyyMMdd text, so the first of January goes as the year followed
            // by 0101.
            cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", TuNgay_);
            cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", DenNgay_);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;            
            // A two-character value taken from the row-count combo; the first load sends an empty
            // string.
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
 
            // The returned set replaces the shared dsReport instead of filling the table
            // collection cleared above.
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);                       
        }

        public void ShowBaoCao()
        {            
            // Old layouts are removed so that columns from a previous load do not stay beside the
            // new ones.
            GrdBrowse.FieldLayouts.Clear();
            // Language "V" selects the vbrowse1 XML and any other language uses ebrowse1.
            var xml = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            // Columns are built from the XML against the first returned table. If the procedure
            // returns no table, Tables[0] throws here.
            FieldLayout fl = SysFunc.CreateFieldLayout(StartUp.SysObj, GrdBrowse, xml, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);            
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            // Summary fields are created from the same XML after the grid is bound.
            SysFunc.CreateSumFieldList(StartUp.SysObj, GrdBrowse, xml);            
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            // Does nothing during the first load. After it, each call recomputes the range from
            // FrmMain.ngayBaoCao and the combo code.
            if (isFirstLoad == false)
            {
                DateTime fromdate = new DateTime();
                DateTime todate = new DateTime();
                DateTime nowdate = new DateTime();
                nowdate = FrmMain.ngayBaoCao;
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    //---- Hôm nay ----
                    case "0":
                        fromdate = todate = nowdate;
                        break;
                    //---- Hôm qua ----
                    case "1":
                        fromdate = todate = nowdate.AddDays(-1);
                        break;
                    //---- Tuần này ----
                    case "2":
                        todate = nowdate;
                        // DayOfWeek counts Sunday as 0, so the general formula would move a Sunday
                        // forward to the next Monday; a Sunday instead goes back six days. For a
                        // Wednesday (3), 1 - 3 = -2 gives that week's Monday.
                        if (nowdate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            fromdate = todate.AddDays(-6);
                        }
                        else
                        {
                            fromdate = todate.AddDays(1 - (int)nowdate.DayOfWeek);
                        }
                        // The end is the Sunday after the computed Monday, so the whole week is
                        // covered even when the report day falls earlier in it.
                        todate = fromdate.AddDays(6);
                        break;
                    //---- Tuần trước ----
                    case "3":
                        todate = nowdate;
                        if (nowdate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            // From a Sunday, thirteen days back is the Monday of the previous
                            // week.
                            fromdate = todate.AddDays(-13);                            
                        }
                        else
                        {
                            // This is the current-week Monday minus seven; a Wednesday gives 1 - 3
                            // - 7 = -9 days.
                            fromdate = todate.AddDays(1 - (int)nowdate.DayOfWeek - 7);
                        }
                        todate = fromdate.AddDays(6);
                        break;
                    //---- Tháng này ----
                    case "4":
                        fromdate = new DateTime(nowdate.Year, nowdate.Month, 1);
                        // Adding a month to the first and stepping back one day gives the month's
                        // last day, so February ends on the 28th or 29th.
                        todate = fromdate.AddMonths(1).AddDays(-1);
                        break;
                    //---- Tháng trước ----
                    case "5":
                        // Starts from the first of the current month before subtracting, so a
                        // January report day gives December of the previous year.
                        fromdate = new DateTime(nowdate.Year, nowdate.Month, 1).AddMonths(-1);
                        todate = fromdate.AddMonths(1).AddDays(-1);
                        break;
                    //---- Quí 1----
                    case "6":
                        fromdate = new DateTime(nowdate.Year, 1, 1);
                        // The quarter cases differ only in their start month; three months on,
                        // minus one day, gives the quarter end, for example April 1 to June 30.
                        todate = fromdate.AddMonths(3).AddDays(-1);
                        break;
                    //---- Quí 2 ----
                    case "7":
                        fromdate = new DateTime(nowdate.Year, 4, 1);
                        todate = fromdate.AddMonths(3).AddDays(-1);
                        break;
                    //---- Quí 3 ----
                    case "8":
                        fromdate = new DateTime(nowdate.Year, 7, 1);
                        todate = fromdate.AddMonths(3).AddDays(-1);
                        break;
                    //---- Quí 4 ----
                    case "9":
                        fromdate = new DateTime(nowdate.Year, 10, 1);
                        todate = fromdate.AddMonths(3).AddDays(-1);
                        break;
                    //---- 6 tháng đầu năm ----
                    case "10":
                        fromdate = new DateTime(nowdate.Year, 1, 1);
                        todate = fromdate.AddMonths(6).AddDays(-1);
                        break;
                    //---- 6 tháng cuối năm ----
                    case "11":
                        fromdate = new DateTime(nowdate.Year, 7, 1);
                        todate = new DateTime(nowdate.Year, 12, 31);
                        break;
                    //---- Cả năm ----
                    case "12":
                        fromdate = new DateTime(nowdate.Year, 1, 1);
                        todate = new DateTime(nowdate.Year, 12, 31);
                        break;
                    //---- Năm trước -----
                    case "13":
                        fromdate = new DateTime(nowdate.Year - 1, 1, 1);
                        todate = new DateTime(nowdate.Year - 1, 12, 31);
                        break;
                    default:
                        break;
                }
                // Unit code and row limit are read from the controls on every reload, so changing
                // one filter keeps the other two.
                Reload_Data(fromdate, todate, txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
            }
        }

        //---- Sự kiện thay đổi nguồn dữ liệu Mã đơn vị---- 
        private void txtMDVCS_ValueChanged()
        {
            // Reuses the period handler with null arguments, which it never reads, so a unit
            // change also recomputes the date range.
            cbbNgayLoc_SelectedItemChanged(null, null);
            
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Goes through the period handler, so a new row limit is applied to the currently
            // selected period.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }
        //-------Bắt sự kiện Enter ---------
        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Checks the live keyboard state for Return instead of e.Key. When the unit code is
            // empty, focus moves to the row-count combo; otherwise nothing happens here.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbSoDongLoc.Focus();
                }
            }
        }
    }
}
