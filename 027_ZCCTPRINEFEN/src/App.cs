/*
 * At startup, connects the shared StartupBase.SysObj remote object, takes the menu id from the
 * first command-line argument or a fixed default, then runs StartUp.
 */
using Microsoft.Win32;
using DalnoLio;
using System;
using System.Linq;
using System.Windows;

namespace ZCCT_PRINEFEN
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp oStartUp = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.04.40";
            oStartUp.Run();
        }
    }
}
