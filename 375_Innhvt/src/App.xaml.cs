/*
 * Initializes the remote system object, takes the menu id from the first command-line argument or
 * a default, runs StartUp and then shuts the application down.
 */
using System.Windows;
using DalnoLio;

namespace Innhvt
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		StartUp sts = null;
		void Application_Startup(object sender, StartupEventArgs e)
		{
			SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
			sts = new StartUp();

			StartUp.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "08.08.02";
			sts.Run();
			this.Shutdown();
		}
	}
}
