/*
 * Connects the remote client into the shared StartupBase.SysObj, takes the menu id from the first
 * command-line argument (default "12.16.05"), then runs the StartUp catalog screen.
 */
using System;
using System.Linq;
using System.Windows;
using SmErrorLib;

namespace COSXLSX.COLOAIYT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
           
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            StartUp oStartUp = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.16.05";
            oStartUp.Run();
        }
    }
}
