/*
 * Startup handler that connects the shared system object, takes the menu id from the first
 * command-line argument, checks access to it, and then either runs the voucher browse program
 * through StartUp or shows a denial message and shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;

namespace INBK1X
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // With no arguments the id falls back to "08.04.03", so a bare launch still opens this
            // menu.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.04.03";
            // Only a true result from the security check lets StartUp.Run execute; any other
            // result ends the process before any window opens.
            bool isRun = LoginSecurity.SecurityBase.CheckCommand(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id, "I");
            if (isRun == true)
            {
                StartUp oStartup = new StartUp();
                oStartup.Run();
            }
            else
            {
                MessageBox.Show(Message.getMessage(Message.MessageList.MSG0044), Message.getMessage(Message.MessageList.MSG0044, 1));
                this.Shutdown();
            }
        }
    }
}
