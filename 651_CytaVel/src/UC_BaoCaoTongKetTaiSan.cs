/*
 * Loads an end-of-month asset summary from a configured stored procedure and shows it in a grid.
 * UserControl_Loaded queries the last day of the report date's month and sets the month combo to
 * match. Later month picks or unit-code changes go through cbbNgayLoc_SelectedItemChanged, which
 * maps the pick to a month-end date in the report year and calls Reload_Data. Reload_Data replaces
 * dsReport and scales the tien0 and tien amounts by the configured unit. ShowBaoCao then binds a
 * filtered, sorted copy of the first table.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using System;

using Infragistics.Windows.DataPresenter;

namespace CytaVel
{
    public partial class UC_BaoCaoTongKetTaiSan : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Configuration row: store_proc, the vbrowse1/ebrowse1 layout specs, and the donvitinh
        /// code that sets the amount divisor.
        /// </summary>
        public DataRow drInfo;
        private SqlCommand cmd;

        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public DataSet dsReport = new DataSet();
        bool show_title = false;
        /// <summary>
        /// Stays true until the first query in UserControl_Loaded is done, so the month handler
        /// ignores selection events raised before then.
        /// </summary>
        public bool isFirstLoad = true;
        public string Id = "0";
        public UC_BaoCaoTongKetTaiSan(string id, bool flag)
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
            DateTime Ngay_Cuoi_Thang;
            // Month end is found as the first of the month, plus one month, less one day: a report
            // date of 15 Feb 2024 gives 29 Feb 2024.
            Ngay_Cuoi_Thang = new DateTime(FrmMain.ngayBaoCao.Year, FrmMain.ngayBaoCao.Month, 1);
            Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddMonths(1);
            Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
            Reload_Data(Ngay_Cuoi_Thang, txtMDVCS.Text);
            // The index is the month minus one, so February selects index 1. isFirstLoad is still
            // true here, so a selection event raised by this assignment returns without a second
            // query.
            cbbNgayLoc.SelectedIndex = Ngay_Cuoi_Thang.Month - 1;
            isFirstLoad = false;
        }

        public void Reload_Data(DateTime Ngay_Cuoi_Thang, string ma_dvcs)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();

            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            // Runs as a stored procedure call with named parameters, so the procedure's parameter
            // names have to match these.
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = Ngay_Cuoi_Thang;
            // A % is appended to the trimmed unit code: "A1" is sent as "A1%" and an empty code as
            // "%".
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);

            string donVi = drInfo["donvitinh"].ToString().Trim();
            // The divisor comes from donvitinh: "1" gives 1,000, "2" gives 1,000,000 and anything
            // else 1. For example, tien of 2,500,000 with "1" becomes 2,500.
            int giaTriChia = 1;
            if (donVi == "1") giaTriChia = 1000;
            if (donVi == "2") giaTriChia = 1000000;
            // Amounts are divided in place in dsReport's first table before ShowBaoCao binds it.
            // Blank cells are skipped, and a non-blank value that decimal.Parse cannot read
            // throws.
            foreach (DataRow dr in dsReport.Tables[0].Rows)
            {
                if (!String.IsNullOrEmpty(dr["tien0"].ToString().Trim())) dr["tien0"] = decimal.Parse(dr["tien0"].ToString()) / giaTriChia;
                if (!String.IsNullOrEmpty(dr["tien"].ToString().Trim())) dr["tien"] = decimal.Parse(dr["tien"].ToString()) / giaTriChia;
            }
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            var js = JalroTra.StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout fl1 = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowse, js, dsReport.Tables[0]);
            this.GrdBrowse.FieldLayouts.Add(fl1);

            // Binding a copy keeps the filter and sort off dsReport's own table view. Only rows
            // with in_ck = 1 are shown, ordered by stt and then ma_so.
            DataTable newData = dsReport.Tables[0].Copy();
            newData.DefaultView.RowFilter = "in_ck = 1";
            // Sort dữ liệu
            newData.DefaultView.Sort = "stt, ma_so";
            GrdBrowse.DataSource = newData.DefaultView;
            StartUp.To_mau(GrdBrowse);
            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowse, js);
        }

        /// <summary>
        /// Reruns the month handler so a new unit code is queried for the selected month.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter on an empty unit code moves focus to the grid and runs no query.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    this.GrdBrowse.Focus();
                }
            }
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isFirstLoad)
            {
                DateTime Ngay_Cuoi_Thang = new DateTime();
                DateTime baocao_ = new DateTime();
                baocao_ = FrmMain.ngayBaoCao;
                // Each value n from "0" to "10" gives the day before the first of month n + 2,
                // which is the last day of month n + 1, and "11" gives 31 December, all in the
                // report date's year. For example, "1" gives 1 March less a day, so 28 or 29
                // February. A value not listed leaves the date at DateTime's default.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 2, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "1":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 3, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "2":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 4, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "3":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 5, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "4":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 6, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "5":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 7, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "6":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 8, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "7":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 9, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "8":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 10, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "9":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 11, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "10":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 12, 1);
                        Ngay_Cuoi_Thang = Ngay_Cuoi_Thang.AddDays(-1);
                        break;
                    case "11":
                        Ngay_Cuoi_Thang = new DateTime(baocao_.Year, 12, 31);
                        break;
                }
                // Passes the trimmed unit code; Reload_Data trims it again before appending %.
                Reload_Data(Ngay_Cuoi_Thang, txtMDVCS.Text.Trim());
            }

        }
    }
}
