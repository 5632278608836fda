/*
 * Startup connects the remoting client into a shared static, picks the menu id, runs the startup
 * object, shows any exception in a message box, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace Arbpsd0
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
                StartUp F = new StartUp();
                // The first command-line argument overrides the fixed default menu id.
                DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.01.54";
                F.Run();
            }
            catch (Exception Msg)
            {
                MessageBox.Show(Msg.Message);
            }

            // Runs after success or a caught exception, so the app exits either way.
            System.Windows.Application.Current.Shutdown();

        }
    }
}
