/*
 * On startup, connects the shared remoting object, takes the menu id from the first command-line
 * argument or a fixed default, then runs StartUp.
 */
using System;
using System.Windows;
using SmReport;
using JalroTra;
using SysLib;

namespace Glcd1200
{
    public partial class App : Application
    {
        
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartupBase.Menu_Id =System.Linq.Enumerable.Count(e.Args) > 0 ? e.Args[0].ToString() : "02.13.03";

            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
