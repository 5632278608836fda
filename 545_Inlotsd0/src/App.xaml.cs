/*
 * Starts the program. It connects the shared system object, takes the menu id from the first
 * command-line argument or uses "08.01.37" when there is none, runs StartUp, and then shuts down.
 * Any exception is shown in a message box and also ends the program.
 */
using System;
using System.Linq;
using System.Windows;
using SmErrorLib;

namespace Inlotsd0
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
                // SysObj must be connected first, because StartUp.Run reads options, user data and
                // records through it.
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

                StartUp objStartUp = new StartUp();
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.01.37";
                objStartUp.Run();
                Current.Shutdown();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
                Current.Shutdown();
            }
        }
    }
}
