/*
 * On startup, initializes the shared remoting object, takes the menu id from the first
 * command-line argument or a default, then runs a StartUp instance.
 */
using System.Linq;
using System.Windows;
using JalroTra;

namespace SOKTTTHD
{
    public partial class App : Application
    {
        // The following event will raised when the application starting
        void Application_Startup(object sender, StartupEventArgs e)
        {
            
            // StartupBase.SysObj is filled through the ref argument before the menu id is chosen
            // and StartUp runs.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // Only the first argument is read; any others are ignored.
            if (e.Args.Count() > 0) StartupBase.Menu_Id = e.Args[0].ToString();
            else StartupBase.Menu_Id = "04.30.22";

            StartUp __StartUp = new StartUp();
            __StartUp.Run();

        }
    }
}
