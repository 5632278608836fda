using System;
using System.Linq;
using System.Windows;
using SysLib;
using JalroTra;

namespace Inctkk
{
    /// <summary>  This file defines a class that provides application-scope   
   /// logic and events. It can be used to track and store information across 
   /// the entire application, such as application-level command handlers, 
   /// resources, event sequences and state information 
   /// </summary>       
   public partial class App : Application
    {
        /// <summary>
        /// Lệnh toàn cục ở cấp ứng dụng
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // The shared SysObj is filled first because StartUp reads it throughout.
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj); 
                StartUp oStartUp = new StartUp();  
				// With no command-line argument the menu id falls back to "08.01.35". Run reads
				// Menu_Id, so it must be set before oStartUp.Run().
				StartupBase.Menu_Id = e.Args.Count()>0 ? e.Args[0].ToString() :"08.01.35"; 
                oStartUp.Run();
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
