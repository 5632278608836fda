/*
 * Connects the remoting client into StartupBase.SysObj and takes the menu id from the first
 * argument, or "35.01.22" if there is none. It then runs StartUp and shuts down when Run returns.
 */
#region

using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

#endregion

namespace glthuebk2ND119
{
    public partial class App
    {
        // Các hàm sự kiện chuẩn
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.01.22";
            var objMain = new StartUp();
            objMain.Run();
            Shutdown();
        }
    }
}
