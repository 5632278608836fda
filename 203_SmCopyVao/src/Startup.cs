/*
 * Prepares and runs the copy tool for one menu id. It resets the log file, syncs the archive tool
 * files and loads the command row and system options. It then shows SmCopyVaoLoc modally, deletes
 * the temporary folder and shuts down unless hosted by ZalnoVel. CalSd11 is called by the form
 * after a copy: it runs the ';'-separated procedures of the command row named by Para, passing the
 * closing date.
 */
using System;
using System.Linq;
using System.Windows.Controls;

using LorlaNor;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Data;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Data.SqlClient;
using SmReport;
using System.Windows.Markup;
using Microsoft.Win32;

namespace SmCopyVao
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// These defaults are overwritten from the options in Show.
        /// </summary>
        public static string Ma_nt0 = "VND";
        public static string Language = "V";
        private DataSet dsDmimexct;

        public static DataRow drCommandInfo;

        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private string[] sFieldArrays;

        public static string M_Copy = @"D:\Copy";
        public static DateTime M_ngay_ct0;
        public static string Procedure, Para, logFile;

        public override void Run()
        {
            StartupBase.Namespace = "SmCopyVao";

            Show(StartupBase.Menu_Id);
        }
        /// <summary>
        /// Static, so the value is shared across the process.
        /// </summary>
        static string _ws_Id;
        public static string Ws_Id
        {
            get { return _ws_Id; }
            set { _ws_Id = value; }
        }

        private void Show(string id)
        {
            // The log lives in the user's temp folder and is deleted on every start, so it holds
            // only this run.
            logFile = Path.GetTempPath() + @"\SmCopyVao.log";
            if (File.Exists(logFile)) File.Delete(logFile);
            try
            {
                // Puts the archive tool files next to the program. A failure is logged and startup
                // continues.
                StartupBase.SysObj.SynchroFile(".", "7z.dll");
                StartupBase.SysObj.SynchroFile(".", "7z.exe");
                StartupBase.SysObj.SynchroFile(".", "7-zip.dll");
                StartupBase.SysObj.SynchroFile(".", "rar.exe");
            }
            catch (Exception ex)
            {
                File.AppendAllText(logFile, string.Format("Error on SynchroFile: {0}", ex.Message));
            }

            // This command row supplies store_proc, parameter and the bar/bar2 titles used below.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, id);

            Ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
            Language = StartupBase.SysObj.GetOption("M_LAN").ToString();
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

            // With no command row the tool exits, unless it runs inside a process named ZalnoVel,
            // which is left running.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            // Para names a second command row; CalSd11 reads it later to find the procedures to
            // run.
            Procedure = drCommandInfo["store_proc"].ToString();
            Para = drCommandInfo["parameter"].ToString();
            SmCopyVaoLoc frm = new SmCopyVaoLoc();
            frm.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());

            LorlaNor.SysFunc.LoadIcon(frm);
            frm.BindingSysObj = StartupBase.SysObj;
            frm.SelectedPath = "";
            // Blocks until the form closes. Its result is not used, and the temporary folder is
            // removed either way.
            frm.ShowDialog();

            try
            {
                Directory.Delete(Exec.TempPath, true);
            }
            catch (Exception ex)
            {
                File.AppendAllText(logFile, string.Format("Error on Delete TempPath: {0}", ex.Message));
            }

            // Only a standalone run closes the application; inside ZalnoVel the host keeps
            // running.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();

        }
        public static void CalSd11()
        {
            // This looks up the command row for Para, not for the menu id, and returns if there is
            // none.
            DataRow drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, Para);
            if (drCommandInfo == null) return;
            string sSql = " Select stt_rec,ngay_dn,ngay_ky1,ngay_ks_ky from dmstt";
            SqlCommand oSqlCommand1 = new SqlCommand(sSql);

            DataTable tbl = StartupBase.SysObj.ExcuteReader(oSqlCommand1).Tables[0];
            // The closing date comes from the first dmstt row and is passed to every procedure.
            DateTime ngay_ks_ky = (DateTime)tbl.Rows[0]["ngay_ks_ky"];
            if (string.IsNullOrEmpty(drCommandInfo["store_proc"].ToString().Trim())) return;
            string Procedure;
            // "p1;;p2" runs "Exec p1 '<date>';" and then p2, each with the date formatted as
            // yyyyMMdd; empty entries are skipped.
            string[] stp = drCommandInfo["store_proc"].ToString().Split(';');
            try
            {
                for (int i = 0; i < stp.Length; i++)
                {
                    Procedure = "";
                    if (string.IsNullOrEmpty(stp[i])) continue;
                    Procedure = "Exec " + stp[i] + " '" + string.Format("{0:yyyyMMdd}", ngay_ks_ky) + "';";

                    oSqlCommand1 = new SqlCommand(Procedure);
                    StartupBase.SysObj.ExcuteNonQuery(oSqlCommand1);
                }
            }
            catch (Exception ex)
            {
                File.AppendAllText(logFile, string.Format("Error on CallSd11: {0}", ex.Message));
            }

        }
        /// <summary>
        /// fieldList has the form "name:...;name:...". Only the part before ':' is checked against
        /// the table's columns, and each missing name produces a debug line only.
        /// </summary>
        private void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            DataColumnCollection columns = data.Columns;
            string[] fields = fieldList.Split(";".ToCharArray());
            string[] values;

            foreach (string fieldValue in fields)
            {
                values = fieldValue.Split(":".ToCharArray());
                if (!columns.Contains(values[0]))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", values[0]));
            }
        }
    }
}
