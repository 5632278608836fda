/*
 * Startup handler that fills the shared StartupBase.SysObj with the remote client object, takes
 * the menu id from the first command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using SysLib;
using JalroTra;


namespace CATGNTCL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp s = new StartUp();
            // With no arguments the fixed default menu id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.20.15";            
            s.Run();
        }
    }
}
