/*
 * Startup handler: it fills JalroTra.StartupBase.SysObj through the remoting client, sets the menu
 * id and runs a new StartUp. Any exception it raises is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;


namespace COSXLSX.COTLHT1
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
                //Bắt buộc phải có
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

                StartUp App = new StartUp();
                // Only the first command-line argument is used; without one the menu id falls back
                // to 12.01.01.
                JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "12.01.01");
                App.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
