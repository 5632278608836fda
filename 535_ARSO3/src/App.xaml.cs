/*
 * Connects the remoting client into StartupBase.SysObj, takes the menu id from the command line,
 * then hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace ARSO3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            #region Chỗ này xử lý xong copy qua các chương trình khác

            // client local
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // The first command-line argument becomes the menu id; with no arguments the fixed
            // value "05.02.72" is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "05.02.72";

            #endregion
            StartUp startup = new StartUp();
            startup.Run();

        }
    }
}
