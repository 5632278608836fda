/*
 * Shows a report grid whose rows come from a stored procedure named in a configuration row, which
 * is fetched by id when the control is built. A period code from cbbNgayLoc becomes a date range
 * around the shared report date Ngay_bc. Reload_Data receives that range and also sends the same
 * range one year earlier. It then scales the tien and tien0 amounts by the configured unit and
 * hands the table to ShowBaoCao. ShowBaoCao builds the grid layout, sorts and binds the rows, then
 * calls Update.
 */
using DalnoLio;
using LorlaNor;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static DalnoLio.Sys;
using static FenveDor.Res;
using static FenveDor.DkLoc;

namespace FenveDor.Components
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoCanDoiKeKoan.xaml
    /// </summary>
    public partial class UC_BaoCaoCanDoiKeKoan : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Configuration row that supplies store_proc, donvitinh, vbrowse1/ebrowse1, ma_maubc and
        /// file_maubc. It stays null in design mode, so a reload only works after the constructor
        /// has run outside the designer.
        /// </summary>
        public DataRow drInfo;
        SqlCommand cmd;

        public bool IsDashboard { get; set; }
        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }

        public ReportTypes ReportType { get { return ReportTypes.Data; } }

        /// <summary>
        /// Replaced on each reload by the result of Sql.ExcuteReader; only Tables[0] is read.
        /// </summary>
        public DataSet dsReport = new DataSet();
        /// <summary>
        /// Report id as text. It goes to GetBusinessCenterInfo and, through an Int parameter, to
        /// the procedure, so it must hold numeric text.
        /// </summary>
        public string Id = "0";
        public UC_BaoCaoCanDoiKeKoan(String id)
        {
            InitializeComponent();
            Id = id;
            Ma_dvcs = M_Ma_dvcs;
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                drInfo = Func.GetBusinessCenterInfo(id);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority, so the default period is picked after pending loading
            // work rather than inside the Loaded event.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Picks the default period entry; the handler chooses the range from the entry's
                // Value, not from this index.
                cbbNgayLoc.SelectedIndex = 12;
            }),
            System.Windows.Threading.DispatcherPriority.Background);
        }
        /// <summary>
        /// Both dates are cast straight to DateTime, so callers must pass boxed DateTime values;
        /// ma_dvcs is trimmed, so it must not be null.
        /// </summary>
        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string mau)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = (DateTime)TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = (DateTime)DenNgay_;
            // The third and fourth dates are the requested period moved back twelve months.
            // AddMonths clamps to the month end, so a period ending 29 February is matched with
            // one ending 28 February.
            cmd.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = ((DateTime)TuNgay_).AddMonths(-12);
            cmd.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = ((DateTime)DenNgay_).AddMonths(-12);
            // A trailing % is added to the trimmed code, so an empty box sends just %.
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@Mau", SqlDbType.VarChar).Value = mau;       
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = DalnoLio.Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = Sql.ExcuteReader(cmd);
            string donvitinh = drInfo["donvitinh"].ToString().Trim();
            int donvitinh_ = 1;
            // Divisor for the unit: "1" divides amounts by 1,000, "2" by 1,000,000, and any other
            // value leaves them as they are. For example, tien 2,500,000 with "1" becomes 2,500.
            if (donvitinh == "1") donvitinh_ = 1000;
            if (donvitinh == "2") donvitinh_ = 1000000;

            foreach (DataRow item in dsReport.Tables[0].Rows)
            {
                // Blank cells, including nulls whose text is empty, are skipped. Other values are
                // parsed with the current culture, and the result must contain both tien and tien0
                // columns.
                if (!String.IsNullOrEmpty(item["tien"].ToString().Trim())) item["tien"] = decimal.Parse(item["tien"].ToString()) / donvitinh_;
                if (!String.IsNullOrEmpty(item["tien0"].ToString().Trim())) item["tien0"] = decimal.Parse(item["tien0"].ToString()) / donvitinh_;
            }
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }
        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            // Language "V" selects the vbrowse1 column list and any other language selects
            // ebrowse1; the same key drives both the layout and the sum fields.
            string key = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            var newLayout = SysFunc.CreateFieldLayout(GrdBrowse, key, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(newLayout);
            DataTable dt = dsReport.Tables[0];
            // Sorting the view by stt and then ma_so fixes the display order, whatever order the
            // procedure returned.
            dt.DefaultView.Sort = "stt, ma_so";
            GrdBrowse.DataSource = dt.DefaultView;
            Func.To_mau(GrdBrowse);
            SysFunc.CreateSumFieldList(GrdBrowse, key);
            Update(IsDashboard);
        }

        /// <summary>
        /// Turns the selected period code into start and end dates anchored on Ngay_bc, then
        /// reloads with the configured template and the current unit code. sender and e are never
        /// read, so callers may pass null.
        /// </summary>
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (cbbNgayLoc.SelectedIndex < 0) return;
            DateTime ngay1 = new DateTime(), ngay2 = new DateTime();
            DateTime ngay1_goc = Ngay_bc;
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    ngay1 = ngay2 = ngay1_goc;
                    break;
                case "1":
                    ngay2 = ngay1 = ngay1_goc.AddDays(-1);
                    break;
                case "2":
                    ngay2 = ngay1_goc;

                    // DayOfWeek counts Sunday as 0, so Sunday ends a Monday-to-Sunday week. For a
                    // Wednesday (3) the start is 1 - 3 = 2 days back, which is the Monday; for a
                    // Sunday it is 6 days back.
                    if (ngay1_goc.DayOfWeek == DayOfWeek.Sunday) ngay1 = ngay2.AddDays(-6);
                    else ngay1 = ngay2.AddDays(1 - (int)ngay1_goc.DayOfWeek);

                    // The end is recomputed from the Monday, so the week always spans seven days,
                    // even past Ngay_bc.
                    ngay2 = ngay1.AddDays(6);
                    break;
                case "3":
                    ngay2 = ngay1_goc;

                    // The same arithmetic moved back seven days gives the previous
                    // Monday-to-Sunday week; a Sunday anchor goes back 13 days.
                    if (ngay1_goc.DayOfWeek == DayOfWeek.Sunday) ngay1 = ngay2.AddDays(-13);
                    else ngay1 = ngay2.AddDays(1 - (int)ngay1_goc.DayOfWeek - 7);

                    ngay2 = ngay1.AddDays(6);
                    break;
                case "4":
                    ngay1 = new DateTime(ngay1_goc.Year, ngay1_goc.Month, 1);
                    // The first of the next month minus one day gives the last day of the month,
                    // whatever its length.
                    ngay2 = ngay1.AddMonths(1).AddDays(-1);
                    break;
                case "5":
                    ngay1 = new DateTime(ngay1_goc.Year, ngay1_goc.Month, 1).AddMonths(-1);
                    ngay2 = ngay1.AddMonths(1).AddDays(-1);
                    break;
                case "6":
                    // Codes 6 to 9 are the calendar quarters, 10 and 11 are the half-years, 12 is
                    // the year of Ngay_bc, and 13 is the year before it.
                    ngay1 = new DateTime(ngay1_goc.Year, 1, 1);
                    ngay2 = ngay1.AddMonths(3).AddDays(-1);
                    break;
                case "7":
                    ngay1 = new DateTime(ngay1_goc.Year, 4, 1);
                    ngay2 = ngay1.AddMonths(3).AddDays(-1);
                    break;
                case "8":
                    ngay1 = new DateTime(ngay1_goc.Year, 7, 1);
                    ngay2 = ngay1.AddMonths(3).AddDays(-1);
                    break;
                case "9":
                    ngay1 = new DateTime(ngay1_goc.Year, 10, 1);
                    ngay2 = ngay1.AddMonths(3).AddDays(-1);
                    break;
                case "10":
                    ngay1 = new DateTime(ngay1_goc.Year, 1, 1);
                    ngay2 = ngay1.AddMonths(6).AddDays(-1);
                    break;
                case "11":
                    ngay1 = new DateTime(ngay1_goc.Year, 7, 1);
                    ngay2 = new DateTime(ngay1_goc.Year, 12, 31);
                    break;
                case "12":
                    ngay1 = new DateTime(ngay1_goc.Year, 1, 1);
                    ngay2 = new DateTime(ngay1_goc.Year, 12, 31);
                    break;
                case "13":
                    ngay1 = new DateTime(ngay1_goc.Year - 1, 1, 1);
                    ngay2 = new DateTime(ngay1_goc.Year - 1, 12, 31);
                    break;

            }
            string mau = Dmmaubc.GetMauBC(drInfo["ma_maubc"].ToString().Trim(), drInfo["file_maubc"].ToString().Trim());
            Reload_Data(ngay1, ngay2, txtMDVCS.Text.Trim(), mau);
        }
        /// <summary>
        /// Reruns the period handler with null arguments, so a new unit code reloads the current
        /// period.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in an empty unit box moves focus to the period list.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbNgayLoc.Focus();
                }
            }
        }
        /// <summary>
        /// Makes every field of the first layout non-fixable and scrollable; it does nothing until
        /// a layout exists.
        /// </summary>
        public void Update(bool isframe)
        {
            if (GrdBrowse.FieldLayouts.Count == 0) return;
            foreach (var fld in GrdBrowse.FieldLayouts[0].Fields)
            {
                fld.Settings.AllowFixing = AllowFieldFixing.No;
                fld.FixedLocation = FixedFieldLocation.Scrollable;
            }
        }

    }
}
