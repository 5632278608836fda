/*
 * Startup handler: it connects the shared remote system object, takes a menu id and a record key
 * from the command-line arguments, runs the startup sequence, and then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;
using SmVcLib4;
using System.Windows.Threading;

namespace INSOCTPN4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp Running = new StartUp();
            // With no arguments the menu id falls back to "18.01.10", and the record key falls
            // back to empty.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "18.01.10";
            StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty;
            // Both values are set after StartUp is constructed but before Run, so Run can see them
            // and the constructor cannot.
            Running.Run();
            Shutdown();
        }
    }
}
