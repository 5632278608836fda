/*
 * Connects the client to the remote system object, takes the menu id from the first command-line
 * argument or else a fixed default, then hands control to StartUp.Run.
 */
using DalnoLio;
using SysLib;
using System;
using System.Linq;
using System.Windows;

namespace COHDMTH1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //Start Up Application
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.07.02";
            StartUp st = new StartUp();
            st.Run();
        }
    }
}
