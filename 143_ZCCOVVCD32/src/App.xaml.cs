/*
 * Connects the remoting client into the shared system object, takes the menu id from the first
 * command-line argument or a fixed default, and then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace ZCCOVVCD3_2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Private Events

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The remote system object has to be set before StartUp.Run, because Run reads the
            // command row and the options through it.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.04.37";
            StartUp oStart = new StartUp();
            oStart.Run();
        }

        #endregion
    }
}
