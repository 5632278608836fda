/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or falls back to a fixed default, then starts the StartUp runner.
 */
using System;
using System.Windows;
using DalnoLio;
using System.Linq;

namespace ARCTBH1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.10"; 

            var s = new StartUp();
            s.Run();
        }
    }
}
