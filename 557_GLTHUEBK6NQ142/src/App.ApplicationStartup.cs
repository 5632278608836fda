/*
 * Initializes the remote client object, takes the menu id from the first command-line argument or
 * a built-in default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
namespace GLTHUEBK6NQ142
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.03.17";
            new StartUp().Run();
        }
    }
}
