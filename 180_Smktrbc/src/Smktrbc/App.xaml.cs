/*
 * Starts the WPF app. On startup it fills StartupBase.SysObj through the remoting client, sets
 * Menu_Id from the first argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace Smktrbc
{
	class App : Application
	{
        [STAThread]
		private static void Main(string[] args)
		{
			App app = new App();
			app.Run();
		}
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj); 
			JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "35.20.10";
			new StartUp().Run();
		}
	}
}
