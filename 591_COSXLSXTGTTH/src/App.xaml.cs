using DalnoLio;
using System;
using System.Linq;
using System.Windows;
using SysLib;

namespace COSXLSX.TGTTH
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
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                var startUp = new StartUp();
                // The menu id comes from the first command-line argument, and "12.12.07" is used
                // when none is given.
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.12.07";
                startUp.Run();
                // The app shuts down once Run returns; an exception shows its message and then
                // shuts down too.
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
