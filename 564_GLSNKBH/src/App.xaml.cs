/*
 * Passes StartupBase.SysObj by reference to RemotingClient.InitClientRemoteObject, sets the menu
 * id, then calls Run on a new StartUp object.
 */
using JalroTra;
using SysLib;
using System;
using System.Linq;
using System.Windows;

namespace GLSNKBH
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp f = new StartUp();
            #region Menu_Id
            // Only the first command-line argument is used; with none, the built-in default id
            // applies.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? (e.Args[0].ToString()) : "02.04.56";
            #endregion
            f.Run();
        }
    }
}
