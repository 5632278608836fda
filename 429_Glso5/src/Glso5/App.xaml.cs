/*
 * Starts the program by connecting the shared remote system object and setting the menu id, then
 * runs the report startup and shuts the application down when it returns.
 */
using System;
using System.Linq;
using System.Windows;

namespace Glso5
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
        
		private void Application_Startup(object sender, StartupEventArgs e)
		{
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
			var obj = new StartUp();

            // The first command-line argument is the menu id; with no arguments the fixed default
            // id is used.
            JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "02.06.19"; 
            obj.Run();
            Shutdown();
		}	
	}
}
