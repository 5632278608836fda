/*
 * Startup sets up the remoting client, picks a menu id, runs StartUp, then ends the application
 * once Run returns.
 */
using JalroTra;
using System.Linq;
using System.Windows;

namespace Pelmetro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first command-line argument is used; with none, the fixed default id
            // applies.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.01.11";
            var st = new StartUp();
            st.Run();
            Application.Current.Shutdown();
        }
    }
}
