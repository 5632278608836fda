/*
 * Connects StartupBase.SysObj through the remoting client, sets the menu id, and runs StartUp; any
 * exception from these steps is shown in a message box instead of being raised.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;

namespace Arsd0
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
                var startup = new StartUp();
                // With no command-line arguments Menu_Id is "04.01.53"; otherwise only the first
                // argument is used.
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.01.53";
                startup.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
