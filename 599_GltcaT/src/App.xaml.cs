using System.Diagnostics;
using System.Linq;
using JalroTra;
using SmDefine;
using SysLib;
using System;


namespace GltcaT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {

            try
            {
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            }
            catch { }

            // The first command-line argument selects the menu; without one, "02.13.60" is used.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.60";
            var st = new StartUp();
            st.Run();

            // The application shuts down here only when not hosted in a process named ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Shutdown(0);
        }
 }
}
