using System;
using System.Linq;
using System.Windows;
using JalroTra;

namespace TNCNTN
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            
            // The remote system object is set up before StartUp is built, since the forms read
            // StartupBase.SysObj.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp MyForm = new StartUp();

            // Tham số truyền vào là menuId trong bảng menu
            // Gia tri mặc định test laị forms menu_id = 60.60.05
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.60.05";

            MyForm.Run();
        }
    }
}
