/*
 * Starts the report program: binds the shared remote system object, picks the menu id, then hands
 * control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace ARSO3VND
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first command-line argument is used; with no arguments the fixed default id
            // applies.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0] : "02.06.30";
            StartUp f = new StartUp();
            f.Run();
        }
    }
}
