using System;
using System.Windows;
using SysLib;
using System.Linq;
using JalroTra;

namespace Apdc
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                //Connect Server
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                StartUp StartObj = new StartUp();
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.01.88"; 

                StartObj.Run();
                // The app shuts down as soon as Run returns; a failure at any step is shown as a
                // message box before the app shuts down.
                this.Shutdown();
            }
            catch (Exception AppStartup)
            {
                MessageBox.Show(AppStartup.Message);
                this.Shutdown();
            }
        }
    }
}
