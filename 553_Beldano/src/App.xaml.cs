/*
 * At startup, connects the shared remote system object, takes the menu id from the first
 * command-line argument or a fixed default, runs StartUp, then shuts the application down.
 */
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace Beldano
{ 

    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            StartUp startUp = new StartUp();            
            
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "01.20.65";
            startUp.Run();
            Shutdown();
        }
    }


}
