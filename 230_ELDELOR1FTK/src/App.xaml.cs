/*
 * Connects the client remote object, takes the menu id from the first command-line argument or a
 * fixed default, then runs the StartUp command.
 */
using System;
using System.Windows;
using System.Linq;
using JalroTra;
using SysLib;

namespace ELDELOR1FTK
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.06.07";
            var oCommand = new StartUp();
            oCommand.Run();
        }
    }
}
