/*
 * Starts the module by building a one-row filter from the current year and the last-used periods.
 * It reads the closing date into a static field that the period dialog checks later, then opens
 * that dialog with a title taken from the menu command's data. The public static DataRow and
 * DataSets are reachable by other classes.
 */
using System.Data;
using System.Diagnostics;
using DalnoLio;
using System;
using LorlaNor;

namespace Smktr
{
    public class StartUp : StartupBase
    {
        public static DataRow drCommandInfo;
        public static DataSet dsUnPost = null, dsChrErr = null, dsDefaultValueCT = null, dsDefaultValueDM = null;
        public static DataSet dsdongct70 = null;
        public static DataSet dsResult = new DataSet();
        public static DateTime M_NGAY_KS;
        #region "IStartUp"
        public override void Run()
        {
            Namespace = "Smktr";
            Show(Menu_Id);
        }
        #endregion
      
        private void Show(string id)
        {
            
            // SmBackup.exe is synchronised into the current folder before any dialog is built.
            SysObj.SynchroFile(".", "SmBackup.exe");
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            var filterTable = new DataTable("Filter");
            filterTable.Columns.Add("nam", typeof(int));
            filterTable.Columns.Add("ky1", typeof(int));
            filterTable.Columns.Add("ky2", typeof(int));
            int nam = DateTime.Today.Year;
            int ky1, ky2;
            ky1 = ky2 = 0;
            bool ngayKsRead = false;
            // A failed read keeps the values read so far. If M_NGAY_KS fails, no dialog is shown.
            try
            {
                M_NGAY_KS = (DateTime) Sys.Var["M_NGAY_KS"];
                ngayKsRead = true;
                ky1 = Sys.Var.M_THANG1;
                ky2 = Sys.Var.M_THANG2;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                if (!ngayKsRead) return;
            }
            filterTable.Rows.Add(nam, ky1, ky2);
            // The filter row is built first, but without command info no dialog opens, because the
            // title needs its bar columns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            var dialog = new SmbtrLoc
            {
                DataContext = filterTable,
                Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString())
            };
            dialog.ShowDialog();
        }
    }
}
