/*
 * Starts the program by connecting the shared remote system object and taking the menu id from the
 * first command-line argument, or a fixed default. It then runs StartUp, and any exception during
 * startup is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace GLDMCLTG
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
              
            try
            {
                RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                var startUp = new StartUp();
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.04.20";
                startUp.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
