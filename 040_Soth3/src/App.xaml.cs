/*
 * Starts the program by connecting the shared system object through remoting, choosing the menu
 * id, then running the StartUp form.
 */
namespace Soth3
{
    using System;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            // The first command-line argument, when present, replaces the fixed default menu id.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.02.25";

            StartUp frm = new StartUp();
            frm.Run();
        }
    }
}
