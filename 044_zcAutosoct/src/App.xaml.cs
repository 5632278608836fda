/*
 * Starts the application: Main wires the Startup handler before Run, and that handler sets up the
 * remote object in StartupBase.SysObj, picks the menu id, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;

namespace zcAutoso_ct
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //Create remoting channel
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            //Check menu id 
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "02.60.20";

            new StartUp().Run();
        }

        #region Windows maded
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
        }


        [System.STAThread()]
        public static void Main()
        {
            zcAutoso_ct.App app = new zcAutoso_ct.App();
            app.InitializeComponent();
            app.Run();
        }
        #endregion
    }
}
