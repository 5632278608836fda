using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SmSql = Sm.Lib.SQLDB;
using SmErr = Sm.Lib.ErrorState;
using SmRpt = Sm.Lib.Report;
using SmFunction = Sm.Lib.FunctionL;
using SmQuery = Sm.Lib.QueryL;
using MyLib = Sm.Lib.Sm;
using SmComponent = Sm.Lib.ComponentL;
using SmVar = Sm.Lib.Var;

namespace ZCCOTDTH3
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first argument is read as the menu entry; extra arguments are ignored, and
            // without any the default entry opens.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.05.03";
            var window = new StartUp();
            window.Run();
            // Ends the application once Run returns.
            Shutdown();
        }
    }
}
