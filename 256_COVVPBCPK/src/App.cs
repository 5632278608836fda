/*
 * Starts the program by setting the menu id, connecting the shared system object remotely and
 * running StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;

namespace COVVPBCPK
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Without arguments a fixed default menu id is used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.81.55";
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            new StartUp().Run();
        }
    }
}
