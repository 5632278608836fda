/*
 * Looks up the menu command, keeps its parameter in doi_tuong (read by FrameVT), runs the
 * command's stored procedure into the static ds, then shows the main window modally. If the
 * command is not found, nothing opens.
 */
namespace SmBcNhanh
{
    using System;
    using DalnoLio;
    using System.Data;
    using LorlaNor;
    using SmErrorLib;
    using System.Windows.Controls;

    public class StartUp : StartupBase
    {
        public static string doi_tuong = "";
        public static DataSet ds = null;
        public static DataRow commandInfo;
        public override void Run()
        {
            Namespace = "SmBcNhanh";
            commandInfo = SysFunc.GetCommandInfo(Menu_Id);
            if (commandInfo == null) return;

            doi_tuong = commandInfo["parameter"].ToString().Trim();
            // Quotes are doubled in the parameter and the user name, and a null user becomes
            // empty. The procedure name is inserted as it is.
            string sql = string.Format("EXEC {0} '{1}', '{2}'", commandInfo["store_proc"].ToString().Trim(), doi_tuong.Replace("'", "''"), (Sys.User.M_User_Name ?? "").Replace("'", "''"));
            ds = Sql.ExcuteReader(sql);

            var f = new Components.FrmMain();
            f.Title = SysFunc.Cat_Dau(commandInfo[IsVie ? "bar" : "bar2"].ToString());
            f.ShowDialog();
        }
    }
}
