/*
 * Starts the program: connects StartupBase.SysObj to its remote object, chooses the menu id, then
 * runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace GLSO1B
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            var strStartup = new StartUp();
            // The first command-line argument wins; with none, "03.02.02" is used.
            StartupBase.Menu_Id = e.Args.Count()>0? e.Args[0].ToString(): "03.02.02";
            strStartup.Run();

        }
    }
}
