/*
 * On startup, initialises the shared remote system object, records a menu id, then creates and
 * runs StartUp.
 */
using LorlaNor;
using System;
using System.Linq;
using System.Windows;

namespace COHDMBK2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            
            // The first command-line argument wins when one is given; otherwise a fixed default id
            // is used.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.18.02";
            StartUp StartUpEntry = new StartUp();
            StartUpEntry.Run();       
        }
    }
}
