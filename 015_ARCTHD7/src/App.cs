/*
 * Connects the shared remote system object, stops if that fails, sets the thread culture from it,
 * reads the menu id and an optional record key from the command-line arguments, and then runs the
 * StartUp form.
 */
using SysLib;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JalroTra;



namespace ARCTHD7
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
      if (JalroTra.StartupBase.SysObj == null)
      {
        MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Information);
        // The return after Shutdown keeps the culture and form setup from running without a
        // connection.
        Shutdown();
        return;
      }
      else
      {
        Thread.CurrentThread.CurrentCulture = JalroTra.StartupBase.SysObj.SysCultureInfo;
      }

      var frmS = new StartUp();
      //menu id
      JalroTra.StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "04.30.24";
      // A second argument, when given, names the record being edited; otherwise the value is
      // empty.
      SmVoucherLib.StartUpTrans.Editing_Stt_Rec = (e.Args.Count() > 1) ? e.Args[1].ToString() : string.Empty;

      frmS.Run();
    }

  }

}
