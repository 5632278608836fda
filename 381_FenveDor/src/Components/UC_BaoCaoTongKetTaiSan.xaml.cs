/*
 * Loads a month-end report grid for one month of the year of DkLoc.Ngay_bc and the unit code in
 * txtMDVCS. On load the month list is set to the report date's month, and choosing a month turns
 * it into that month's last day and calls Reload_Data. Reload_Data runs the stored procedure named
 * in drInfo and divides the tien0 and tien amounts by 1, 1,000 or 1,000,000 according to the
 * donvitinh setting. ShowBaoCao then binds the first table, showing only rows with in_ck = 1,
 * sorted by stt and ma_so. Changing the unit code reruns the month handler.
 */
using DalnoLio;
using LorlaNor;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenveDor.Components
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoTongKetTaiSan.xaml
    /// </summary>
    public partial class UC_BaoCaoTongKetTaiSan : UserControl, IBusinessCenter
    {
        public bool IsDashboard { get; set; }
        public DataRow drInfo;

        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }
        public ReportTypes ReportType => ReportTypes.Data;
        public DataSet dsReport = new DataSet();
        public string Id = "0";

        SqlCommand cmd;

        public UC_BaoCaoTongKetTaiSan(string id)
        {
            Id = id;
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this)) { return; }
            drInfo = Func.GetBusinessCenterInfo(id);
            Ma_dvcs = DkLoc.M_Ma_dvcs;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Ngay_Cuoi_Thang is always in the same month as Ngay_bc, so the index is that
                // month minus one: a May report date selects index 4.
                var Ngay_Cuoi_Thang = new DateTime(DkLoc.Ngay_bc.Year, DkLoc.Ngay_bc.Month, 1).AddMonths(1).AddDays(-1);
                var month = Ngay_Cuoi_Thang.Month - 1;
                cbbNgayLoc.SelectedIndex = month;

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void Reload_Data(DateTime Ngay_Cuoi_Thang, string ma_dvcs)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();

            // The command built above is discarded; this one names the procedure directly and
            // binds its arguments by parameter name.
            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = Ngay_Cuoi_Thang;
            // A % is appended to the trimmed unit code, so "A1" is sent as "A1%".
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = Sql.ExcuteReader(cmd);

            string donvitinh = drInfo["donvitinh"].ToString().Trim();
            // Any donvitinh other than "1" or "2" keeps the ratio at 1, leaving amounts unchanged.
            int ratio = 1;
            if (donvitinh == "1") ratio = 1000;
            if (donvitinh == "2")
                ratio = 1000000;

            // Scaling happens before ShowBaoCao so the grid shows divided values: with ratio 1000,
            // a tien of 2,500,000 becomes 2,500.
            foreach (DataRow dr in dsReport.Tables[0].Rows)
            {
                // Empty cells, including DBNull whose text is empty, are skipped; a non-empty cell
                // must parse as a decimal in the current culture.
                if (!string.IsNullOrEmpty(dr["tien0"].ToString().Trim()))
                    dr["tien0"] = decimal.Parse(dr["tien0"].ToString()) / ratio;
                if (!string.IsNullOrEmpty(dr["tien"].ToString().Trim()))
                    dr["tien"] = decimal.Parse(dr["tien"].ToString()) / ratio;
            }

            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {

            GrdBrowse.FieldLayouts.Clear();
            string s_xml = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            var f = SysFunc.CreateFieldLayout(GrdBrowse, s_xml, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(f);

            DataTable dt = dsReport.Tables[0];
            // Rows without in_ck = 1 stay in dsReport but are hidden from the grid.
            dt.DefaultView.RowFilter = "in_ck = 1";
            dt.DefaultView.Sort = "stt, ma_so";
            GrdBrowse.DataSource = dt.DefaultView;
            Func.To_mau(GrdBrowse);
            SysFunc.CreateSumFieldList(GrdBrowse, s_xml);
            
            Update(IsDashboard);
        }

        private void txtMDVCS_ValueChanged()
        {
            // The handler reads only cbbNgayLoc, so null sender and event arguments are accepted.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter on an empty box moves focus to the grid.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text)) GrdBrowse.Focus();
            }
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (cbbNgayLoc.SelectedIndex < 0) return;

            DateTime lastOfMonth = default(DateTime);
            var now = DkLoc.Ngay_bc; ;

            // Value k stands for month k+1: its last day is the first of the following month minus
            // one day, so "1" yields February 28 or 29 as the year dictates.
            switch (cbbNgayLoc.Value.ToString().Trim())
            {
                case "0":
                    lastOfMonth = new DateTime(now.Year, 2, 1).AddDays(-1);
                    break;
                case "1":
                    lastOfMonth = new DateTime(now.Year, 3, 1).AddDays(-1);
                    break;
                case "2":
                    lastOfMonth = new DateTime(now.Year, 4, 1).AddDays(-1);
                    break;
                case "3":
                    lastOfMonth = new DateTime(now.Year, 5, 1).AddDays(-1);
                    break;
                case "4":
                    lastOfMonth = new DateTime(now.Year, 6, 1).AddDays(-1);
                    break;
                case "5":
                    lastOfMonth = new DateTime(now.Year, 7, 1).AddDays(-1);
                    break;
                case "6":
                    lastOfMonth = new DateTime(now.Year, 8, 1).AddDays(-1);
                    break;
                case "7":
                    lastOfMonth = new DateTime(now.Year, 9, 1).AddDays(-1);
                    break;
                case "8":
                    lastOfMonth = new DateTime(now.Year, 10, 1).AddDays(-1);
                    break;
                case "9":
                    lastOfMonth = new DateTime(now.Year, 11, 1).AddDays(-1);
                    break;
                case "10":
                    lastOfMonth = new DateTime(now.Year, 12, 1).AddDays(-1);
                    break;
                case "11":
                    // December is set directly, since there is no thirteenth month whose first day
                    // could be stepped back from.
                    lastOfMonth = new DateTime(now.Year, 12, 31);
                    break;
            }
            
            // A value not listed above leaves lastOfMonth at default(DateTime).
            Reload_Data(lastOfMonth, txtMDVCS.Text.Trim());
        }

        public void Update(bool isframe)
        {
            if (GrdBrowse.FieldLayouts.Count == 0) return;
            // Every field of the first layout may be pinned to the near edge by the user but
            // starts out scrollable.
            foreach (var f in GrdBrowse.FieldLayouts[0].Fields)
            {
                f.Settings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Near;
                f.FixedLocation = Infragistics.Windows.DataPresenter.FixedFieldLocation.Scrollable;
            }
        }
    }
}
