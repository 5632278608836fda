/*
 * Connects to the remote system object, reads the local currency option into Ma_nt0, takes the
 * menu id from the first command-line argument or a default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;

using JalroTra;
using LorlaNor;

namespace FxSocc1
{
	public partial class App : Application
	{
        public static string Ma_nt0 = "VND";
		private void Application_Startup(object sender, StartupEventArgs e)
		{
            #region General Setting
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            Ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
            
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.03.34";
            #endregion

            StartUp st = new StartUp();
            st.Run();
            // Outside the ZalnoVel host process, the application exits once Run returns.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
		}
	}
}
