using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;
using Fathtg3;

namespace Fathtg3
{
    /// <summary>
    /// Application root class
    /// </summary>
    public partial class App : Application
    {
        // Application entry point : Remoting client / Application initalizing
        private void Application_Startup(object sender, StartupEventArgs e)
        
        {
            // SysObj must be connected before StartUp uses it for options and data.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            
            //----------------------------------------
            // Get application arguments.
            //----------------------------------------

            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.05.05";
           
            //----------------------------------------
            // Start up the application.
            //----------------------------------------
            StartUp oStartUp = new StartUp();
            // Run shows the filter dialog modally, so startup returns only when it closes.
            oStartUp.Run();
        }
    }
}
