/*
 * Entry logic for the copy tool: Run records the namespace and calls Show with the menu id set at
 * startup. Show syncs the archiver files, loads the menu command row and the system options into
 * static fields shared with Exec, then opens the ElneRixLoc dialog.
 */
using System;
using System.Diagnostics;
using System.Windows.Documents;
using System.IO;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace ElneRix
{
    public class StartUp : JalroTra.StartupBase
    {
        public static string Ma_nt0 = "VND", Language = "V", M_Copy = @"D:\Copy";
        DataSet dsDmimexct;
        public static DataRow drCommandInfo;
        LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        string[] sFieldArrays;
        public static DateTime M_ngay_ct0;
        public static string Procedure;
        public static string logFile;
        /// <summary>
        /// Namespace must be set before Show, which loads the form for this menu.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "ElneRix";
            Show(JalroTra.StartupBase.Menu_Id);
        }
        static string _ws_id;
        public static string Ws_Id
        {
            get { return _ws_id; }
            set { _ws_id = value; }
        }
        void Show(string id)
        {
            // Brings the 7-Zip and rar binaries into the application folder; Exec.Compress runs
            // rar.exe from there.
            JalroTra.StartupBase.SysObj.SynchroFile(".", "7z.dll");
            JalroTra.StartupBase.SysObj.SynchroFile(".", "7z.exe");
            JalroTra.StartupBase.SysObj.SynchroFile(".", "7-zip.dll");
            JalroTra.StartupBase.SysObj.SynchroFile(".", "rar.exe");

            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, id);

            Ma_nt0 = (string)JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0");
            Language = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString();
            M_ngay_ct0 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_Copy = (string)JalroTra.StartupBase.SysObj.GetOption("M_Copy");

            // Without command info there is nothing to run, so the app closes itself, except when
            // hosted by the ZalnoVel process, which is left running.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            else
            {
                // The menu command's "store_proc" column names the procedure that
                // Exec.CopyOneByOne runs.
                Procedure = drCommandInfo["store_proc"].ToString();
                logFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ElneRix.log");
                // The log is cleared on every start, so it only holds errors from this run.
                if (File.Exists(logFile)) File.Delete(logFile);
                ElneRixLoc f = new ElneRixLoc();
                string dvcs = JalroTra.StartupBase.SysObj.GetSysVar("M_MA_DVCS").ToString().Trim();

                // The dialog title is taken from "bar" when the language is "V", otherwise from
                // "bar2".
                f.Title = LorlaNor.SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
                LorlaNor.SysFunc.LoadIcon(f);
                f.BindingSysObj = (JalroTra.StartupBase.SysObj);
                // The default archive name is the unit code, the year, then the month and day
                // padded to two digits: code "X1" with month 7 and day 4 gives "X1" + year +
                // "0704.rar" under M_Copy.
                f.SelectedPath = M_Copy + @"\" + string.Format("{3}{0}{1}{2}.rar", DateTime.Today.Year, DateTime.Today.Month.ToString().PadLeft(2, '0'), DateTime.Today.Day.ToString().PadLeft(2, '0'), dvcs);
                // Closing the dialog without confirming ends the app, again except under
                // ZalnoVel.
                if (!f.ShowDialog()) if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Takes a list like "a:x;b:y" and writes a debug line for each left-hand name that is not
        /// a column. A null or column-less table or an empty list does nothing.
        /// </summary>
        private void Verify(DataTable data, string fieldList)
        {
            if ((data == null) || (data.Columns.Count == 0))
                return;
            if ((fieldList == null) || (fieldList.Length == 0))
                return;

            DataColumnCollection Columns = data.Columns;
            string[] paired = fieldList.Split(";".ToCharArray());
            foreach (string item in paired)
            {
                string[] pair = item.Split(":".ToCharArray());
                if (!Columns.Contains(pair[0]))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", pair[0]));
            }
        }
    }
}
