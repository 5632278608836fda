/*
 * Sets up the shared remote client object, takes the menu id from the first startup argument or
 * else a fixed default, then creates and runs StartUp.
 */
using System;
using System.Windows;
using System.Linq;

namespace TNCNTK1_TT80_2
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App 
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : ("60.04.11");

			var frmStart = new StartUp();
			frmStart.Run();
       
        }
    }
}
