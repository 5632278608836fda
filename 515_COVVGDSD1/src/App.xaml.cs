/*
 * Starts the program: RemotingClient initializes StartupBase.SysObj, the menu id comes from the
 * first command-line argument or a fixed default, and StartUp.Run then drives everything. Any
 * exception is shown in a message box.
 */
using System;
using JalroTra;
using SysLib;
using System.Linq;

using System.Windows;
namespace COVVGDSD1
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp start = new StartUp();
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.03.60";
                start.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
