/*
 * Starts the module by connecting the shared remote system object into StartupBase.SysObj. It
 * takes the menu id from the first command-line argument, or a default, before StartUp.Run reads
 * it. Any startup exception is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace COSXLT.COAP_GT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp f1 = new StartUp();
                if (e.Args.Count() > 0)
                    JalroTra.StartupBase.Menu_Id = e.Args[0].ToString();
                else
                    JalroTra.StartupBase.Menu_Id = "11.01.08";
                f1.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
