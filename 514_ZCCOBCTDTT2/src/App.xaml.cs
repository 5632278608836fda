/*
 * Connects the remote system object, takes the menu id from the first command-line argument or a
 * built-in default, then runs StartUp.
 */
using System.Windows;
namespace ZCCOBCTDTT2
{
    using System.Linq;
    using SysLib;
    using JalroTra;
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.04.35";
            StartUp StartUp = new StartUp();
            StartUp.Run();
        }
    }
}
