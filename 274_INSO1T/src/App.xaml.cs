/*
 * Starts the program: connects the shared system object, takes the menu id from the first argument
 * (default "08.04.02"), then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace INSO1T
{
    public partial class App
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.02";
            var start = new StartUp();
            start.Run();
        }
    }
}
