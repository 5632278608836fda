/*
 * Main builds App by hand, wires Startup and runs it. Startup fills StartupBase.SysObj through the
 * remoting client, takes Menu_Id from the first argument or a fixed default, then runs StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using System.Windows.Threading;

namespace GLSD2
{
    public partial class App : Application
    {
        #region Progress

        public void InitializeComponent()
        {
            this.Startup += new StartupEventHandler(this.Application_Startup);
        }
        [STAThread()]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
        #endregion

        private void Application_Startup(object sender, StartupEventArgs e)
        {

            // SysObj must be filled before StartUp.Run, which reads options through it.
            SysLib.RemotingClient.InitClientRemoteObject(ref  JalroTra.StartupBase.SysObj);

            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "03.02.28";
            StartUp r = new StartUp();
            r.Run();
        }
    }
}
