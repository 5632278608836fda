/*
 * Handles application startup by initializing the remoting client into the shared
 * StartupBase.SysObj, choosing a menu id, then running a new StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Runtime.Remoting;
using SysLib;

namespace Glso1D
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp f = new StartUp();
            // Only the first command-line argument is used; with none, the id defaults to
            // "03.02.03".
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "03.02.03";
            f.Run();
        }
    }
}
