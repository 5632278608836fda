/*
 * Startup handler that connects the remote system object, takes the menu id and the record being
 * edited from the command line, runs the StartUp form, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

namespace INSOCTPNF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            StartUp main = new StartUp();
            // With no arguments the menu id defaults to "04.01.10"; a second argument is needed to
            // set the editing record, otherwise it stays empty.
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.01.10";
            SmVcLib4.StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty;
            main.Run();

            this.Shutdown();

        }
    }
}
