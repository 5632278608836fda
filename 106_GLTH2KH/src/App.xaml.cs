/*
 * Connects the remote system object into StartupBase.SysObj first, takes the menu id from the
 * first command-line argument or the fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using SysLib;
using JalroTra;
using LorlaNor;

namespace GLTH2KH
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.06.30";
            StartupBase st = new StartUp();
            st.Run();
        }
    }
}
