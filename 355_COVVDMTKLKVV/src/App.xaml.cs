/*
 * Starts the program by setting up the remote system object, choosing which menu entry to run, and
 * then running the StartUp browse screen.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace COVVDMTKLKVV
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp obj = new StartUp();
            // The first command-line argument picks the menu id, and a fixed id is used when there
            // are no arguments.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.03.03";
            obj.Run();
        }
        
    }
}
