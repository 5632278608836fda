/*
 * Starts the application: it connects the shared remote system object, takes the menu id from the
 * first command-line argument, and runs the startup sequence. Any exception is shown in a message
 * box.
 */
using System;
using System.Linq;
using System.Windows;

namespace COSXLSX.COTLHT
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
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                var startup = new StartUp();
                // When no arguments are given, the fixed default id is used instead.
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.02.01";
                startup.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
