/*
 * Sets up the shared remote system object, picks the menu code from the first command-line
 * argument and runs the report start-up.
 */
using System;
using System.Linq;
using System.Windows;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using SmReport;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SysLib;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.Win32;
namespace Glgsso4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The shared system object is set up first because Run reads its options and system
            // variables.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartUp frm = new StartUp();
            // With no arguments the menu code falls back to "02.05.15".
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.05.15";
            frm.Run();
            Shutdown();
        }        
    }
}
