/*
 * Sets up the remoting client, reads the menu id from the first startup argument, runs StartUp,
 * then ends the process with exit code 0.
 */
using JalroTra;
using SysLib;
using System.Linq;
using System.Windows;

namespace Pelmetrodd
{

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
       
            {

                // Only e.Args[0] is read, and any other arguments are ignored; with no arguments
                // the fixed default id is used.
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.01.12";
                StartUp app = new StartUp();
                app.Run();
             
            };
            System.Environment.Exit(0);
        }


    }
}
