/*
 * Connects the shared remote system object, runs the startup flow for a menu id, then shuts down,
 * showing any exception's message first.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace Glbkpbdk
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                StartUp obj = new StartUp();
                // Only the first command-line argument is read; without one, a fixed default menu
                // id is used.
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.18.65";

                obj.Run();
                Shutdown();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                Shutdown();
            }
        }
    }
}
