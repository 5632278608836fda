/*
 * Connects the remoting client into StartupBase.SysObj, takes the menu id from the first
 * command-line argument or a built-in default, then hands control to StartUp.Run, which drives the
 * rest of the program.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;
using Microsoft.Win32;
using System.Data.SqlClient;

namespace ZCCOTHDTOAN
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj must be connected before Run, because Run reads the command row and the
            // options through it.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.05.12";// "Command Menu_Id" khai báo trong bảng smControl_Panel, rồi khai báo tiếp vào bảng commandLog
            StartUp _StartUp = new StartUp();
            _StartUp.Run();
        }
    }
}
