/*
 * Connects the shared remote system object, picks the menu id from the first command-line argument
 * or the default "01.03.11", and hands control to StartUp.Run.
 */
using System;
using System.Windows.Documents;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace ElneRix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.03.11";
            new StartUp().Run();
        }
    }
}
