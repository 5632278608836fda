/*
 * Starts the tool: it connects the shared system object, takes the menu id from the first
 * command-line argument or a fixed default, reads the current user's row to set the database
 * types, and then runs StartUp.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using LorlaNor;
using JalroTra;
using System.Data.SqlClient;
using SysLib;

namespace SmNamKSKy
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // ' Have parameter: main - menuId or "runas" - menuid?
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.03.03";

            var sqlstr = "Select * from dmnguoidung where ma_nd = @ma_nd";
            SqlCommand cmd = new SqlCommand(sqlstr);
            // A null user id is sent as an empty string, so the query still runs and simply finds
            // no row.
            cmd.Parameters.AddWithValue("@ma_nd", (object)StartupBase.SysObj.GetUserId() ?? string.Empty);
            DataTable dtemp = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            // With no matching row, TypeDb and TypeDb_link keep whatever values they already had.
            if (dtemp.Rows.Count > 0)
            {
                DataRow r = dtemp.Rows[0];
                // Only a value equal to YES after trimming, in any letter case, switches TypeDb to
                // SqlServer; any other value leaves it unchanged.
                if (r["laid"].ToString().Trim().ToUpper().Equals("YES"))
                {
                    StartupBase.TypeDb = StartupBase.TypeOfDb.SqlServer;
                }
                StartupBase.TypeDb_link = FunctionTableDb.GetTypeOfDb(r["mstdm"].ToString().Trim(), r["stek"].ToString().Trim());
            }
            StartUp m = new StartUp();
            m.Run();
        }
    }
}
