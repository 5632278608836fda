/*
 * At startup, sets up the shared remoting client object through SysLib, then shows the login
 * window modally, blocking until it closes.
 */
using System.Windows;
using JalroTra;

namespace DataAnalysis
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref (StartupBase.SysObj));
            FrmLogin y = new FrmLogin();
            y.ShowDialog(); 
        }
    }
}
