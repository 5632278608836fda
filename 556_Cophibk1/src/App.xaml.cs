/*
 * Startup handler initialises the shared remote system object, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp.
 */
namespace Cophibk1
{
    using JalroTra;
    
    using SysLib;

    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            var oStartup = new StartUp();

            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "09.30.01";
            oStartup.Run();
        }
    }
}
