/*
 * Connects the shared StartupBase.SysObj through remoting, chooses the menu id, then runs the
 * StartUp form synchronously before deciding on shutdown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using JalroTra;
using SmErrorLib;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SysLib;

namespace Gltcb
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument becomes the menu id; with no arguments the fixed
            // default string is used instead.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.05";
            new StartUp().Run();

            // The process shuts down here only when it is not hosted by ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Shutdown(0);
        }
    }
}
