using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;
using System.Resources;
using System.Diagnostics;

namespace Poth2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        ///Application_Startup
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // A failed server connection is only shown in a message box; startup still goes on.
            try
            {
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "");
            }

            // With no arguments the fixed menu code is used; otherwise the first argument is the
            // menu code.
            if (e.Args.Count() == 0) //Nếu chạy file .exe trực tiếp
                StartupBase.Menu_Id  = "05.02.27";
            else
                StartupBase.Menu_Id = e.Args[0].ToString(); //Nếu chạy file .exe theo Menu Id

            new StartUp().Run();
            
            // After Run returns, the application shuts down unless it is hosted in a process named
            // ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            { 
                Application.Current.Shutdown();
            }
        }
    }
}
