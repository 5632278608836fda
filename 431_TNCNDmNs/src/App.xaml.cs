/*
 * Initializes a remoting client object into a shared startup field, picks a menu id from the first
 * command-line argument, then runs startup.
 */
using DalnoLio;
using System;
using System.Linq;
using System.Windows;

namespace TNCNDmNs
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            StartUp objStart = new StartUp();
            // With no arguments the menu id defaults to "60.01.01"; otherwise the first argument
            // is used.
            DalnoLio.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "60.01.01";
            objStart.Run();
        }
    }
}
