/*
 * Starts the program: binds the shared remoting object, takes the menu id from the first
 * command-line argument, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace GLSO1DA
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
       
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
           
            // With no arguments, a fixed default menu id is used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.01.50";

           
            StartUp startup = new StartUp();
            startup.Run();
            
            

        }
    }
}
