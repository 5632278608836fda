using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace SmscQs_hddt
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //1. Init object connection and object system
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            //2. Specified MenuId
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.20.20";
            //3. Init app
            var v_MainActivActivity = new StartUp();
            v_MainActivActivity.Run();
            //4. Shutdown app
            Shutdown();

        }

    }
}
