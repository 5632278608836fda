/*
 * Starts the application by connecting the shared remote system object, taking the menu id from
 * the first command-line argument or a fixed default, and then running the startup sequence.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using FANHTS;
using JalroTra;
using SysLib;

namespace FANHTS
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp objStart = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.09.08";
            objStart.Run();
        }
    }
}
