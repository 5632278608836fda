using System;
using System.Linq;
using System.Windows;

namespace COTDBK2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj must be set up before anything else, since Run and the filter form read
            // options, variables and commands through it.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // Xác định ID chức năng
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "38.93.04";

            var _strartUp = new StartUp();
            _strartUp.Run();
        }
    }
}
