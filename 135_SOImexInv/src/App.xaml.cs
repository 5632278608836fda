using System;
using System.Linq;
using System.Windows;
using DalnoLio;

namespace SOImexInv
{
    /// <summary>
    /// Interaction logic for App.xaml (taken from the pasted XamlGeneratedNamespace/SOImexInv.g.cs,
    /// which stays out of the build as generated code).
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp startUp = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.30.35";
            startUp.Run();
            Environment.Exit(0);
        }
    }
}
