/*
 * Connects the remote system object first, because StartUp reads it, takes the menu id from the
 * first command-line argument or a fixed default, then runs StartUp; any startup exception is only
 * shown as a message.
 */
using System.Linq;
using System.Windows;

using JalroTra;
using SysLib;

namespace COSXLT.COTLHT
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
               RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                var oStartUp = new StartUp();
                StartupBase.Menu_Id = ((e.Args.Count() > 0) ? e.Args[0].ToString() : "11.02.01");
                oStartUp.Run();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
