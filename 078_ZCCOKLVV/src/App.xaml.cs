/*
 * Connects StartupBase.SysObj through SysLib remoting before creating StartUp. This order matters
 * because StartUp.Run reads its options and forms through that object. Control then passes to Run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SysLib;
using LorlaNor;
using SmErrorLib;
using SmDefine;
using SmReport;
using System.Windows.Markup;
using JalroTra;
using LordeVik;
using System.Data.SqlClient;

namespace ZCCOKLVV
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp c = new StartUp();
            // With no command-line argument, the menu id defaults to "10.03.06".
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "10.03.06";
            c.Run();
        }
    }
}
