/*
 * Handles WPF startup. It connects the remote system object into StartupBase.SysObj, runs the
 * StartUp flow, and shuts down when that flow returns. If anything throws, it shows the exception
 * message and then shuts down.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;
namespace Ardc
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
                StartUp mn = new StartUp();
                #region Truong hop theo menuId
                // The first command-line argument, if any, selects the menu; otherwise the
                // built-in default id is used.
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.01.88";
                mn.Run();
                #endregion
                Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Shutdown();
            }
        }
    }
}
