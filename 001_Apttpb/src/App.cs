using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Apttpb
{
	/// <summary>
	/// Interaction logic for app.xaml
	/// </summary>

	public partial class App : Application
	{
		/// <summary>
		/// The remote system object must be set up first, because StartUp and all later SysObj
		/// calls depend on it.
		/// </summary>
		private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            // The first argument, when given, selects the menu id; otherwise a fixed default is
            // used.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.01.76";
            var startup = new StartUp();
            startup.Run();

            // Shuts down after the form closes unless hosted by ZalnoVel.
            if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) this.Shutdown();
        }
	}
}
