/*
 * Sets the loader optimization, connects the shared system object through RemotingClient, takes
 * the menu id from the first command-line argument or a fixed default, then runs StartUp.
 */
using	SysLib;
using	JalroTra;
using	SmErrorLib;
using System;
using System.Linq;
using System.Windows;

namespace COSXLSX.COTHE_GTSP_CPNVL
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;

			RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

			// With no command-line arguments the hard-coded default menu id is used.
			StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "12.04.20");
			StartUp start = new StartUp();
			start.Run();
		}
	}
}
