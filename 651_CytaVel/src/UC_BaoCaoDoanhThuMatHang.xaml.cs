/*
 * Runs a report stored procedure whose name comes from a business-center info row and shows its
 * first result table in an Infragistics grid, with column sums. On load it reports the whole year
 * of FrmMain.ngayBaoCao. After that, the date-filter, row-count and unit-code handlers turn a
 * preset code into a date range and call Reload_Data again. Reload_Data replaces dsReport and then
 * calls ShowBaoCao, which rebuilds the grid layout from a language-dependent layout string in
 * drInfo. isFirstLoad keeps the change handlers from querying before the first load is done.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoDoanhThuMatHang.xaml
    /// </summary>
    public partial class UC_BaoCaoDoanhThuMatHang : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Row looked up by the constructor id; supplies store_proc, the vbrowse1/ebrowse1 layout
        /// strings and the input to Load_DonViTinh_2.
        /// </summary>
        public DataRow drInfo;
        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }

        public DataSet dsReport = new DataSet();
        private bool show_title = false;
        /// <summary>
        /// Stays true until UserControl_Loaded finishes, so combo events raised while the control
        /// is being built do not start a query.
        /// </summary>
        public bool isFirstLoad = true;
        public string Id = "0";
        private SqlCommand cmd;
        public UC_BaoCaoDoanhThuMatHang(string id, bool flag)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();

            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = flag;

            // Must follow InitializeComponent, because the setter writes into txtMDVCS.
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load covers 1 January to 31 December of the report year and passes an
            // empty row-count string for @top.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year,1,1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, "");
            isFirstLoad = false;
        }

        public void Reload_Data( object TuNgay_, object DenNgay_, string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();

            cmd = new SqlCommand();
            // The procedure name is joined into the command text and the arguments are positional:
            // from date, to date, unit code, row count, user id. Dates are sent as yyyyMMdd text,
            // so 5 March 2024 becomes "20240305".
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @TuNg, @DenNg, @Ma_dvcs, @top, @User_id";
            cmd.Parameters.Add("@TuNg", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", TuNgay_);
            cmd.Parameters.Add("@DenNg", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", DenNgay_);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar,4000).Value = ma_dvcs;
            // Declared as two-character Char, so row-count values such as "10" fit.
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            // The returned DataSet replaces dsReport, and ShowBaoCao reads its first table.
            dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);

            ShowBaoCao();

            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao() {
            GrdBrowse.FieldLayouts.Clear();
            // M_LAN "V" selects vbrowse1; any other value selects ebrowse1.
            string vFieldLayout = (JalroTra.StartupBase.M_LAN.Equals("V")) ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            // The layout is built against Tables[0], so the procedure must return at least one
            // table.
            Infragistics.Windows.DataPresenter.FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowse, vFieldLayout, dsReport.Tables[0]);

            GrdBrowse.FieldLayouts.Add(fl);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            // Sum fields are created after the DataSource is set, from the same layout string.
            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowse, vFieldLayout);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isFirstLoad)
            {
                DateTime TuNg = new DateTime();
                DateTime DenNg = new DateTime();
                DateTime MaxNg = new DateTime();

                MaxNg = FrmMain.ngayBaoCao;

                // The code picks a range around ngayBaoCao. 0 is today, 1 is yesterday, 2 this
                // week, 3 last week, 4 this month, 5 last month, 6 to 9 the four quarters, 10 and
                // 11 the half-years, 12 this year and 13 last year. Any other code leaves both
                // dates at the default DateTime, and those are sent as they are.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":
                        TuNg = DenNg = MaxNg;
                        break;
                    case "1":
                        DenNg = TuNg = MaxNg.AddDays(-1);
                        break;
                    case "2":
                        DenNg = MaxNg;
                        // Weeks run Monday to Sunday. For a Wednesday (DayOfWeek 3), TuNg is the
                        // date minus 2 days, which is Monday, and DenNg is TuNg plus 6 days, which
                        // is Sunday. Sunday is 0 in DayOfWeek, so it steps back 6 days instead.
                        if (MaxNg.DayOfWeek == DayOfWeek.Sunday)
                            TuNg = DenNg.AddDays(-6);
                        else
                            TuNg = DenNg.AddDays(1 - (int)MaxNg.DayOfWeek);
                        DenNg = TuNg.AddDays(6);
                        break;
                    case "3":
                        DenNg = MaxNg;
                        // Same as the current week, shifted back 7 days; a Sunday steps back 13
                        // days to the Monday before last.
                        if (MaxNg.DayOfWeek == DayOfWeek.Sunday)
                            TuNg = DenNg.AddDays(-13);
                        else
                            TuNg = DenNg.AddDays(1 - (int)MaxNg.DayOfWeek - 7);
                        DenNg = TuNg.AddDays(6);
                        break;
                    case "4":
                        TuNg = new DateTime(MaxNg.Year, MaxNg.Month, 1);
                        DenNg = TuNg.AddMonths(1).AddDays(-1);
                        break;
                    case "5":
                        // From 31 March this gives 1 February to the last day of February, since
                        // adding one month and subtracting one day lands on the month's end.
                        TuNg = new DateTime(MaxNg.Year, MaxNg.Month, 1).AddMonths(-1);
                        DenNg = TuNg.AddMonths(1).AddDays(-1);
                        break;
                    case "6":
                        TuNg = new DateTime(MaxNg.Year, 1, 1);
                        DenNg = TuNg.AddMonths(3).AddDays(-1);
                        break;
                    case "7":
                        TuNg = new DateTime(MaxNg.Year, 4, 1);
                        DenNg = TuNg.AddMonths(3).AddDays(-1);
                        break;
                    case "8":
                        TuNg = new DateTime(MaxNg.Year, 7, 1);
                        DenNg = TuNg.AddMonths(3).AddDays(-1);
                        break;
                    case "9":
                        TuNg = new DateTime(MaxNg.Year, 10, 1);
                        DenNg = TuNg.AddMonths(3).AddDays(-1);
                        break;
                    case "10":
                        TuNg = new DateTime(MaxNg.Year, 1, 1);
                        DenNg = TuNg.AddMonths(6).AddDays(-1);
                        break;
                    case "11":
                        TuNg = new DateTime(MaxNg.Year, 7, 1);
                        DenNg = new DateTime(MaxNg.Year, 12, 31);
                        break;
                    case "12":
                        TuNg = new DateTime(MaxNg.Year, 1, 1);
                        DenNg = new DateTime(MaxNg.Year, 12, 31);
                        break;
                    case "13":
                        TuNg = new DateTime(MaxNg.Year-1, 1, 1);
                        DenNg = new DateTime(MaxNg.Year-1, 12, 31);
                        break;
                    default:
                        break;
                }

                // The row count comes from cbbSoDongLoc, so changing it or the unit code keeps the
                // chosen date preset.
                Reload_Data(TuNg, DenNg, txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
            }
        }

        private void txtMDVCS_ValueChanged()
        {
            // Passes null arguments, which the date handler never reads.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Pressing Return with an empty unit code moves focus to the date-filter combo.
            if(System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if(String.IsNullOrEmpty(txtMDVCS.Text))
                    cbbNgayLoc.Focus();
            }
        }
    }
}
