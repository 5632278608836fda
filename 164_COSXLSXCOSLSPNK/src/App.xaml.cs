/*
 * Startup handler that connects the shared remote system object, takes the menu id from the first
 * command-line argument or uses "12.12.01" when there is none, then hands control to StartUp.Run.
 * Any exception is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using DalnoLio;

namespace COSXLSX.COSLSPNK
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
                var str = new StartUp(); DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.12.01";

                str.Run();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
