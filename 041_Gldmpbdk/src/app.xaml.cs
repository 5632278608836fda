/*
 * Starts the WPF application: it picks a menu id from the command line, initializes the remoting
 * client into the shared StartupBase object, runs StartUp, then shuts down.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using DalnoLio;

namespace Gldmpbdk
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // With no arguments, the menu id falls back to "02.01.12".
                string sMenu_Param = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.01.12"; 
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);    // 初始化 Client 端的通訊服務物件設定
                var Main = new StartUp();
                StartupBase.Menu_Id = sMenu_Param;
                Main.Run();
                // Reached only after Run returns; if any step throws, Shutdown is skipped and only
                // the error message is shown.
                this.Shutdown();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        
    }
}
