/*
 * Starts the app by connecting the remoting system object, taking the menu id from the first
 * argument or a default, and then handing control to StartUp.Run.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using SysLib;
using JalroTra;
using SmErrorLib;

namespace FABCKHTH4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0?e.Args[0].ToString():"20.07.07";
            StartUp oStartUp = new StartUp();
            oStartUp.Run();
        }
    }
}
