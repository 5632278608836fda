/*
 * Reads the two-unit option and the menu's command info, loads the first-period date from dmstt,
 * then shows StartFrm modally with its year and title set. M_2DVT_CK and ngayKy1 are static so the
 * form can read them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using LorlaNor;
using JalroTra;
using JalroTra;
using Infragistics.Windows.Editors;

namespace INSD13
{
    class StartUp : StartupBase
    {
        static public string titleWindow = string.Empty;
        static public string preFilter = "1=1 ";
        public static DateTime ngayKy1;
        static public string M_2DVT_CK = "0";
        private static DataRow commandInfo;
        public override void Run()
        {
            StartupBase.Namespace = "INSD13";
            // Trimmed so the form's comparisons against "1" match exactly.
            M_2DVT_CK = (SysObj.GetOption("M_2DVT_CK")).ToString().Trim();
            commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            SqlCommand cmd = new SqlCommand("select * from dmstt");
            // Uses the first row of dmstt; an empty table or an unparsable "ngay_ky1" throws here.
            ngayKy1 = DateTime.Parse(SysObj.ExcuteReader(cmd).Tables[0].Rows[0]["ngay_ky1"].ToString());
            StartFrm InDanhMucVatTuDauKy = new StartFrm();
            InDanhMucVatTuDauKy.txtNam.Value = ngayKy1.Year;
            // The title comes from "bar" or "bar2" by language, passed through SysFunc.Cat_Dau.
            InDanhMucVatTuDauKy.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
            InDanhMucVatTuDauKy.ShowDialog();
            // When running inside ZalnoVel the host stays alive; otherwise the application ends
            // after the dialog closes.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown();
        }
    }
}
