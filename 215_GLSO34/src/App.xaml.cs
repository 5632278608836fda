/*
 * On startup, connects the shared remote system object, takes the menu id from the first
 * command-line argument or a fixed default, and runs StartUp; any exception is shown in a message
 * box.
 */
using System.Windows;
using JalroTra;
using SysLib;
using System.Linq;

namespace GLSO34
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
        RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
        StartUp p = new StartUp();
        StartupBase.Menu_Id = (e.Args.Count()>0) ? e.Args[0].ToString()  : "02.04.71";
        p.Run();
      }
      catch (System.Exception Exc)
      {
        MessageBox.Show(Exc.Message);
        return;
      }
    }
  }
}
