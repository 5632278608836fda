using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace FABCKH2
{
    /// <summary>
    /// Serves as App.xaml.cs and as entry point for this App.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Simply called once to prepare the App window.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj must be connected before Run, which reads options and variables through it.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument is the menu id; "20.07.02" is used when none is
            // given.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.07.02";
            StartUp arg = new StartUp();
            arg.Run();
        }
    }
}
