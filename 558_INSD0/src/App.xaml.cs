/*
 * Application startup connects the remoting client into the shared StartupBase.SysObj, sets the
 * menu id from the first command-line argument and runs StartUp; any exception raised during
 * startup is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using LorlaNor;

namespace INSD0
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

                StartUp t = new StartUp();
                // With no command-line arguments the fixed default menu id is used.
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.01.16";
                t.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            
        }
    }
}
