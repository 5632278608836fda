/*
 * Connects the remoting client object, picks a menu id from the first command-line argument or a
 * default, then runs the startup object.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
namespace GLBK2_KH
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp f = new StartUp();
            // Only the first argument is read; with none, "04.03.03" is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "04.03.03";
            f.Run();
        }
    }
}
