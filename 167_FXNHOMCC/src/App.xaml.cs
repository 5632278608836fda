/*
 * Starts the program by connecting the remote system object into StartupBase.SysObj, taking the
 * menu id from the first command-line argument or a fixed default, and then running StartUp.
 */
using System;
using System.Linq;
using System.Windows;
using SysLib;
using LorlaNor;
using SmErrorLib;
using LordeVik;
using SmReport;
using JalroTra;
namespace FXNHOMCC
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            StartUp startup = new StartUp();
            if (e.Args.Count() > 0)
                StartupBase.Menu_Id = e.Args[0].ToString();
            else
                StartupBase.Menu_Id = "25.09.11";
            startup.Run();
        }
    }
}
