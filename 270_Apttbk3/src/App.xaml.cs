/*
 * On startup, initializes the remoting client object, takes a menu id from the command line, then
 * creates and runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

using JalroTra;

namespace Apttbk3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // Only the first argument is used; with no arguments, the fixed default id applies.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.04.07";
            var Start = new StartUp();
            Start.Run();
        }
    }
}
