using System;
using System.Linq;
using JalroTra;

namespace GLSD2A
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

      
        /// <summary>
        /// Nhấp chuột đúp vào vùng màu xám để lập trình xử lý sự kiện StartUp của ứng dụng.
        /// </summary>
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {

            /*Create ClientREMOTE objects*/

            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            /* Menu_ID */
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.18.30";
            // Menu_Id must be set before Run, which looks up the command row by it. Without a
            // command-line argument the default id is used.
            StartUp app = new StartUp();
            app.Run();
        }
    }
}
