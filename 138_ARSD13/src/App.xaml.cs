/*
 * Connects the shared remote system object and sets the menu id. It then runs StartUp, which opens
 * the form. Any exception raised during startup is shown in a message box.
 */
using System;

using System.Linq;
using System.Windows;
using SysLib;

namespace ARSD13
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
                RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
                StartUp startUp = new StartUp();
                // The first command-line argument, if given, selects the menu; otherwise the fixed
                // default menu id is used.
                DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.01.54";
                startUp.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
