/*
 * Runs the flow for one menu id. It calls SynchroFile for SmBackup.exe, loads the command row and
 * options, and shows the SmbtrLoc confirmation. On OK it opens FrmWaiting, whose thread does the
 * work and shuts the application down.
 */
using JalroTra;
using LorlaNor;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace Smbtr
{
    public class StartUp : StartupBase
    {
        static public string Ma_nt0 = "VND", Language = "V";
        DataSet dsSmbtr;
        /// <summary>
        /// Static so FrmWaiting can read its "store_proc" column.
        /// </summary>
        static public DataRow drCommandInfo;
        SqlCommand cmdQuery;


        string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;

        public override void Run()
        {
            StartupBase.Namespace = "Smbtr";
            Show(JalroTra.StartupBase.Menu_Id);
        }

        private void Show(string id)
        {
            // Runs before the dialog because pressing OK there may start SmBackup.exe.
            StartupBase.SysObj.SynchroFile(".", "SmBackup.exe");
            drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            Ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
            Language = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // A missing or empty command row returns without any window, and App.cs then decides
            // whether to shut down.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0 )
                return;
            SmbtrLoc frmsmbtrLoc = new SmbtrLoc();
            frmsmbtrLoc.DisplayLanguage = Language;
            frmsmbtrLoc.BindingSysObj = StartupBase.SysObj;
            // The title follows StartupBase.M_LAN, while the form's DisplayLanguage uses the M_LAN
            // option read just above.
            frmsmbtrLoc.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            SysFunc.LoadIcon(frmsmbtrLoc);
            if (frmsmbtrLoc.ShowDialog())
            {
                FrmWaiting frmWaiting = new FrmWaiting();
                frmWaiting.ShowDialog();
            }
            else
            {
                // A cancelled run ends the application unless it is hosted in ZalnoVel.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown(0);
            }
        }
    }
}
