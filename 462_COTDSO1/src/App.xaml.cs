/*
 * Connects the remoting client, takes the menu id from the first argument or a fixed default, runs
 * StartUp, then shuts the application down.
 */
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace COTDSO1
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
			StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "38.95.05";

			var objStartUp = new StartUp();
            objStartUp.Run();
            Shutdown();
		}
	}
}
