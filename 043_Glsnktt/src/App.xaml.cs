/*
 * Connects the shared system object, takes the menu id from the first command-line argument or a
 * fixed default, then calls Run, which reads both.
 */
using System.Linq;
using JalroTra;

namespace Glsnktt
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
		{
			SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
			StartUp oP = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.04.53";
			oP.Run();
		}
	}
}
