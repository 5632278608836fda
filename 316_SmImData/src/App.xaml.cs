/*
 * Starts the application: it connects the remote system object, sets the menu id and then runs
 * StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace SmImData
{
    partial class App
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Without arguments, the fixed default menu id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "81.02.05";
            new StartUp().Run();
        }
    }
}
