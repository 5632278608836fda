/*
 * Handles WPF startup by initializing the remote client object into CurVar.SysObj, setting a menu
 * id, then running StartUp; any exception's message is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using Sm;
using SysLib;

namespace COVVGDSD0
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
                RemotingClient.InitClientRemoteObject(ref CurVar.SysObj);
                StartUp oSU = new StartUp();
                // The first command-line argument, when present, replaces the default menu id
                // "10.01.30".
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.01.30";
                oSU.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
