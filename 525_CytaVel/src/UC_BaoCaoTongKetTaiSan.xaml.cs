/*
 * Shows a month-end report in GrdBrowse for a unit code typed in txtMDVCS and a month picked in
 * cbbNgayLoc. On load it takes the last day of the month of FrmMain.ngayBaoCao and runs the stored
 * procedure named in the report's info row. It then scales the money columns and lays out the
 * grid. Changing the month or the unit code runs Reload_Data again for the chosen month of that
 * same year. All fields are static, so every instance shares the data set, the info row and the
 * first-load flag.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using JalroTra;
using Infragistics.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoTongKetTaiSan.xaml
    /// </summary>

    public partial class UC_BaoCaoTongKetTaiSan : System.Windows.Controls.UserControl
    {
        public static DataSet dsReport = new DataSet();    // Ket_qua select data
        public static DataRow drInfo;
        private static SqlCommand cmd;
        private static bool show_title = false;
        public static bool isFirstLoad = true;

        public UC_BaoCaoTongKetTaiSan(string ma_bao_cao, bool flag)
        {
            // Reset here because the flag is static and an earlier instance will have left it
            // false; it holds off reloads from cbbNgayLoc until UserControl_Loaded finishes.
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(ma_bao_cao);
            show_title = flag;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtMDVCS.Text = StartUp.M_MA_DVCS_;
            DateTime Ngay_Cuoi_Thang;            
            // The first of the report month, plus one month, minus one day gives that month's last
            // day: a report day in a 30-day month yields day 30.
            DateTime Ngay_Cuoi_Thang_Truoc = new DateTime(FrmMain.ngayBaoCao.Year, FrmMain.ngayBaoCao.Month,1);
            Ngay_Cuoi_Thang_Truoc = Ngay_Cuoi_Thang_Truoc.AddMonths(1);
            Ngay_Cuoi_Thang = Ngay_Cuoi_Thang_Truoc.AddDays(-1);
            Reload_Data(Ngay_Cuoi_Thang, txtMDVCS.Text);
            // Index 0 is January. Setting it while isFirstLoad is still true keeps the change
            // handler from querying a second time.
            cbbNgayLoc.SelectedIndex = Ngay_Cuoi_Thang.Month - 1;
            isFirstLoad = false;
        }
                
        public void Reload_Data(DateTime Ngay_Cuoi_Thang, string ma_dvcs)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = Ngay_Cuoi_Thang;
            // The trimmed unit code gets a trailing %, so an empty box sends just %.
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);
            //chia tien lai don vi
            string dvt = drInfo["donvitinh"].ToString().Trim();
            int dvt_i = 1;
            // A donvitinh of "1" divides money by 1000 and "2" divides it by 1000000; any other
            // value keeps the amounts. For example, tien 2500000 with "1" becomes 2500.
            if (dvt == "1") dvt_i = 1000;
            if (dvt == "2") dvt_i = 1000000;

            foreach (DataRow r in dsReport.Tables[0].Rows)
            {
                // Blank cells are skipped; any other value must parse as a decimal or Parse
                // throws.
                if (!string.IsNullOrEmpty(r["tien0"].ToString().Trim())) r["tien0"] = decimal.Parse(r["tien0"].ToString()) / dvt_i;
                if (!string.IsNullOrEmpty(r["tien"].ToString().Trim())) r["tien"] = decimal.Parse(r["tien"].ToString()) / dvt_i;
            }
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            // The layout spec comes from vbrowse1 when M_LAN is "V" and from ebrowse1 otherwise,
            // and the same spec is reused for the sum fields below.
            String vsf = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout fL = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse,vsf, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fL);
            // Filter and sort are set on a copy's default view, so dsReport.Tables[0] keeps every
            // row in its original order; only rows with in_ck = 1 show, ordered by stt then ma_so.
            DataTable dt = dsReport.Tables[0].Copy();
            dt.DefaultView.RowFilter = "in_ck = 1";
            dt.DefaultView.Sort = "stt, ma_so";
            GrdBrowse.DataSource = dt.DefaultView;
            StartUp.To_mau(GrdBrowse);
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse,vsf);
        }

        private void txtMDVCS_ValueChanged()
        {
            // Reuses the month handler with null arguments, which it ignores, so a unit change
            // reloads only after the first load.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return on an empty unit box moves focus to the grid; otherwise the key is
            // left alone.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (String.IsNullOrEmpty(txtMDVCS.Text))
                {
                    GrdBrowse.Focus();
                }
            }
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isFirstLoad)
            {
                DateTime Ngay_Cuoi_Thang = new DateTime();
                DateTime Ngay_Cuoi_Thang_Truoc = new DateTime();
                Ngay_Cuoi_Thang_Truoc = FrmMain.ngayBaoCao;

                String Chon_Item = cbbNgayLoc.Value.ToString().Trim();
                // Values "0" to "11" pick the last day of months one to twelve of ngayBaoCao's
                // year, taken as the first of the next month minus a day, so "1" gives the last
                // day of February, 28 or 29 by year. December uses the 31st directly because no
                // month 13 exists. Any other value leaves the default DateTime and still reloads.
                switch (Chon_Item)
                {
                    case "0":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 2, 1).AddDays(-1);
                        break;
                    case "1":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 3, 1).AddDays(-1);
                        break;
                    case "2":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 4, 1).AddDays(-1);
                        break;
                    case "3":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 5, 1).AddDays(-1);
                        break;
                    case "4":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 6, 1).AddDays(-1);
                        break;
                    case "5":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 7, 1).AddDays(-1);
                        break;
                    case "6":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 8, 1).AddDays(-1);
                        break;
                    case "7":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 9, 1).AddDays(-1);
                        break;
                    case "8":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 10, 1).AddDays(-1);
                        break;
                    case "9":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 11, 1).AddDays(-1);
                        break;
                    case "10":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 12, 1).AddDays(-1);
                        break;
                    case "11":
                        Ngay_Cuoi_Thang = new DateTime(Ngay_Cuoi_Thang_Truoc.Year, 12, 31);
                        break;                    
                }
                Reload_Data(Ngay_Cuoi_Thang, txtMDVCS.Text.Trim());
            }
        }
    }
}
