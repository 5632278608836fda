/*
 * On startup, passes StartupBase.SysObj by reference to RemotingClient.InitClientRemoteObject,
 * sets the menu id and runs the StartUp flow.
 */
using Infragistics.Windows;
using Infragistics.Windows.Controls;
using JalroTra;
using LorlaNor;
using SysLib;
using System.Windows;

namespace POTH2HH
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // The first command-line argument chooses the menu id; with no arguments the built-in
            // default is used.
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "05.13.28";
            StartUp run = new StartUp();
            run.Run();
        }
    }
}
