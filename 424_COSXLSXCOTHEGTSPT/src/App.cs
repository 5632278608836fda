/*
 * Connects the shared system object through remoting, takes the menu id from the first
 * command-line argument or a fixed default, then runs the startup object.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace COSXLSX.COTHE_GTSP_T
{
  public partial class App : Application
  {
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.20.65";
      var startup = new StartUp();
      startup.Run();
    }
  }
}
