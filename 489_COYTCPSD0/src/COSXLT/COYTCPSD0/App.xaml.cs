/*
 * Connects the shared remote system object, sets the menu id, then runs StartUp; any startup
 * exception is shown only as a message box.
 */
using System;
using System.Linq;
using System.Windows;

namespace COSXLT.COYTCPSD0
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
                StartUp startApp = new StartUp();
                // The first command-line argument picks the menu id; without arguments a fixed
                // default id is used.
                JalroTra.StartupBase.Menu_Id =  e.Args.Count() >0 ? e.Args[0].ToString() :"11.02.03";
                startApp.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
