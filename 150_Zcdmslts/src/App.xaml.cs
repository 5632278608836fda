/*
 * Main connects the shared system object and picks the menu id before running the app; OnStartup
 * then runs StartUp and shuts down when it returns.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Zcdmslts
{
    internal class App : Application
    {
        [STAThreadAttribute]
        private static void Main(string[] agrs)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no arguments, the fixed default id is used.
            StartupBase.Menu_Id = agrs.Count() > 0 ? agrs[0].ToString() : "20.01.30";
            Zcdmslts.App app = new Zcdmslts.App();
            app.Run();
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            StartUp startup = new StartUp();
            startup.Run();
            Shutdown();
        }
    }
}
