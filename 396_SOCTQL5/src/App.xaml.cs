/*
 * Startup handler: connects the shared system object, takes the menu id from the first argument or
 * a default, then runs StartUp.
 */
#pragma warning disable 1591

namespace SOCTQL5 {
    using LorlaNor;
    using JalroTra;
    using System;
    using System.Windows;
    using System.Linq;
    
    
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Must run before StartUp.Run, which reads command info and options through SysObj.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "40.15.01"; 
            StartUp su = new StartUp();
            su.Run();
        }
    }
}
