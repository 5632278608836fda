/*
 * Connects the remote system object at startup and quits silently if none is obtained. It then
 * picks the menu id and runs the StartUp module synchronously, so shutdown happens only after that
 * module returns.
 */
using System;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using System.Linq;

namespace INPXTT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        #region Event
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Everything after this point reads StartupBase.SysObj, so a failed connection ends
            // startup here.
            if (StartupBase.SysObj == null) return;
            // The first command-line argument selects the menu id; without arguments the fixed
            // default id is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "08.60.11";
            new StartUp().Run();
            // Shut down after the module unless hosted by a process named ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        #endregion
        private void Application_DispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
