/*
 * Startup handler that connects the remoting client and sets the key from the assembly name if it
 * is blank. It takes the menu id from the first command-line argument, then runs StartUp. Failures
 * in the first two steps are swallowed, so StartUp always runs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using JalroTra;
using static JalroTra.Base;
using SmDefine;
using SmReport;
using SysLib;

namespace ZcCogtxl1
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            }
            catch { }
            try
            {
                if (constant.Key.Length == 0)
                    constant.Key = this.GetType().Assembly.GetName().Name.ToString().Trim();
                // With no arguments the menu id falls back to "10.70.03".
                StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "10.70.03");
            }
            catch { }
            new StartUp().Run();

            // Under a process named ZalnoVel the application keeps running; otherwise it exits
            // once StartUp().Run() returns.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                this.Shutdown(0);
        }
    }
}
