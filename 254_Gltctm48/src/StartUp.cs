using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;

namespace Gltctm48
{
    /// <summary>
    /// The notes to the financial statements (QĐ48), after the family's Gltctm15 StartUp: the
    /// filter window gives the period, unit and report form; the menu command's store_proc
    /// returns one table per page (named by its "page" column, P01..P08), shown in Gltctm48X,
    /// which prints through Gltctm48In.
    /// </summary>
    public class StartUp : StartupBase
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

        private const int RF_PROCESSWAITINGSHOW = 0xA126;
        private const int RF_PROCESSWAITING = 0xA125;

        static DataSet dsGltctm48;
        static SqlCommand cmdQuery;
        public static DataRow drCommandInfo;
        public static DataTable dtInfo;
        public static DateTime _ngay_ct1;
        public static DateTime _ngay_ct2;
        public static string M_ma_nt0 = "VND", sIp_tien, sIp_tien_nt, sIp_sl;
        public static string M_BRW_MAXIMIZE = "0";
        public static Gltctm48Loc loc;
        public static Gltctm48X view;
        public static XamDataGrid[] dgw;
        public static int mau_bc = 0;
        public static string Kieu_In = "2";
        public static string host_name = Environment.MachineName;

        static StartUp()
        {
            try
            {
                sIp_sl = (string)StartupBase.SysObj.GetOption("M_IP_SL");
                // ";#" gives the money formats a second section, used for negative numbers.
                sIp_tien = (string)StartupBase.SysObj.GetOption("M_IP_TIEN") + ";#";
                sIp_tien_nt = (string)StartupBase.SysObj.GetOption("M_IP_TIEN_NT") + ";#";
            }
            catch (Exception)
            {
            }
        }

        public override void Run()
        {
            StartupBase.Namespace = "Gltctm48";
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            M_BRW_MAXIMIZE = SysObj.GetOption("M_BRW_MAXIMIZE").ToString().Trim();
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("so_trang", typeof(int));
            dtInfo.Columns.Add("ngay_gio_in");
            dtInfo.Columns.Add("kieu_in", typeof(int));

            loc = new Gltctm48Loc();
            loc.DisplayLanguage = M_LAN;
            loc.BindingSysObj = SysObj;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());
            SysFunc.LoadIcon(loc);
            if (!loc.ShowDialog()) return;

            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            mau_bc = Convert.ToInt32(loc.M_MAU_BC_NT);

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            // The unit is matched as a prefix, so an empty unit selects every unit.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim() + "%";

            dtInfo.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, SysObj.GetOption("M_TEN_GD").ToString(), SysObj.GetOption("M_TEN_KTT").ToString(), 2 });

            view = new Gltctm48X();
            SysFunc.LoadIcon(view);
            view.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());
            if (M_BRW_MAXIMIZE == "1") view.WindowState = WindowState.Maximized;

            // Queued before ShowDialog, so the window shows first and the data follows.
            view.Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMessage(SysObj.HandleWaiting, RF_PROCESSWAITINGSHOW, IntPtr.Zero, new IntPtr(25 + 24));
                dsGltctm48 = SysObj.ExcuteReader(cmdQuery);
                if (dsGltctm48 != null)
                {
                    string name;
                    // Each table is named after the "page" of its first row (P01..P08), the names
                    // Gltctm48X binds its tabs to.
                    foreach (DataTable dataTable in dsGltctm48.Tables)
                        if (dataTable.Rows.Count > 0 && dataTable.Columns.Contains("page") && (name = dataTable.Rows[0]["page"].ToString().Trim()) != "")
                            dataTable.TableName = name;
                    view.DataSource = dsGltctm48;
                }
                SendMessage(SysObj.HandleWaiting, RF_PROCESSWAITING, IntPtr.Zero, new IntPtr(25 + 24));
                view.Activate();
            }), DispatcherPriority.Background);

            view.ShowDialog();
        }

        /// <summary>
        /// Adds an _html twin of each known text column (or overwrites it), where leading spaces
        /// become &amp;nbsp; so the print keeps the indentation.
        /// </summary>
        public static void AddHtmlField(DataSet ds)
        {
            if (ds == null) return;
            foreach (DataTable dt in ds.Tables)
                foreach (string column in new[] { "chi_tieu", "chi_tieu2", "noi_dung", "noi_dung2" })
                {
                    if (!dt.Columns.Contains(column)) continue;
                    if (!dt.Columns.Contains(column + "_html")) dt.Columns.Add(column + "_html");
                    foreach (DataRow r in dt.Rows)
                        r[column + "_html"] = AddHtmlChar(r[column].ToString());
                }
        }

        public static string AddHtmlChar(string chi_tieu)
        {
            if (string.IsNullOrEmpty(chi_tieu)) return chi_tieu;
            int n = 0;
            while (n < chi_tieu.Length && (chi_tieu[n] == ' ' || chi_tieu[n] == (char)160)) n++;
            return string.Concat(Enumerable.Repeat("&nbsp;", n)) + chi_tieu.Substring(n);
        }

        public static CultureInfo enusCulture = new CultureInfo("en-US");
    }
}
