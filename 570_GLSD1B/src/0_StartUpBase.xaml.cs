/*
 * Connects the shared remoting system object and takes the menu id from the first command-line
 * argument, falling back to a fixed default. It then hands control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using System.Runtime.Remoting;
using SysLib;

namespace GLSD1B
{
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {



            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.18.55";
            StartUp mystartup = new StartUp();
            mystartup.Run();

        }
    }
}
