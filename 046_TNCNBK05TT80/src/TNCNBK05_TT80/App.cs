/*
 * Connects the remoting client to the shared system object, takes the menu id from the first
 * command-line argument or falls back to "60.04.13", then runs the report startup.
 */
using JalroTra;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using SysLib;
using System;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static LorlaNor.SysFunc;

namespace TNCNBK05_TT80;

public partial class App : Application
{
    private void Application_Startup(object sender, StartupEventArgs e)
    {
        RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
        StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.04.13";

        var obj = new StartUp();
        obj.Run();
    }
}
