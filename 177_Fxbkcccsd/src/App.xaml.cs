/*
 * Connects the shared system object by remoting, takes the menu id from the first argument or a
 * fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using SysLib;
using JalroTra;

namespace Fxbkcccsd
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // This must come first, because StartUp.Run reads command info and options through
            // SysObj.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);        
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "25.03.35";
            StartUp startUp = new StartUp();
            startUp.Run();
        }
    }
}
