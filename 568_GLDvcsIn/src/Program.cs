using GLDvcsIn.Properties;
using DalnoLio;
using System.Windows;

namespace GLDvcsIn
{
    /// <summary>
    /// This class performs application-level tasks, such as handling application events 
    /// and controlling application behavior.
    /// </summary>
    public partial class App : Application
    {
		void Application_Startup(object sender, StartupEventArgs e)
		{
			// SysObj is initialized before StartUp runs, because Run reads menu commands and
			// permissions through it.
			SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
			var u = new StartUp();

			//ma man hinh
			StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "01.20.52";
			u.Run();
		}
    }
}
