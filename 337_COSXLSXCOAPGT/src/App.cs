using System;
using System.Linq;
using System.Windows;

namespace COSXLSX.COAP_GT {
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Startup entry point. Menu_Id must be assigned before Run, because Run looks up the
        /// command info by it.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e) {
            // Tạo lớp StartUp
            // Khởi tạo để sử dụng Remoting hoặc khai thác localhost
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
             try
            {
                var _StartUp = new COSXLSX.COAP_GT.StartUp();
                // Gán đối số vào đối tượng StartupBase để sử dụng khi khai thác đối số từ Menu_Id
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.12.06";
                _StartUp.Run();
            }
            catch (Exception ex) {
                // Any startup failure is only shown as a message box. The process is not shut down
                // here.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
