/*
 * Initialises the remote system object, sets the menu id from the first command-line argument or a
 * default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;

namespace INBK_hddt
{
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			
			SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
			
			StartupBase.Menu_Id = e.Args.Count()>0? e.Args[0].ToString():"08.01.25";
			StartUp s = new StartUp();
			s.Run();

		}
		
	}
}
