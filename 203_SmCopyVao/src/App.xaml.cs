/*
 * Connects the shared remote system object, picks the menu id, then hands control to StartUp,
 * which shows the copy form.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor;
using SmReport;
using System.Data.SqlClient;
using JalroTra;
using SmCopyVao;

namespace SmCopyVao
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            // With no command-line arguments the menu id falls back to "01.03.12".
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.03.12";
            (new StartUp()).Run();


        }
    }

}
