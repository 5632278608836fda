/*
 * Starts the program by setting up the shared remote system object, choosing the menu id from the
 * first command-line argument or a fixed default, then running the StartUp browse screen, which
 * later reads that object's connection string.
 */
using LorlaNor;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace SOSpecGoods
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {

    void Application_Startup(object sender, StartupEventArgs e)
    {
      RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
      var frm = new StartUp();
      StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.20.05";
      frm.Run();
    }

    private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {

    }
  }
}
