/*
 * Startup: attaches the shared remote system object, takes the menu id from the first command-line
 * argument or a fixed default, runs StartUp, then shuts down.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using SysLib;
using DalnoLio;
using Obj = DalnoLio.StartupBase;

namespace Glsdkcth
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref Obj.SysObj);
            Obj.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.01.25"; 

            new StartUp().Run();

            Shutdown();
        }
    }
}
