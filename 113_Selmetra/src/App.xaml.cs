/*
 * Passes StartupBase.SysObj by reference to RemotingClient.InitClientRemoteObject, takes the menu
 * id from the first command-line argument or the fixed default, then runs StartUp.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows;

using Infragistics;
using DalnoLio;
using SysLib;
using System.Data.SqlClient;

#endregion

namespace Selmetra
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first argument is read, and any further ones are ignored.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.30.32";

            StartUp myRun = new StartUp();
            myRun.Run();
        }
    }
}
