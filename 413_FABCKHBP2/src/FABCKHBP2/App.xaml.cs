/*
 * Starts the program: it sets up the shared remote system object, takes the menu id from the first
 * command-line argument (or a fixed default), then runs StartUp.
 */
using System;
using System.Windows;
using System.Linq;
using JalroTra;
using SysLib;

namespace FABCKHBP2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.07.03";
            StartUp frm = new StartUp();
            frm.Run();

        }
    }
}
