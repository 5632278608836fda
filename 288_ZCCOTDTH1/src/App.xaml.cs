/*
 * Application startup sets up the shared remote client object, chooses a menu id from the command
 * line, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace ZCCOTDTH1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // Only the first argument is used; with no arguments the menu id falls back to
            // "10.05.05".
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.05.05";
            StartUp StdUpX = new StartUp();
            StdUpX.Run();
        }
    }

}
