/*
 * On startup, initializes the shared remoting object, takes the menu id from the first
 * command-line argument or a fixed default, runs StartUp, then exits with code 0.
 */
using System;
using System.Linq;
using System.Windows;

namespace Smktr
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

      // Any further arguments are ignored.
      DalnoLio.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "01.03.07";

      var x = new StartUp();
      x.Run();

      // Reached only after Run returns, so the application ends when StartUp finishes.
      this.Shutdown(0);
    }
  }
} // namespace Smktr
