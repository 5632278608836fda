/*
 * Loads a per-customer revenue report from a stored procedure and shows it in a grid. The
 * procedure name, column layouts and unit label come from the configuration row looked up by the
 * id passed to the constructor. On load it queries the whole calendar year of FrmMain.ngayBaoCao.
 * After that, any change to the date-range combo, the row-count combo or the unit code box goes
 * through cbbNgayLoc_SelectedItemChanged, which turns the chosen range into from/to dates and
 * calls Reload_Data; Reload_Data replaces dsReport and ShowBaoCao rebuilds the grid from its first
 * table. isFirstLoad holds these handlers back until the first load has finished.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace CytaVel
{
    public partial class UC_BaoCaoDoanhThuKhachHang : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Configuration row for this report, read for the procedure name (store_proc), the
        /// Vietnamese or English layout spec (vbrowse1/ebrowse1) and the unit label.
        /// </summary>
        public DataRow drInfo;
        private SqlCommand cmd;

        /// <summary>
        /// Unit code held in txtMDVCS; the getter trims it, and the constructor seeds it from
        /// StartUp.M_MA_DVCS_.
        /// </summary>
        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public DataSet dsReport = new DataSet();
        bool show_title = false;
        /// <summary>
        /// Stays true until UserControl_Loaded has run its first query, so selection events raised
        /// while the control is being set up do not start a query of their own.
        /// </summary>
        public bool isFirstLoad = true;
        public string Id = "0";
        public UC_BaoCaoDoanhThuKhachHang(string id, bool flag)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = flag;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initial range is 1 January to 31 December of the report date's year with an empty
            // row count, e.g. a report date in March 2024 queries 20240101 to 20241231.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, "");
            isFirstLoad = false;
        }

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name is joined into the command text while the values travel as
            // parameters; dates go as yyyyMMdd strings, so 31 Jan 2024 is sent as "20240131".
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @TuNg, @DenNg, @Ma_dvcs, @top, @User_id";
            cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", TuNgay_);
            cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", DenNgay_);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            // Row count from cbbSoDongLoc, at most two characters; the first load sends an empty
            // string.
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            // The result replaces dsReport entirely, and ShowBaoCao reads only Tables[0], so the
            // procedure has to return at least one result set.
            dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Layouts are cleared and rebuilt on every call so columns from an earlier result do
            // not remain.
            GrdBrowse.FieldLayouts.Clear();
            // M_LAN of "V" picks the vbrowse1 spec and any other language picks ebrowse1; the same
            // spec drives both the layout and the summary fields below.
            var js = JalroTra.StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout fl1 = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowse, js, dsReport.Tables[0]);
            this.GrdBrowse.FieldLayouts.Add(fl1);

            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            // Summary fields are set up after binding, from the same spec as the layout.
            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowse, js);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Does nothing until the first load is done; sender and e are never read, which lets
            // other handlers call this with nulls.
            if (!isFirstLoad)
            {
                System.DateTime fromDate_ = new DateTime();
                System.DateTime toDate_ = new DateTime();
                System.DateTime baocao_ = new DateTime();
                baocao_ = FrmMain.ngayBaoCao;
                // A value not listed below leaves both dates at DateTime's default.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":// Trong ngày
                        fromDate_ = toDate_ = baocao_;
                        break;
                    case "1":// Hôm qua
                        toDate_ = fromDate_ = baocao_.AddDays(-1);
                        break;
                    case "2"://Tuần nay
                        toDate_ = baocao_;
                        // DayOfWeek numbers Sunday as 0, so 1 - 0 would move forward a day; Sunday
                        // is instead treated as the last day of a Monday-based week by going back
                        // 6 days. For a Wednesday (3) the else branch adds 1 - 3 = -2 days to
                        // reach Monday, and the end is that Monday plus 6, the Sunday.
                        if (baocao_.DayOfWeek == DayOfWeek.Sunday)
                        {
                            fromDate_ = toDate_.AddDays(-6);
                        }
                        else
                        {
                            fromDate_ = toDate_.AddDays(1 - (int)baocao_.DayOfWeek);
                        }
                        toDate_ = fromDate_.AddDays(6);
                        break;

                    case "3":// Tuần trước
                        toDate_ = baocao_;
                        // Same Monday-to-Sunday week shifted back 7 days: a Wednesday goes back 9
                        // days to the previous Monday, a Sunday back 13.
                        if (baocao_.DayOfWeek == DayOfWeek.Sunday)
                        {
                            fromDate_ = toDate_.AddDays(-13);
                        }
                        else
                        {
                            fromDate_ = toDate_.AddDays(1 - (int)baocao_.DayOfWeek - 7);
                        }
                        toDate_ = fromDate_.AddDays(6);
                        break;

                    case "4"://Tháng nay
                        fromDate_ = new DateTime(baocao_.Year, baocao_.Month, 1);
                        // The end is the first of the next month less one day, e.g. February 2024
                        // ends on the 29th.
                        toDate_ = fromDate_.AddMonths(1).AddDays(-1);
                        break;

                    case "5"://Tháng trước
                        // AddMonths(-1) crosses the year boundary, so a January report date gives
                        // December of the prior year.
                        fromDate_ = new DateTime(baocao_.Year, baocao_.Month, 1).AddMonths(-1);
                        toDate_ = fromDate_.AddMonths(1).AddDays(-1);
                        break;

                    case "6"://Quý I
                        fromDate_ = new DateTime(baocao_.Year, 1, 1);
                        toDate_ = fromDate_.AddMonths(3).AddDays(-1);
                        break;

                    case "7"://Quý II
                        fromDate_ = new DateTime(baocao_.Year, 4, 1);
                        toDate_ = fromDate_.AddMonths(3).AddDays(-1);
                        break;

                    case "8":// Quý III
                        fromDate_ = new DateTime(baocao_.Year, 7, 1);
                        toDate_ = fromDate_.AddMonths(3).AddDays(-1);
                        break;

                    case "9"://Quý IV
                        fromDate_ = new DateTime(baocao_.Year, 10, 1);
                        toDate_ = fromDate_.AddMonths(3).AddDays(-1);
                        break;

                    case "10"://6 tháng đầu năm
                        fromDate_ = new DateTime(baocao_.Year, 1, 1);
                        toDate_ = fromDate_.AddMonths(6).AddDays(-1);
                        break;

                    case "11"://6 tháng cuối năm
                        fromDate_ = new DateTime(baocao_.Year, 7, 1);
                        toDate_ = new DateTime(baocao_.Year, 12, 31);
                        break;

                    case "12"://Năm nay
                        fromDate_ = new DateTime(baocao_.Year, 1, 1);
                        toDate_ = new DateTime(baocao_.Year, 12, 31);
                        break;

                    case "13":// Năm trước
                        {
                            fromDate_ = new DateTime(baocao_.Year - 1, 1, 1);
                            toDate_ = new DateTime(baocao_.Year - 1, 12, 31);
                            break;
                        }
                }
                // The reload uses the current unit code and row count together with the computed
                // range.
                Reload_Data(fromDate_, toDate_,
                    txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
            }

        }

        /// <summary>
        /// Reruns the date-range handler so the new unit code is queried with the current range.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        /// <summary>
        /// A new row count reloads through the same date-range path.
        /// </summary>
        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live key state rather than e; Enter on an empty unit
            // code only moves focus to the row-count combo, without a reload.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbSoDongLoc.Focus();
                }
            }
        }
    }
}
