/*
 * Starts the program: connects the shared remote system object, sets the menu id from the command
 * line or a default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using SmReport;
using JalroTra;

namespace COLSXBK2
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Only the first command-line argument is read; any further arguments are ignored.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "11.04.06";
            StartUp f = new StartUp();
            f.Run();
        }
    }
}
