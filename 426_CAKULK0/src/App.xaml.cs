/*
 * Connects the shared system object over remoting, then runs the StartUp flow for the menu id. Any
 * exception stops startup with its message shown.
 */
namespace CAKULK0
{
    using System;
    using System.Windows;
    using System.Linq; 
    using LorlaNor;
    using SysLib;
    using JalroTra;
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            { 
                RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp smartForm = new StartUp();
                // The first command-line argument is the menu id; without arguments a fixed
                // default id is used.
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "hm.bc.t5";
                smartForm.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
