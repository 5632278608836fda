/*
 * Connects to the server at startup and, if that works, hands control to StartUp with the menu and
 * the record to edit taken from the command line. Without a connection the app shows an error and
 * shuts down.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using Britevex.Windows;
using SmVoucherLib;
using SysLib;

namespace PersonalIncomeTax
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Shutdown();
                return;
            }
            StartUp f = new StartUp();
            // Missing arguments fall back to the fixed menu id and an empty record key. Both are
            // set before Run is called.
            StartupBase.Menu_Id = (e.Args.Count() > 0 ? e.Args[0].ToString() : "60.01.06");
            SmVoucherLib.StartUpTrans.Editing_Stt_Rec = (e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty);
            f.Run();
        }
    }
}
