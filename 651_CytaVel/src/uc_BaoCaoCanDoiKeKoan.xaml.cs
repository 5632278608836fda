/*
 * Shows a report grid filled by the stored procedure named in the business-center row for the
 * given id, with a template picker, a unit-code box and a period filter. The Loaded handler fills
 * the template picker from dmmaubc, then loads the whole calendar year of FrmMain.ngayBaoCao.
 * After that, changes to the period, the unit code or the template all go through the period
 * handler, which computes a date range and calls Reload_Data. Reload_Data runs the procedure,
 * divides the tien and tien0 amounts by the configured unit and calls ShowBaoCao to rebuild the
 * grid. The isFirstLoad flag stops filter events from reloading before the first load has
 * finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Markup;
 
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Helpers;

namespace CytaVel
{
    public partial class UC_BaoCaoCanDoiKeKoan : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Business-center settings row; supplies store_proc, donvitinh, vbrowse1/ebrowse1 and
        /// file_maubc to the methods below.
        /// </summary>
        public DataRow drInfo;
        public DataSet dsReport = new DataSet();
        SqlCommand cmd;
        bool show_title = false;
        /// <summary>
        /// Stays true until the first full-year load finishes; the period handler does nothing
        /// while it is set, so events raised while controls are being filled trigger no reloads.
        /// </summary>
        public bool isFirstLoad = true;
        public string Id = "0";

        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public UC_BaoCaoCanDoiKeKoan(string id, bool flag)
        {
            Id = id;

            isFirstLoad = true;
            InitializeComponent();
            show_title = flag;
            // drInfo must be set here because every later method reads its columns.
            drInfo = StartUp.GetBusinessCenterInfo(id);
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The template list must be filled before mau is read, since mau comes from the
            // selected template row.
            LoadReportTemplate();

            if (cboChon_mau.SelectedIndex < 0)
                cboChon_mau.SelectedIndex = 0;

            string mau = "";
            if (cboChon_mau.SelectedItem != null)
                mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();

            // The first load covers the whole calendar year of FrmMain.ngayBaoCao, whatever the
            // period filter shows.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1),
                                        new DateTime(FrmMain.ngayBaoCao.Year, 12, 31),
                                        txtMDVCS.Text, mau);
            isFirstLoad = false;
            // Any language code other than "V" switches the template label to English.
            if (StartupBase.M_LAN != "V")
                lblChon_mau.Text = "Select";
        }

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string mau)
        {
            dsReport.Tables.Clear();

            cmd = new SqlCommand();
            // The procedure name comes from drInfo; the date arguments below are cast from object,
            // so callers must pass boxed DateTime values or the cast throws InvalidCastException.
            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = (DateTime)TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = (DateTime)DenNgay_;
            // @Ngay_ct3 and @Ngay_ct4 carry the same range shifted back twelve months; AddMonths
            // clamps the day, so a range ending on 29 February ends on 28 February a year earlier.
            cmd.Parameters.Add("@Ngay_ct3", System.Data.SqlDbType.SmallDateTime).Value = ((DateTime)TuNgay_).AddMonths(-12);
            cmd.Parameters.Add("@Ngay_ct4", System.Data.SqlDbType.SmallDateTime).Value = ((DateTime)DenNgay_).AddMonths(-12);
            // The unit code is trimmed and given a trailing %, so an empty box sends just "%".
            cmd.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@Mau", System.Data.SqlDbType.VarChar).Value = mau;
            cmd.Parameters.Add("@User_id", System.Data.SqlDbType.Int).Value = StartUp.M_User_Id;
            // Id is a string here and is converted to int when the command runs, so it must hold a
            // number.
            cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = Id;
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);

            // donvitinh picks the divisor: "1" divides amounts by 1,000, "2" by 1,000,000,
            // anything else leaves them unchanged; for example 2,500,000 with "1" shows as 2,500.
            string don_vi_tinh = drInfo["donvitinh"].ToString().Trim();
            int scale = 1;
            if (don_vi_tinh == "1") scale = 1000;
            if (don_vi_tinh == "2") scale = 1000000;

            // Only tien and tien0 are scaled, in dsReport itself, so ShowBaoCao gets the divided
            // amounts; null values give an empty string and are skipped, while non-numeric text
            // makes decimal.Parse throw.
            foreach (DataRow r in dsReport.Tables[0].Rows)
            {
                if (!string.IsNullOrEmpty(r["tien"].ToString().Trim()))
                    r["tien"] = decimal.Parse(r["tien"].ToString()) / scale;

                if (!string.IsNullOrEmpty(r["tien0"].ToString().Trim()))
                    r["tien0"] = decimal.Parse(r["tien0"].ToString()) / scale;
            }

            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Old layouts are cleared first so repeated reloads do not pile up layouts.
            GrdBrowse.FieldLayouts.Clear();

            // Layout text is vbrowse1 for language "V" and ebrowse1 otherwise; the same text
            // drives both the field layout and the summary fields.
            string Text_Browse = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            Infragistics.Windows.DataPresenter.FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, Text_Browse, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);

            // The grid gets a sorted copy, so dsReport.Tables[0] keeps the procedure's order; the
            // result must contain stt and ma_so columns for the sort to be set.
            DataTable dt = dsReport.Tables[0].Copy();
            dt.DefaultView.Sort = "stt, ma_so";
            GrdBrowse.DataSource = dt.DefaultView;

            StartUp.To_mau(GrdBrowse);
            
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, Text_Browse);
        }
        #region TxtControl
        
        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isFirstLoad)
            {
                // Any filter value not listed in the switch leaves both dates at the DateTime
                // default.
                DateTime TuNgay = new DateTime();
                DateTime DenNgay = new DateTime();
                #region //---Ngay_loc
                DateTime GetDate = new DateTime();
                GetDate = FrmMain.ngayBaoCao;

                // Value must be non-null here, or ToString throws.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0": { TuNgay = DenNgay = GetDate; break; }
                    case "1": { DenNgay = TuNgay = GetDate.AddDays(-1); break; }
                    // Current week, Monday to Sunday: a Wednesday (DayOfWeek 3) gives TuNgay =
                    // date − 2, a Sunday (DayOfWeek 0) gives date − 6, and DenNgay is then TuNgay
                    // + 6.
                    case "2":
                        {
                            DenNgay = GetDate;
                            if (GetDate.DayOfWeek == DayOfWeek.Sunday)
                                TuNgay = DenNgay.AddDays(-6);
                            else
                                TuNgay = DenNgay.AddDays(1 - (int)GetDate.DayOfWeek);
                            DenNgay = TuNgay.AddDays(6);
                            break;
                        }
                    // Previous week: the same Monday calculation moved back seven days, so a
                    // Wednesday gives date − 9 through date − 3.
                    case "3":
                        {
                            DenNgay = GetDate;
                            if (GetDate.DayOfWeek == DayOfWeek.Sunday)
                                TuNgay = DenNgay.AddDays(-13);
                            else
                                TuNgay = DenNgay.AddDays(1 - (int)GetDate.DayOfWeek - 7);
                            DenNgay = TuNgay.AddDays(6);
                            break;
                        }
                    // Current month: the first day, then one month later minus a day gives the
                    // last day, whether 28, 29, 30 or 31.
                    case "4": { TuNgay = new DateTime(GetDate.Year, GetDate.Month, 1); DenNgay = TuNgay.AddMonths(1).AddDays(-1); break; }
                    // Previous month: from any day in March this gives the first through the last
                    // day of February.
                    case "5": { DateTime DayOfM = new DateTime(GetDate.Year, GetDate.Month, 1); TuNgay = DayOfM.AddMonths(-1); DenNgay = TuNgay.AddMonths(1).AddDays(-1); break; }
                    // Cases 6 to 9 are the four quarters of the report year, each three months
                    // from its first day; 10 and 11 are the two halves, 12 the whole year and 13
                    // the whole previous year.
                    case "6": { TuNgay = new DateTime(GetDate.Year, 1, 1); DenNgay = TuNgay.AddMonths(3).AddDays(-1); break; }
                    case "7": { TuNgay = new DateTime(GetDate.Year, 4, 1); DenNgay = TuNgay.AddMonths(3).AddDays(-1); break; }
                    case "8": { TuNgay = new DateTime(GetDate.Year, 7, 1); DenNgay = TuNgay.AddMonths(3).AddDays(-1); break; }
                    case "9": { TuNgay = new DateTime(GetDate.Year, 10, 1); DenNgay = TuNgay.AddMonths(3).AddDays(-1); break; }
                    case "10": { TuNgay = new DateTime(GetDate.Year, 1, 1); DenNgay = TuNgay.AddMonths(6).AddDays(-1); break; }
                    case "11": { TuNgay = new DateTime(GetDate.Year, 7, 1); DenNgay = new DateTime(GetDate.Year, 12, 31); break; }
                    case "12": { TuNgay = new DateTime(GetDate.Year, 1, 1); DenNgay = new DateTime(GetDate.Year, 12, 31); break; }
                    case "13": { TuNgay = new DateTime(GetDate.Year - 1, 1, 1); DenNgay = new DateTime(GetDate.Year - 1, 12, 31); break; }
                }
                #endregion

                // mau is re-read from the template picker on each call, so template, unit-code and
                // period changes all reload with the current template.
                if (cboChon_mau.SelectedIndex < 0)
                    cboChon_mau.SelectedIndex = 0;

                string mau = "";
                if (cboChon_mau.SelectedItem != null)
                    mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();

                Reload_Data(TuNgay, DenNgay, txtMDVCS.Text.Trim(), mau);
            }
        }

        void txtMDVCS_ValueChanged()
        {
            // Passes null sender and args, which the period handler never reads; before the first
            // load finishes it does nothing.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        #endregion

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live key state rather than e.Key; only Enter on an
            // empty unit code moves focus to the period filter, and the key is not marked handled.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbNgayLoc.Focus();
                }
            }
        }


        private void LoadReportTemplate()
        {
            // The table name and template code are fixed values formatted into the query; rows
            // come back sorted by [order].
            string sSQL = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]", "dmmaubc", "GLTCB200");

            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(sSQL));
            // With no result table the picker is left without items, so UserControl_Loaded finds
            // no selection and sends an empty mau.
            if (ds.Tables.Count == 0) return;
            
            // The selection is cleared before ItemsSource is replaced, then index 0 becomes the
            // default.
            cboChon_mau.SelectedIndex = -1;

            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;

            // The selection ends on the last row whose trimmed file_maubc equals drInfo's
            // file_maubc, which is not trimmed; with no match index 0 stays.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                if (ds.Tables[0].Rows[i]["file_maubc"].ToString().Trim() == drInfo["file_maubc"].ToString())
                    cboChon_mau.SelectedIndex = i;
        }

        /// <summary>
        /// Changing the template reloads the chosen period once loading has finished; before that it
        /// reloads the whole calendar year.
        /// </summary>
        private void cboChon_mau_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string mau = "";
            if (cboChon_mau.SelectedItem != null)
                mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
            // mau is used only by the first-load branch; after that the period handler reads the
            // template selection itself.
            if (!isFirstLoad)
            {
                cbbNgayLoc_SelectedItemChanged(null, null);
                return;
            }

            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1),
                                        new DateTime(FrmMain.ngayBaoCao.Year, 12, 31),
                                        txtMDVCS.Text, mau);
            isFirstLoad = false;
        }
    }
}
