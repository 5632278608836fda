/*
 * Startup handler: tries to set up the shared remote system object and ignores any failure, takes
 * the menu id from the first command-line argument or a default, runs StartUp, then exits with
 * code 0.
 */
using System;
using System.Linq;
using System.Windows;

namespace Gltctm200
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
            }
            catch (Exception)
            {
            }
                        
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.08";
            StartUp st = new StartUp();
            st.Run();
            Shutdown(0);
        }
    }
}
