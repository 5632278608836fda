using System.Data;
using System.Windows;

using DalnoLio;
using SysLib;
using LorlaNor;

namespace ARSD13
{
    /// <summary>
    /// THUC HIEN CAC YEU CAU KHOI TAO TRUOC KHI KHOI DONG CHUONG TRINH
    /// KHONG SUA LAI CODE NAY TRONG BAT KY TRUONG HOP NAO!
    /// </summary>

    class StartUp : StartupBase
    {
        public static string titleWindow = string.Empty;
        public static string Para = " 1=1 ";
        static DataRow commandInfo;
        public override void Run()
        {
            Namespace = "ARSD13";
            commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // Para must be set before StartFrm is constructed, because its constructor reads it to
            // pick the language set.
            Para = commandInfo["parameter"].ToString().Trim();
            // An empty parameter on a "05" menu becomes "MH", which switches the form to the
            // "ARSD13_LocMH" language set.
            if (Para == "" && Menu_Id.StartsWith("05")) Para = "MH";
            StartFrm frm = new StartFrm();
            frm.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
            frm.ShowDialog();
        }
    }

}
