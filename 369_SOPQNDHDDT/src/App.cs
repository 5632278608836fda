/*
 * Connects the shared system object over remoting, picks the menu id and runs the browse screen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace SOPQND_HDDT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp p = new StartUp();
            // The first command-line argument, if any, selects the menu; Run reads Menu_Id, so it
            // is set before p.Run().
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.30";
            p.Run();
        }
    }
}
