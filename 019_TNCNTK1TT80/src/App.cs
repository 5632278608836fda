using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System;
using LorlaNor;

using System.Data.SqlClient;
using System.Linq;
using System.Diagnostics;
using SmReport;
using SysLib;

namespace TNCNTK1_TT80
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // The remote system object must be set up before StartUp runs.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Tham số truyền vào ko có mặc định là 60.04.10
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "60.04.10";
            StartUp sts = new StartUp();
            sts.Run();
            // When launched on its own, the process exits once the report finishes. Under
            // ZalnoVel it keeps running.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                this.Shutdown(0);
        }
    }
}
