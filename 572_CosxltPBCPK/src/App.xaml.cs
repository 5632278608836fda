/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or a fixed default, then runs StartUp, which reads both.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;

namespace Cosxlt.PBCPK
{
    public partial class App : Application
    {
        // ReSharper disable once UnusedParameter.Local
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj); ;
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "11.01.05";
            StartUp startup = new StartUp();
            startup.Run();
        }
    }
}
