/*
 * Starts the application by connecting the remoting client object and taking the menu id from the
 * first command-line argument, or from a fixed default when there is none. It then runs StartUp
 * and shuts the application down once Run returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using Sm;
using Britevex.Windows;
using JalroTra;

namespace WellaRel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.03.11";

            new StartUp().Run();
            Application.Current.Shutdown();
        }
    }
}
