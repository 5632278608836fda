/*
 * Shows a period report that compares a date range with the same range twelve months earlier, for
 * a chosen report template. On load, LoadReportTemplate fills cboChon_mau from the dmmaubc table
 * and preselects the row matching the settings row. The control then fetches the whole calendar
 * year of FrmMain.ngayBaoCao and clears isFirstLoad. Afterwards, changes to the period combo, the
 * template or the code text box all go through cbbNgayLoc_SelectedItemChanged, which turns a
 * period code into start and end dates. Reload_Data calls the procedure, divides the amount
 * columns by the configured unit and hands the result to ShowBaoCao, which binds a sorted copy to
 * the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.Data;
using LorlaNor;
using JalroTra;
using System;
using Infragistics.Windows.Editors;
using SmErrorLib;

namespace CytaVel
{
    public partial class UC_BaoCaoLuuSyvarioTienTe : UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        SqlCommand cmd;
        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }
        public DataSet dsReport = new DataSet();
        bool show_title = false;
        public bool isFirstLoad = true;
        public string Id = "0";
        public UC_BaoCaoLuuSyvarioTienTe(string id, bool flag)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            show_title = flag;
            drInfo = StartUp.GetBusinessCenterInfo(id);
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadReportTemplate();
            // Forces a template to be selected if LoadReportTemplate left none, so mau can be read
            // below.
            if (cboChon_mau.SelectedIndex < 0)
                cboChon_mau.SelectedIndex = 0;
            
            string mau = "";
            if (cboChon_mau.SelectedItem != null) 
                mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
            
            // The first load always covers 1 January to 31 December of the report date's year,
            // whatever period the combo shows.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, mau);
            isFirstLoad = false;
            // Only the label text is switched here; other captions are not changed.
            if (StartupBase.M_LAN != "V") lblChon_mau.Text = "Select";
        }

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string mau)
        {
            dsReport.Tables.Clear();

            cmd = new SqlCommand();
            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            // This runs as a named stored procedure, so parameters bind by name rather than by
            // position.
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = (DateTime)TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = (DateTime)DenNgay_;
            // The comparison range is the same dates one year back. AddMonths clamps the day, so a
            // range ending on February 29 compares against February 28.
            cmd.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = ((DateTime)TuNgay_).AddMonths(-12);
            cmd.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = ((DateTime)DenNgay_).AddMonths(-12);
            // The trimmed code gets a trailing %, so an empty code sends just "%".
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@Mau", SqlDbType.VarChar).Value = mau;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = (DataSet)StartUp.SysObj.ExcuteReader(cmd);
            // The donvitinh setting picks the divisor: "1" gives thousands, "2" gives millions,
            // and any other value leaves amounts unchanged. For example, 2,500,000 with "2"
            // becomes 2.5.
            string dvt = drInfo["donvitinh"].ToString().Trim();
            int donviso = 1;
            if (dvt == "1")
                donviso = 1000;
            if (dvt == "2")
                donviso = 1000000;
            foreach (DataRow row in dsReport.Tables[0].Rows)
            {
                // Cells whose text is empty, including DBNull, are skipped. Other values are
                // parsed with the current culture before being divided.
                if ((row["ky_truoc"].ToString().Trim() != ""))
                    row["ky_truoc"] = decimal.Parse((row["ky_truoc"].ToString())) / donviso;
                if ((row["ky_nay"].ToString().Trim() != ""))
                    row["ky_nay"] = decimal.Parse((row["ky_nay"].ToString())) / donviso;
                if ((row["lk_kt"].ToString().Trim() != ""))
                    row["lk_kt"] = decimal.Parse((row["lk_kt"].ToString())) / donviso;
                if ((row["luy_ke"].ToString().Trim() != ""))
                    row["luy_ke"] = decimal.Parse((row["luy_ke"].ToString())) / donviso;
            }
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            string myBrw = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout flout = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, myBrw, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(flout);

            // The grid gets a copy sorted by stt then ma_so. dsReport keeps the procedure's row
            // order, and the field layout above is built from the original table.
            DataTable dtbl = dsReport.Tables[0].Copy();
            dtbl.DefaultView.Sort = "stt, ma_so";
            GrdBrowse.DataSource = dtbl.DefaultView;
            // StartUp.To_mau runs after the data source is set, so it acts on the bound rows.
            StartUp.To_mau(GrdBrowse);

            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, myBrw);
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Before the first load completes, period changes are ignored.
            if (!isFirstLoad)
            {
                DateTime tu_ngay = new DateTime();
                DateTime den_ngay = new DateTime();
                DateTime ngay_lv = FrmMain.ngayBaoCao;

                // The combo value is a code from 0 to 13. Each case sets an inclusive start and
                // end date based on FrmMain.ngayBaoCao.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0": // Hom nay
                        den_ngay = tu_ngay = FrmMain.ngayBaoCao;
                        break;
                    case "1": // Hôm qua
                        den_ngay = tu_ngay = FrmMain.ngayBaoCao.AddDays(-1);
                        break;
                    case "2": // Tuan nay
                        // tinh ngay cuoi tuan (chu nhat)
                        den_ngay = FrmMain.ngayBaoCao;
                        if (ngay_lv.DayOfWeek == DayOfWeek.Sunday)
                            tu_ngay = den_ngay.AddDays(-6);
                        else
                        {
                            // DayOfWeek counts Sunday as 0, so Sunday is handled separately above
                            // by going back six days. On a Wednesday (3), the start is the date
                            // minus 2, which is Monday, and the end is that Monday plus 6, which
                            // is Sunday.
                            tu_ngay = den_ngay.AddDays(1 - (int)ngay_lv.DayOfWeek);
                            den_ngay = tu_ngay.AddDays(6);
                        }
                        break;
                    case "3": // Tuan truoc
                        den_ngay = FrmMain.ngayBaoCao;
                        if (ngay_lv.DayOfWeek == DayOfWeek.Sunday)
                            tu_ngay = den_ngay.AddDays(-13);
                        else
                            tu_ngay = den_ngay.AddDays(1 - (int)ngay_lv.DayOfWeek - 7);
                        den_ngay = tu_ngay.AddDays(6);
                        break;
                    case "4": // Thang nay
                        tu_ngay = new DateTime(ngay_lv.Year, ngay_lv.Month, 1);
                        // One month after the first day, minus one day, gives the month's last
                        // day, including 28, 29, 30 or 31 day months.
                        den_ngay = tu_ngay.AddMonths(1).AddDays(-1);
                        break;
                    case "5": // Thang truoc
                        // The start is the first day of the current month moved back one month. In
                        // January this gives December of the previous year.
                        tu_ngay = new DateTime(ngay_lv.Year, ngay_lv.Month, 1).AddMonths(-1);
                        den_ngay = tu_ngay.AddMonths(1).AddDays(-1);
                        break;
                    case "6": // quy 1
                        tu_ngay = new DateTime(ngay_lv.Year, 1, 1);
                        // Quarters start on the first of January, April, July or October and end
                        // the day before three months later.
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "7": // quy 2
                        tu_ngay = new DateTime(ngay_lv.Year, 4, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "8": // quy 3
                        tu_ngay = new DateTime(ngay_lv.Year, 7, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "9": // quy 4
                        tu_ngay = new DateTime(ngay_lv.Year, 10, 1);
                        den_ngay = tu_ngay.AddMonths(3).AddDays(-1);
                        break;
                    case "10": // 6 thang dau nam
                        tu_ngay = new DateTime(ngay_lv.Year, 1, 1);
                        den_ngay = tu_ngay.AddMonths(6).AddDays(-1);
                        break;
                    case "11": // 6 thang cuoi nam
                        tu_ngay = new DateTime(ngay_lv.Year, 7, 1);
                        den_ngay = new DateTime(ngay_lv.Year, 12, 31);
                        break;
                    case "12": // Nam nay
                        tu_ngay = new DateTime(ngay_lv.Year, 1, 1);
                        den_ngay = new DateTime(ngay_lv.Year, 12, 31);
                        break;
                    case "13": // Nam truoc
                        tu_ngay = new DateTime(ngay_lv.Year-1, 1, 1);
                        den_ngay = new DateTime(ngay_lv.Year-1, 12, 31);
                        break;
                }
                // Same template fallback as on load. If the template list is empty, mau stays "".
                if (cboChon_mau.SelectedIndex < 0)
                    cboChon_mau.SelectedIndex = 0;
                string mau = "";
                if (cboChon_mau.SelectedItem != null) mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
                
                // The code text box is trimmed before Reload_Data, which trims it again and
                // appends %.
                Reload_Data(tu_ngay, den_ngay, txtMDVCS.Text.Trim(), mau);

            }
        }

        private void txtMDVCS_ValueChanged()
        {
            // A code change reuses the period handler with null arguments, so the current period
            // and template apply and nothing reloads before the first load.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    // Enter on an empty code box moves focus to the period combo.
                    cbbNgayLoc.Focus();
                }
            }
        }

        private void LoadReportTemplate()
        {
            // Reads all template rows for one fixed ma_maubc value, in the table's [order] column
            // order.
            string vstrSql = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0}" +
                                        " WHERE ma_maubc = '{1}'" +
                                        " ORDER BY [order]", ("dmmaubc"), ("Gltcd200"));
            DataSet _ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(vstrSql));
            // If the query returns no table, the combo is left as it was.
            if (_ds.Tables.Count == 0)
                return;
            // Clearing the selection before swapping ItemsSource keeps the old index from carrying
            // over to the new list.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = _ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;

            // Selects the row whose trimmed file_maubc equals the settings row's file_maubc. If
            // several rows match, the last one wins, and if none match, index 0 stays selected.
            for (int i = 0; i < _ds.Tables[0].DefaultView.Count; i++)
                if (_ds.Tables[0].Rows[i]["file_maubc"].ToString().Trim() == drInfo["file_maubc"].ToString())
                    cboChon_mau.SelectedIndex = i;
        }

        /// <summary>
        /// Changing the template reloads the chosen period once loading has finished; before that it
        /// reloads the whole year of the report date and clears isFirstLoad, so later period changes fetch data.
        /// </summary>
        private void cboChon_mau_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The template is read before the branch, but only the first-load path below passes it
            // directly. The other path reads it again inside the period handler.
            string mau = "";
            if (cboChon_mau.SelectedItem != null) mau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
            if (!isFirstLoad)
            {
                cbbNgayLoc_SelectedItemChanged(null, null);
                return;
            }
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, mau);
            isFirstLoad = false;
        }

    }
}
