/*
 * Starts the program: it connects the shared system object through remoting, takes the menu id
 * from the first command-line argument or a fixed default, runs StartUp and then shuts the
 * application down.
 */
using System.Windows;
using JalroTra;
using System.Linq;

namespace INSD4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region StartupBase

        /// <summary>
        /// Wired as the startup handler, so the application shows no main window of its own and
        /// runs only while this method does.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0  ? e.Args[0].ToString() : "08.04.75";
                
            var oStup = new StartUp();
            oStup.Run();
            this.Shutdown();
        }
        #endregion
    }
}
