/*
 * Startup handler: connects the remoting client into StartupBase.SysObj, takes the menu id from
 * the first command-line argument or a default, then runs StartUp.
 */
using System;
using System.Windows;
using System.Linq;
using JalroTra;

namespace INBK3X
{
    public partial class App : Application
    {
        public  void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.03.01";
            StartUp oApp = new StartUp();
            oApp.Run();
        }
    }
}
