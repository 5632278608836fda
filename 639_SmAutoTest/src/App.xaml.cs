/*
 * At startup, connects the shared system object by remoting, keeps its startup path, takes the
 * menu id from the first argument or a default, and runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace SmAutoTest
{
	public partial class App : Application
	{
		public static StartUp oStartup;

		public static string AppPath = "";

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
			AppPath = JalroTra.StartupBase.SysObj.M_StartUp_Path;
			oStartup = new StartUp();
			JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.11.04";
			oStartup.Run();
		}
	}
}
