/*
 * Shows revenue and cost data for a date range in GrdBrowse for one business-center entry. The
 * settings row drInfo supplies the procedure, the debit and credit account lists, the captions and
 * the unit text. After loading, a background pass selects a period option.
 * cbbNgayLoc_SelectedItemChanged turns that option into start and end dates relative to
 * DkLoc.Ngay_bc and calls Reload_Data. ShowBaoCao then rebuilds the grid. Leaving the unit box
 * reruns the same handler.
 */
using System;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using Infragistics.Collections;
using Infragistics.Windows.Controls;
using System.Windows.Interop;
using DalnoLio;

namespace FenveDor.Components
{
    /// <summary>
    /// Interaction logic for UC_BaocaoDoanhthuGiavon.xaml
    /// </summary>
    public partial class UC_BaocaoDoanhthuGiavon : UserControl, IBusinessCenter
    {

        public bool IsDashboard { get; set; }

        public DataRow drInfo;
        public DataSet dsReport = new DataSet();
        public string Ma_dvcs { get => txtMDVCS.Text.Trim(); set => txtMDVCS.Text = value; }
        SqlCommand cmd;
        public int No_co = 0;
        public string Id = "0";
        public ReportTypes ReportType { get => ReportTypes.Data; }

        public UC_BaocaoDoanhthuGiavon(string id)
        {
            Id = id;
            InitializeComponent();
            Ma_dvcs = DkLoc.M_Ma_dvcs;
            if (!DesignerProperties.GetIsInDesignMode(this))
                drInfo = Func.GetBusinessCenterInfo(id);
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                // Starts at the thirteenth entry. The handler reads the entry's Value, not its
                // index.
                cbbNgayLoc.SelectedIndex = 12;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs)
        {
            string M_Danh_sach_tk_no = "";
            string M_Danh_sach_tk_co = "";

            // Both account lists come trimmed from drInfo and are passed unchanged as @Tk_no and
            // @Tk_co.
            M_Danh_sach_tk_no = drInfo["danh_sach_tk_no"].ToString().Trim();
            M_Danh_sach_tk_co = drInfo["danh_sach_tk_co"].ToString().Trim();
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The call passes six arguments in this order.
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk_no, @Tk_co, @User_id";

            // The dates arrive as objects from the period handler; SmallDateTime keeps whole
            // minutes only.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = DenNgay_;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = M_Danh_sach_tk_no;
            cmd.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = M_Danh_sach_tk_co;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = DalnoLio.Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = DalnoLio.Sql.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }
        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            var captions = DalnoLio.StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            // Needs at least one result table, whose first table gives both fields and rows.
            FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(GrdBrowse, captions, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            LorlaNor.SysFunc.CreateSumFieldList(GrdBrowse, captions);
            Update(IsDashboard);
        }
        private void txtMDVCS_ValueChanged()
        {
            // This does not reload; Enter on an empty unit box only moves focus to the period
            // combo.
            if (Keyboard.IsKeyDown(Key.Return))
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                    cbbNgayLoc.Focus();
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A cleared selection (index -1) does nothing.
            if (cbbNgayLoc.SelectedIndex < 0) return;
            DateTime ngayTu = new DateTime();
            DateTime ngayDen = new DateTime();
            // Every period is derived from the report date. Cases 0 to 3 keep its time of day,
            // while the rest start at midnight.
            DateTime Ngay_bc = DkLoc.Ngay_bc;
            // Any value outside 0 to 13 leaves both dates at DateTime.MinValue and still reloads.
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    ngayTu = ngayDen = Ngay_bc;
                    break;
                case "1":
                    ngayDen = ngayTu = Ngay_bc.AddDays(-1);
                    break;
                case "2":
                    //ngày Thu 2
                    ngayDen = Ngay_bc;
                    // Finds Monday of Ngay_bc's week. A Wednesday (DayOfWeek 3) moves 1 - 3 = -2
                    // days. Sunday is 0, so it goes back 6 days instead of forward 1. The end
                    // becomes that week's Sunday, even if it falls after Ngay_bc.
                    if (Ngay_bc.DayOfWeek == DayOfWeek.Sunday)
                        ngayTu = ngayDen.AddDays(-6);
                    else ngayTu = ngayDen.AddDays(1 - (int)Ngay_bc.DayOfWeek);
                    //ngày Chủ nhật
                    ngayDen = ngayTu.AddDays(6);
                    break;
                case "3":
                    //ngày Thu 2, tuần trước
                    ngayDen = Ngay_bc;
                    // Case 2 shifted back a week: a Wednesday moves -9 days and a Sunday -13, then
                    // six days on to that week's Sunday.
                    if (Ngay_bc.DayOfWeek == DayOfWeek.Sunday)
                        ngayTu = ngayDen.AddDays(-13);
                    else ngayTu = ngayDen.AddDays(1 - (int)Ngay_bc.DayOfWeek - 7);
                    //ngày Chủ nhật, tuần trước
                    ngayDen = ngayTu.AddDays(6);
                    break;
                case "4":
                    ngayTu = new DateTime(Ngay_bc.Year, Ngay_bc.Month, 1);
                    // Day one of next month minus a day is the last day of this month, whether the
                    // month has 28 or 31 days.
                    ngayDen = ngayTu.AddMonths(1).AddDays(-1);
                    break;
                case "5":
                    //Tháng trước
                    ngayTu = new DateTime(Ngay_bc.Year, Ngay_bc.Month, 1).AddMonths(-1);
                    ngayDen = ngayTu.AddMonths(1).AddDays(-1);
                    break;
                case "6":
                    ngayTu = new DateTime(Ngay_bc.Year, 1, 1);    //1.Quý I
                    // A quarter ends at its start plus three months minus a day, so a start on day
                    // 1 of month 4 ends on day 30 of month 6.
                    ngayDen = ngayTu.AddMonths(3).AddDays(-1);
                    break;
                case "7":
                    ngayTu = new DateTime(Ngay_bc.Year, 4, 1);    //2.Quý II
                    ngayDen = ngayTu.AddMonths(3).AddDays(-1);
                    break;
                case "8":
                    ngayTu = new DateTime(Ngay_bc.Year, 7, 1);    //3.Quý III
                    ngayDen = ngayTu.AddMonths(3).AddDays(-1);
                    break;
                case "9":
                    ngayTu = new DateTime(Ngay_bc.Year, 10, 1);      //4.Quý IV
                    ngayDen = ngayTu.AddMonths(3).AddDays(-1);
                    break;
                case "10":
                    ngayTu = new DateTime(Ngay_bc.Year, 1, 1);    //Nửa đầu Năm
                    ngayDen = ngayTu.AddMonths(6).AddDays(-1);
                    break;
                case "11":
                    ngayTu = new DateTime(Ngay_bc.Year, 7, 1);         //Nửa cuối Năm
                    ngayDen = new DateTime(Ngay_bc.Year, 12, 31);
                    break;
                case "12":
                    ngayTu = new DateTime(Ngay_bc.Year, 1, 1);       //Cả năm
                    ngayDen = new DateTime(Ngay_bc.Year, 12, 31);
                    break;
                case "13":
                    ngayTu = new DateTime(Ngay_bc.Year - 1, 1, 1);        //Xem năm trước
                    ngayDen = new DateTime(Ngay_bc.Year - 1, 12, 31);
                    break;
            }
            // The unit code is read fresh from the text box on every reload.
            Reload_Data(ngayTu, ngayDen, txtMDVCS.Text.Trim());
        }

        private void txtMDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The handler's body ignores sender and e, so passing null reloads with the current
            // period and the edited unit.
            cbbNgayLoc_SelectedItemChanged(cbbNgayLoc, null);
        }
        public void Update(bool isframe)
        {
            // No layout exists before the first ShowBaoCao.
            if (GrdBrowse.FieldLayouts.Count == 0) return;
            foreach (Field col in GrdBrowse.FieldLayouts[0].Fields)
            {
                col.Settings.AllowFixing = AllowFieldFixing.Near;
                col.FixedLocation = FixedFieldLocation.Scrollable;
            }
        }
    }
}
