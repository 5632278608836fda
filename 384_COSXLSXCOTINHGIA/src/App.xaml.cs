/*
 * Starts the program by connecting the shared system object, choosing the menu id from the first
 * command-line argument or a fixed default, then handing control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;

namespace COSXLSX.COTINH_GIA
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            // Menu_Id must be set before Run, because Run looks up the command info for it.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.12.04";
            StartUp oStartUp = new StartUp();
            oStartUp.Run();
        }
    }
}
