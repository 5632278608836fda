/*
 * Starts the application by connecting the remote system object into StartupBase.SysObj, taking
 * the menu id from the first command-line argument or a fixed default, then running StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace ARSO1C
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.03.10";
            StartUp StartUpThread = new StartUp();
            StartUpThread.Run();
        }
    }
}
