/*
 * Starts the client by linking StartupBase.SysObj to the server objects, taking the menu id from
 * the first command-line argument, running a StartUp object, and then shutting the application
 * down.
 */
using Infragistics.Windows.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JalroTra;
using SysLib;


namespace Gltcb200
{
    #region 【主程式App】
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            //Client端啟動時，需初始化物件以便與Server端物件產出關聯
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count()>0?e.Args[0].ToString():"02.13.04";     //選單項目(若無，預設為02.13.04)
            StartUp startup = new StartUp();      //傳CLIENT端啟動（需轉換成windows.startup物件執行）
            startup.Run();
            // This runs only once startup.Run() has returned, so the application closes when that
            // run ends.
            this.Shutdown();
        }
    }
    #endregion
}
