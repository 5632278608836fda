using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;


namespace Glso32
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
        	// Fills the shared SysObj that every later lookup depends on.
        	RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
        	
        	StartUp oStartup = new StartUp();
        	
            //======Giá trị căn bản của chương trình PHẢI ĐƯỢC GÁN =============
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.04.70";
            // Run reads SysObj and Menu_Id, so both must be assigned before this call.
            oStartup.Run();
        }
    }
}
