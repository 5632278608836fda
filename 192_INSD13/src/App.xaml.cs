/*
 * Connects the remoting client into the shared system object, picks the menu id and runs StartUp;
 * any startup exception is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;

namespace INSD13
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp frm = new StartUp();
                // The first command-line argument is the menu id; "08.01.18" is the fallback.
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.01.18";
                frm.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
