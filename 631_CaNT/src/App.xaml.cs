/*
 * On startup, connects the shared remoting object, picks a menu id from the first command-line
 * argument or a default, then runs the startup sequence.
 */
using System.Linq;
using System.Windows;
using LorlaNor;

namespace CaNT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Passed by ref so the call can assign the shared static field.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp startUp = new StartUp();
            // With no arguments, "01.20.50" is used; the value is set before Run is called.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.20.50";
            startUp.Run();
        }
    }
}
