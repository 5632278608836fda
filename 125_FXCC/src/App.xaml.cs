/*
 * Initializes the remote system object, sets Menu_Id from the first command-line argument (default
 * "25.01.01"), then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace FXCC
{
	public partial class App : Application
	{
        void Application_Startup(object sender, StartupEventArgs e)
		{
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp _StartUp = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.01.01";
            _StartUp.Run();
		}
	}
}
