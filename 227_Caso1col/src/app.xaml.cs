/*
 * Connects the shared remote system object, takes the menu id from the first argument or uses
 * "03.02.01", then runs StartUp.
 */
using System;
using System.Linq;
using DalnoLio;
using SysLib;

namespace Caso1col
{
    public partial class App
    {
        void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            var sl = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "03.02.01";
            sl.Run();
        }
    }
}
