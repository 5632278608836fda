/*
 * On startup, fills the shared StartupBase fields with the remote client object and the menu ID,
 * then passes control to StartUp.
 */
using System;
using System.Linq;
using System.Windows;

namespace INBK1X2
{
    public partial class App : Application
    {
        public void Application_Startup(object sender, StartupEventArgs e)
        {
            //Create remote connection object
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                         
            //Read start parameter: 0.Menu ID
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.04.12";

            StartUp con = new StartUp();            
            // Runs only after SysObj and Menu_Id are set; with no arguments, Menu_Id is
            // "02.04.12".
            con.Run();
        }
    }
}
