/*
 * Binds the remote system object into StartupBase.SysObj, takes the menu id from the first
 * command-line argument or a fixed default, then runs StartUp, which needs both set.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using SysLib;
using JalroTra;

namespace FaSoTs1A
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.07.02";
            StartUp objStartUp = new StartUp();
            objStartUp.Run();
        }
    }
}
