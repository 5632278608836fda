using System;
using System.Linq;

namespace COSXLT.COBTKCGT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            // With no command-line argument the menu id falls back to a fixed one; any failure
            // during setup or the run only shows its message.
            try
            {
                // 1. Khoi tao bien remoting
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

                // 2. Tao static object cua he thong
                StartUp objStartUp = new StartUp();

                // 3. Xac dinh ID Cua Menu
                JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "11.18.30");
                // 4. Thuc thi
                objStartUp.Run();
            }
            catch (Exception objEx)
            {
                System.Windows.MessageBox.Show(objEx.Message);
            }            
        }
    }
}
