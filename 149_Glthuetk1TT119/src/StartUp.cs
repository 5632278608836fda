using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace Glthuetk1TT119
{
    /// <summary>
    /// VAT return (01/GTGT, TT119): the filter Glthuetk1nALoc picks the period range, the command's
    /// store_proc computes the lines, the browse shows them; F3 edits a line (Glthuetk1nAF3) and F4
    /// writes the HTKK XML file (Glthuetk1nAF4). Same shape as 404_Glthuetk1TT119TT's StartUp.
    /// </summary>
    public class StartUp : StartupBase
    {
        private static DataRow drCommandInfo;
        private static DataTable dtFilter;
        private FormBrowse oBrowse;

        public static DataTable dtGlthuetk1tt119;
        public static int nLanbosung = 0;
        public static int M_ROUND = 0;
        public static int M_ROUND_NT = 0;
        public static int Nam1;
        public static int Ky1;
        public static int Nam2;
        public static int Ky2;
        public static string K_XML = "";
        public static string Ip_tien;
        public static string Ip_tien_nt;

        public override void Run()
        {
            StartupBase.Namespace = "Glthuetk1TT119";
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            M_ROUND = Convert.ToInt16(SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(SysObj.GetSysVar("M_ROUND_NT"));
            K_XML = SysObj.GetOption("K_XML").ToString();
            Ip_tien = (String)SysObj.GetOption("M_IP_TIEN");
            Ip_tien_nt = (String)SysObj.GetOption("M_IP_TIEN_NT");

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("nam2", typeof(int));
            dtFilter.Rows.Add(DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Year);

            Glthuetk1nALoc frm = new Glthuetk1nALoc();
            frm.DisplayLanguage = M_LAN;
            frm.DataContext = dtFilter;
            frm.BindingSysObj = SysObj;
            frm.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());
            SysFunc.LoadIcon(frm);
            if (!frm.ShowDialog()) return;

            Ky1 = Convert.ToInt32(dtFilter.Rows[0]["ky1"]);
            Nam1 = Convert.ToInt32(dtFilter.Rows[0]["nam1"]);
            Ky2 = Convert.ToInt32(dtFilter.Rows[0]["ky2"]);
            Nam2 = Convert.ToInt32(dtFilter.Rows[0]["nam2"]);

            SqlCommand cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = frm.txtMaDVCS.Text.Trim();
            if (!string.IsNullOrEmpty(frm.AdvanceFilter) && frm.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = frm.AdvanceFilter;
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (ds == null || ds.Tables.Count == 0) return;
            dtGlthuetk1tt119 = ds.Tables[0];

            string keys = drCommandInfo[M_LAN == "V" ? "Vbrowse1" : "Ebrowse1"].ToString().Split('|')[0];
            oBrowse = new FormBrowse(SysObj, dtGlthuetk1tt119.DefaultView, keys);
            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Glthuetk1TT119Browse";
            oBrowse.ShowDialog();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 frm = new Glthuetk1nAF4();
            frm.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString().Trim());
            frm.ShowDialog();
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            DataRecord dr = oBrowse.ActiveRecord;
            DataTable dataTable = dtGlthuetk1tt119.Clone();
            dataTable.Rows.Add((dr.DataItem as DataRowView).Row.ItemArray);
            Glthuetk1nAF3 frm = new Glthuetk1nAF3();
            frm.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString().Trim());
            frm.DataContext = dataTable;
            if (!frm.ShowDialog()) return;

            UpdateTax(dataTable.Rows[0]);
            (dr.DataItem as DataRowView).Row.ItemArray = dataTable.Rows[0].ItemArray;
        }

        /// <summary>
        /// Writes the edited amounts of one line to Ctthuetk1tt119, keyed by stt and the end period
        /// (Nam2, Ky2), as the sibling returns do for their own tables.
        /// </summary>
        void UpdateTax(DataRow dataRow)
        {
            SqlCommand command = new SqlCommand("UPDATE Ctthuetk1tt119 SET ds = @ds, ds_nt = @ds_nt, thue = @thue, thue_nt = @thue_nt WHERE nam = @nam AND ky = @ky AND stt = @stt");
            command.Parameters.AddWithValue("@ds", dataRow["ds"] is DBNull ? 0 : dataRow["ds"]);
            command.Parameters.AddWithValue("@ds_nt", dataRow["ds_nt"] is DBNull ? 0 : dataRow["ds_nt"]);
            command.Parameters.AddWithValue("@thue", dataRow["thue"] is DBNull ? 0 : dataRow["thue"]);
            command.Parameters.AddWithValue("@thue_nt", dataRow["thue_nt"] is DBNull ? 0 : dataRow["thue_nt"]);
            command.Parameters.AddWithValue("@nam", Nam2);
            command.Parameters.AddWithValue("@ky", Ky2);
            command.Parameters.AddWithValue("@stt", dataRow["stt"]);
            SysObj.ExcuteNonQuery(command);
        }
    }
}
