/*
 * Connects the shared remote system object, sets the menu id and runs StartUp; any exception
 * thrown during startup is only shown in a message box.
 */
namespace COSXLSX.COBTKCGT {
    using System;
    using System.Linq;
    
    public partial class App : System.Windows.Application {
        
        
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e) 
        {
            try
            {
                // Has to run before Run, which reads SysObj.
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp AppStarup = new StartUp();
                // The first command-line argument, if there is one, replaces the default menu id.
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.18.30";
                AppStarup.Run();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
