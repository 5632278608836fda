using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Gltca133
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      try
      {
        SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
      }
      catch (System.Exception) { }
      // The first command-line argument, if present, replaces the default menu id.
      JalroTra.StartupBase.Menu_Id = ((e.Args.Count() > 0) ? e.Args[0].ToString() : "02.14.25");

      new StartUp().Run();

      // The app shuts down unless it is hosted in ZalnoVel.
      if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown();
    }
  }
}
