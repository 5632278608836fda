/*
 * Connects the shared remote system object, takes the menu id from the first command-line argument
 * or a fixed default, then runs the report startup.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;


namespace APCD1LK
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            
            RemotingClient.InitClientRemoteObject(ref StartupBase .SysObj);
           
            // With no arguments the fixed default menu id is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.13.84";
            StartUp st = new StartUp();
            st.Run();
        }
    }
}
