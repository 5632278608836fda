/*
 * On startup, connects the shared system object through remoting, takes the menu id from the first
 * command-line argument or a default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor;
using SysLib;
namespace Arth1
{
    public partial class App : Application
    {


        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.03.02";
            StartUp s = new StartUp();
            s.Run();
        }
    }
}
