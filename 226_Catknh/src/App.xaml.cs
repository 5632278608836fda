/*
 * Starts the program by connecting the shared remote system object into StartupBase.SysObj, then
 * hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;
using SmErrorLib;
using SysLib;
using JalroTra;
using System.Data.SqlClient;

namespace Catknh
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp newStart = new StartUp();

            // Menu_Id must be set before Run, because Run loads the command info for it; with no
            // arguments a fixed default id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "03.04.15";            
            newStart.Run();
        }
    }
}
