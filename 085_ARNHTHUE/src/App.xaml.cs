/*
 * Starts the program: fills the shared StartupBase.SysObj through RemotingClient, takes Menu_Id
 * from the first command-line argument or else "04.11.10", and then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using SysLib;

namespace ARNHTHUE
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp MyStartUp = new StartUp();

            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "04.11.10");

            MyStartUp.Run();
        }


    }
}
