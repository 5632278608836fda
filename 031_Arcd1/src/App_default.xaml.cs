/*
 * Starts the report program: connects the shared remoting object, takes the menu id from the first
 * command-line argument, then runs StartUp. It also exposes language-dependent currency captions.
 */
namespace Arcd1
{
    using JalroTra;
    using SysLib;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
   

    public partial class App : Application
    {
        /// <summary>
        /// Home currency code; StartUp.Show overwrites it from the M_MA_NT0 option before the grids
        /// are shown.
        /// </summary>
        public static string Ma_nt0 = "VND";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.03.54";
            new StartUp().Run();
        }

        public static string FcCaption { get { return StartupBase.M_LAN == "V" ? "Ngoại tệ" : "Fc"; } }
        public static string ReportTypeCaption { get { return StartupBase.M_LAN == "V" ? "Mẫu " + Ma_nt0 + "/Ngoại tệ" : "Report form " + Ma_nt0 + "/Fc"; } }
    }

}
