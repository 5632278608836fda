/*
 * Starts the application by initializing the shared remote system object, taking the menu id from
 * the first command-line argument or a fixed default, then running StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;

namespace GLMAUHD30
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartUp MainForm = new StartUp();
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.04.95";
            MainForm.Run();
        }
    }
}
