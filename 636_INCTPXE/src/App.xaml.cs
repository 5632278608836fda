using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace INCTPXE
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{		
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// Connects to the server before anything else; a null SysObj is reported and the
			// application ends, since the later option reads need the connection.
			RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

			if (StartupBase.SysObj == null)
			{
				MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				Shutdown();
				return;
			}

			StartUp _starup = new StartUp();
            // The first command-line argument picks the menu command, and the second names one
            // voucher to open for editing. With no arguments the default menu id is used and every
            // voucher of the unit is loaded.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.01.07";
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty;
            _starup.Run();
		}
	}
}
