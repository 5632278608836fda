/*
 * Starts the program: connects the shared system object through remoting, sets the menu id, then
 * hands control to StartUp.Run. Any exception is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;

namespace Smusernk
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp f = new StartUp();

                // The first command-line argument becomes the menu id, else the fixed default; it
                // must be set before Run reads it.
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.04.03";

                f.Run();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }

        }



    }
}
