/*
 * Connects the remote system object, takes the menu id from the first argument (default
 * "02.05.14"), runs StartUp, then shuts down unless the process is ZalnoVel.
 */
using System.Linq;
using System.Windows;
using JalroTra;

namespace Glgsso1
{
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
			StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.05.14";
			new StartUp().Run();
			if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown(0);
		}
	}
}
