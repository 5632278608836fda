using System;
using System.Linq;
using System.Windows;

namespace ZCCDLS
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //Cấu hình TCP

            try
            {
                // Connects StartupBase.SysObj before StartUp is created, since data access goes
                // through SysObj.
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp f = new StartUp();
                // The first command-line argument sets Menu_Id. Without one, the built-in default
                // is used.
                JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "10.03.12";
                // Gọi phương thức khởi động của chương trình
                f.Run();
            }
            catch (Exception exc)
            {
                // Startup failures only show the message text.
                MessageBox.Show(exc.Message);
            }
        }
    }

}
