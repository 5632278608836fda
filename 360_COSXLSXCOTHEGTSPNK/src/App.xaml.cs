/*
 * Starts the application: connects the shared system object through remoting, picks a menu id,
 * then hands control to StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace COSXLSX.COTHE_GTSP_NK
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // The first command-line argument, when present, replaces the default menu id
            // "12.04.12".
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "12.04.12";
            StartUp startUp = new StartUp();
            startUp.Run();

        }
    }
}
