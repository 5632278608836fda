using System;
using System.Linq;
using System.Windows;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JalroTra;
using SysLib;
using System.Diagnostics;


namespace CAKU41T
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Must come first: later steps use StartupBase.SysObj.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // The first command-line argument is the menu id; "02.05.23" is used when there is
            // none.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.05.23";

            StartUp s = new StartUp();
            s.Run();

            // When running inside ZalnoVel, the host process is left running.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
    }
}
