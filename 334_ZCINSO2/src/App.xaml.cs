/*
 * Starts the program: it initialises the shared StartupBase.SysObj through the remoting client,
 * stores the menu id from the first command-line argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace ZCINSO2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.15.35";
            StartUp RunProgram = new StartUp();
            RunProgram.Run(); //Khoi dong chuong trinh
        }

    }
}
