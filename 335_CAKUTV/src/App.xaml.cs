/*
 * Connects the shared system object into StartupBase.SysObj, picks the menu id from the command
 * line, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;

namespace CAKUTV
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.SetupInformation.LoaderOptimization = LoaderOptimization.MultiDomain;
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no arguments the menu id falls back to "03.03.43"; only the first argument is
            // used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "03.03.43";
            StartUp madv = new StartUp();
            madv.Run();
        }
    }
}
