/*
 * Shows a report grid whose rows come from a stored procedure named in the control's configuration
 * row. On load it fills the template combo and runs Reload_Data for the whole calendar year of
 * FrmMain.ngayBaoCao. After that, the handlers for the period combo, the template combo and the
 * unit code text all go through cbbNgayLoc_SelectedItemChanged, which turns the period code into
 * dates and calls Reload_Data. Reload_Data queries the chosen range and the same range one year
 * earlier, scales the tien and tien0 amounts by the configured unit, and passes the table to
 * ShowBaoCao, which rebuilds the grid layout. isFirstLoad keeps the period handler idle until the
 * first load has run.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmLib4;
using DalnoLio;
using DalnoLio.Ctrl;
using Infragistics.Windows.DataPresenter;
using SmLib4.Context;
using System.Data.SqlClient;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoCanDoiKeKoan.xaml
    /// </summary>
    public partial class UC_BaoCaoCanDoiKeKoan : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Configuration row for this report. Its store_proc, donvitinh, vbrowse1/ebrowse1,
        /// ma_maubc and file_maubc columns drive the query, the scaling, the grid headers and the
        /// choice of template.
        /// </summary>
        public DataRow drInfo;
        /// <summary>
        /// Replaced on each Reload_Data call; table 0 is the grid's data source.
        /// </summary>
        public DataSet dsReport = new DataSet();
        public string Ma_dvcs
        {
            // The getter returns the text box contents trimmed; the setter writes the value
            // unchanged.
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public ReportTypes ReportType
        {
            get { return ReportTypes.Data; }
        }
        private SqlCommand cmd;

        /// <summary>
        /// Stays true until the first data load; while it is true, period and unit-code changes do
        /// not reload.
        /// </summary>
        public bool isFirstLoad = true;
        public string Id = "0";
        public UC_BaoCaoCanDoiKeKoan(string id)
        {
            Id = id;
            this.isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            // Runs while isFirstLoad is still true, so if setting the unit text raises
            // txtMDVCS_ValueChanged, the period handler it calls returns without querying.
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Templates are loaded first so that a template is selected before the first query
            // runs.
            LoadReportTemplate();
            if (cboChon_mau.SelectedIndex < 0) cboChon_mau.SelectedIndex = 0;

            string mau = "";
            if (cboChon_mau.SelectedItem != null)  
                mau = (cboChon_mau.SelectedItem as DataRowView).Row["file_maubc"].ToString();
            // The first query always covers the full calendar year of the report date, whatever
            // the period combo shows. Reload_Data trims the raw unit text itself.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, mau);
            // Cleared only after the first query, so from here on combo and text changes trigger
            // reloads.
            this.isFirstLoad = false;
            if (StartupBase.M_LAN != "V") lblChon_mau.Text = "Select";
        }

        #region Support Function

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string mau)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();

            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;

            // The date parameters are typed object and unboxed as DateTime here, so callers must
            // pass DateTime values or the cast throws.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = (DateTime)TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = (DateTime)DenNgay_;
            // @Ngay_ct3 and @Ngay_ct4 hold the same range one year earlier. A full year Y becomes
            // the same days of Y - 1, and an end date of February 29 becomes February 28.
            cmd.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = ((DateTime)TuNgay_).AddMonths(-12);
            cmd.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = ((DateTime)DenNgay_).AddMonths(-12);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@Mau", SqlDbType.VarChar).Value = mau;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = Sql.ExcuteReader(cmd);

            // A donvitinh of "1" divides amounts by 1,000 and "2" divides them by 1,000,000; any
            // other value leaves them unchanged. For example, a tien of 2,500,000 with "2" becomes
            // 2.5.
            string DonViTinh = drInfo["donvitinh"].ToString().Trim();
            int number = 1;

            if (DonViTinh == "1") number = 1000;
            if (DonViTinh == "2") number = 1000000;

            // Expects the procedure's first table to have tien and tien0 columns. Blank or null
            // values are skipped, since DBNull prints as empty. Parsing uses the current culture,
            // the same culture ToString used to produce the text.
            foreach (DataRow dr in dsReport.Tables[0].Rows)
            {
                if (!string.IsNullOrEmpty(dr["tien"].ToString().Trim()))
                    dr["tien"] = decimal.Parse(dr["tien"].ToString()) / number;
                if (!string.IsNullOrEmpty(dr["tien0"].ToString().Trim()))
                    dr["tien0"] = decimal.Parse(dr["tien0"].ToString()) / number;
            }

            // The grid is built after scaling, so it shows the divided amounts.
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Old layouts are cleared first so that repeated reloads do not pile up layouts.
            this.GrdBrowse.FieldLayouts.Clear();
            // Headers come from vbrowse1 when the language is "V" and from ebrowse1 otherwise. The
            // same string drives both the layout and the sum fields.
            string FieldHeader = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();

            FieldLayout FL = SysFunc.CreateFieldLayout(StartupBase.SysObj, this.GrdBrowse, FieldHeader, dsReport.Tables[0]);
            this.GrdBrowse.FieldLayouts.Add(FL);

            DataTable dt = dsReport.Tables[0];
            // Sorting by stt and then ma_so fixes the row order. Both columns must be present in
            // the result, or setting Sort throws.
            dt.DefaultView.Sort = "stt, ma_so";
            this.GrdBrowse.DataSource = dt.DefaultView;

            StartUp.To_mau(this.GrdBrowse);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, this.GrdBrowse, FieldHeader);
        }
        #endregion

        #region Event Function
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Does nothing before the first load. The method never reads sender or e, so other
            // handlers call it with nulls.
            if (!isFirstLoad)
            {
                DateTime TuNgay = new DateTime();
                DateTime DenNgay = new DateTime();
                DateTime CurrentDate = FrmMain.ngayBaoCao;
                // Uses the same code-to-range mapping as ChartBuilder.Ult.GetDkNgay. An unmatched
                // code leaves both dates at DateTime.MinValue, and they are still passed to
                // Reload_Data.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":
                        TuNgay = DenNgay = CurrentDate; //Ngay
                        break;
                    case "1":
                        DenNgay = TuNgay = CurrentDate.AddDays(-1); //Hom truoc
                        break;
                    case "2":
                        DenNgay = CurrentDate; //Tuan nay
                        if (CurrentDate.DayOfWeek == DayOfWeek.Sunday)
                            TuNgay = DenNgay.AddDays(-6);
                        else
                            TuNgay = DenNgay.AddDays(1 - (int)(CurrentDate.DayOfWeek));//Tuần này
                        DenNgay = TuNgay.AddDays(6);
                        break;
                    case "3":
                        DenNgay = CurrentDate; //Tuan trước
                        if (CurrentDate.DayOfWeek == DayOfWeek.Sunday)
                            TuNgay = DenNgay.AddDays(-13);
                        else
                            TuNgay = DenNgay.AddDays(1 - (int)(CurrentDate.DayOfWeek) - 7);//Tuần trước
                        DenNgay = TuNgay.AddDays(6);
                        break;
                    case "4":
                        TuNgay = new DateTime(CurrentDate.Year, CurrentDate.Month, 1);
                        DenNgay = TuNgay.AddMonths(1).AddDays(-1); //Thang nay
                        break;
                    case "5":
                        TuNgay = new DateTime(CurrentDate.Year, CurrentDate.Month, 1).AddMonths(-1);
                        DenNgay = TuNgay.AddMonths(1).AddDays(-1); //thang truoc
                        break;
                    case "6":
                        TuNgay = new DateTime(CurrentDate.Year, 1, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1); //Quy I
                        break;
                    case "7":
                        TuNgay = new DateTime(CurrentDate.Year, 4, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1); //Quy II
                        break;
                    case "8":
                        TuNgay = new DateTime(CurrentDate.Year, 7, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1); //Quy III
                        break;
                    case "9":
                        TuNgay = new DateTime(CurrentDate.Year, 10, 1);
                        DenNgay = TuNgay.AddMonths(3).AddDays(-1); //Quy IV
                        break;
                    case "10":
                        TuNgay = new DateTime(CurrentDate.Year, 1, 1);
                        DenNgay = TuNgay.AddMonths(6).AddDays(-1); //Sau thang dau nam
                        break;
                    case "11":
                        TuNgay = new DateTime(CurrentDate.Year, 7, 1);
                        DenNgay = new DateTime(CurrentDate.Year, 12, 31); //Sau thang cuoi nam
                        break;
                    case "12":
                        TuNgay = new DateTime(CurrentDate.Year, 1, 1);
                        DenNgay = new DateTime(CurrentDate.Year, 12, 31); //Nam nay
                        break;
                    case "13":
                        TuNgay = new DateTime(CurrentDate.Year - 1, 1, 1);
                        DenNgay = new DateTime(CurrentDate.Year - 1, 12, 31); //Nam truoc
                        break;
                }

                // Falls back to the first template when none is selected, then reads its
                // file_maubc. If the combo has no items, mau stays empty.
                if (cboChon_mau.SelectedIndex < 0) cboChon_mau.SelectedIndex = 0;

                string mau = "";
                if (cboChon_mau.SelectedItem != null)
                    mau = (cboChon_mau.SelectedItem as DataRowView).Row["file_maubc"].ToString();
                Reload_Data(TuNgay, DenNgay, txtMDVCS.Text.Trim(), mau);
            }
        }

        /// <summary>
        /// Unit code changes reuse the period handler, so the current period and template are kept.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live key state rather than e.Key. The event is not marked handled, so the
            // key still reaches the text box; only an empty unit code moves focus on to the period
            // combo.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if ((string.IsNullOrEmpty(txtMDVCS.Text)))
                {
                    cbbNgayLoc.Focus();
                }
            }
        }

        #endregion

        private void LoadReportTemplate()
        {
            DataSet d = SysFunc.GetMauBC(drInfo["ma_maubc"].ToString());
            // If the lookup returns no tables, the combo is left as it was.
            if (d.Tables.Count == 0) return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = d.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = (StartupBase.M_LAN == "V") ? "ten_maubc" : "ten_maubc2";
            // Selects the first template by default; the loop then moves to the row whose trimmed
            // file_maubc equals the configuration's value, and with duplicates the last match
            // wins. The loop counts rows in the view but indexes the table's Rows, which line up
            // only while the view has no sort or filter.
            cboChon_mau.SelectedIndex = 0;
            for (int i = 0; i < d.Tables[0].DefaultView.Count; i++)
                if (d.Tables[0].Rows[i]["file_maubc"].ToString().Trim() == drInfo["file_maubc"].ToString())
                    cboChon_mau.SelectedIndex = i;
        }

        /// <summary>
        /// A template change reloads the period chosen in cbbNgayLoc once loading has finished;
        /// before that it reloads the full calendar year of the report date.
        /// </summary>
        private void cboChon_mau_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string mau = "";
            if (cboChon_mau.SelectedItem != null)
                mau = (cboChon_mau.SelectedItem as DataRowView).Row["file_maubc"].ToString();
            // After loading, the period handler rereads the selected template itself, so mau is
            // used only on the first-load path below.
            if (!isFirstLoad)
            {
                cbbNgayLoc_SelectedItemChanged(null, null);
                return;
            }
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, mau);
            // Clearing the flag here lets this path act as the first load.
            this.isFirstLoad = false;
        }
    }
}
