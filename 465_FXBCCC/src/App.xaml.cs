/*
 * Connects the remoting client into StartupBase.SysObj, takes the menu id from the first
 * command-line argument or falls back to "25.03.02", then runs the StartUp flow.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using JalroTra;
using SysLib;

namespace FXBCCC
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "25.03.02";

            StartUp frmStart = new StartUp();

            frmStart.Run();
        }
    }
}
