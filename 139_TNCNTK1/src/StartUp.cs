using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using SmReport;

namespace TNCNTK1
{
    /// <summary>
    /// Personal income tax declaration: asks the period (Glthuetk1nALoc), runs the command's
    /// store_proc, shows the declaration lines; F4 writes the HTKK file (Glthuetk1nAF4), F7
    /// prints, Ctrl+R reloads.
    /// </summary>
    public class StartUp : StartupBase
    {
        private static DataSet dsTNCNTK1;
        private static DataRow drCommandInfo;
        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static DataTable dtInfo;
        public static DataTable dtTNCNTK1;
        private static SqlCommand cmdQuery;
        private Glthuetk1nALoc loc;
        private static DataTable dtFilter;

        public static int nLanbosung = 0;
        public static string K_XML = "";
        public static int Nam1, Ky1, Ky2, qui;
        public static string sParam = "";
        public static DateTime M_ngay_ct1, M_ngay_ct2;

        public override void Run()
        {
            Namespace = "TNCNTK1";
            Show(Menu_Id);
        }

        void Show(string id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            sParam = drCommandInfo["parameter"].ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            string ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            string mst = SysObj.GetOption("M_MA_THUE").ToString();

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("bosunglan");
            dtInfo.Columns.Add("M_MST");
            dtInfo.Columns.Add("ky1", typeof(int));
            dtInfo.Columns.Add("ky2", typeof(int));
            dtInfo.Columns.Add("qui", typeof(int));
            dtInfo.Columns.Add("nam", typeof(int));

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("mau_bc", typeof(int));

            int iKy1 = DateTime.Now.Month, iKy2 = DateTime.Now.Month;
            try
            {
                var v1 = SysObj.GetSysVar("M_THANG1");
                var v2 = SysObj.GetSysVar("M_THANG2");
                if (v1 != null && v1.ToString() != "") iKy1 = Convert.ToInt16(v1);
                if (v2 != null && v2.ToString() != "") iKy2 = Convert.ToInt16(v2);
            }
            catch (Exception ex_f)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex_f);
            }
            dtFilter.Rows.Add(iKy1, DateTime.Now.Year, iKy2, 1);

            loc = new Glthuetk1nALoc();
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());
            LorlaNor.SysFunc.LoadIcon(loc);
            if (!loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            GenSql();
            dsTNCNTK1 = SysObj.ExcuteReader(cmdQuery);
            if (dsTNCNTK1 == null || dsTNCNTK1.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }
            dtTNCNTK1 = dsTNCNTK1.Tables[0];
            dtInfo.Rows.Add(new DateTime(Nam1, Ky2, 1), ten_gd, ten_ktt, nLanbosung, mst, Ky1, Ky2, qui, Nam1);

            string templateFields = drCommandInfo[M_LAN == "V" ? "Vbrowse1" : "Ebrowse1"].ToString();
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtTNCNTK1.DefaultView, templateFields);
            oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "tncntk1Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// The command's store_proc with the period as yyyyMMdd dates, the unit, the report form
        /// and the template table named by the command's parameter.
        /// </summary>
        public void GenSql()
        {
            Nam1 = (int)dtFilter.Rows[0]["nam1"];
            Ky1 = (int)dtFilter.Rows[0]["ky1"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"];
            M_ngay_ct1 = new DateTime(Nam1, Ky1, 1);
            M_ngay_ct2 = new DateTime(Nam1, Ky2, DateTime.DaysInMonth(Nam1, Ky2));
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", M_ngay_ct1);
            cmdQuery.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", M_ngay_ct2);
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            cmdQuery.Parameters.Add("@Mau_VND_NT", SqlDbType.VarChar).Value = dtFilter.Rows[0]["mau_bc"].ToString();
            cmdQuery.Parameters.Add("@TableMau", SqlDbType.VarChar).Value = sParam;
        }

        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet results = SysObj.ExcuteReader(cmdQuery);
            if (results == null || results.Tables.Count == 0)
                return;
            dsTNCNTK1 = results;
            dtTNCNTK1 = dsTNCNTK1.Tables[0];
            oBrowse.DataGrid.DataSource = dtTNCNTK1.DefaultView;
            oBrowse.SetActiveRecord();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 frm = new Glthuetk1nAF4();
            frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString().Trim());
            frm.ShowDialog();
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(dtTNCNTK1.DefaultView.ToTable());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "TableTNCNTK1");
            rm.Preview(ds);
        }
    }
}
