using System.Diagnostics;
using System.Linq;
using System.Windows;

using SysLib;
using sys = JalroTra.StartupBase;

namespace TNCNTK1_TT156
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            #region RemotingObj
            RemotingClient.InitClientRemoteObject(ref sys.SysObj);
            // Only the first argument is read; with none, the fixed default menu code is used.
            sys.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.04.19";
            #endregion
            new StartUp().Run();
            // Only a process not named ZalnoVel shuts down, and only after the screen's Run
            // returns.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) this.Shutdown();
        }
    }
}
