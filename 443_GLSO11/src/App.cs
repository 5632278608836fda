/*
 * At startup, connects the remoting client into the shared StartupBase.SysObj, takes the menu id
 * from the first command-line argument or a default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace GLSO11
{
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
			StartUp startUp = new StartUp();
			StartupBase.Menu_Id = ((e.Args.Count<string>() > 0) ? e.Args[0].ToString() : "02.04.60");
			startUp.Run();
		}
	}
}
