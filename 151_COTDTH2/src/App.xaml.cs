/*
 * Connects the shared remote system object, takes the menu id from the first argument or a fixed
 * default, and runs StartUp.
 */
using LorlaNor;
using System.Linq;
using System.Windows;
using JalroTra;

namespace COTDTH2
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "38.93.15";
            new StartUp().Run();
        }
    }
}
