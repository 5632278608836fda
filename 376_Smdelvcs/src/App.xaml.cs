/*
 * On startup the remote system object is initialised, the menu id is taken from the first argument
 * or a fixed default, and the StartUp workflow runs.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;

namespace Smdelvcs
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.03.16";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
