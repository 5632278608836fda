/*
 * Connects the shared system object, takes the menu id from the first command-line argument or a
 * fixed default, runs the StartUp flow, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;

namespace INSD41
{
    public partial class App : Application
    {

        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.78";
            StartUp app = new StartUp();
            app.Run();
            this.Shutdown();
        }
    }
}
