/*
 * Starts the application by connecting the shared remote system object and reading the base
 * currency and language options from it. It takes the menu id from the first command-line
 * argument, or a fixed default when there are none, and then runs StartUp. The static caption
 * properties choose Vietnamese text when Language is "V" and English text otherwise.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;
using System.Diagnostics;

namespace FABtpbts
{
    public partial class App : Application
    {
        public static string Ma_nt0 = "VND";
        public static string Language = "V";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // These options must be read after the remote object is initialised, because every
            // later caption and check depends on them.
            Ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
            Language = StartupBase.SysObj.GetOption("M_LAN").ToString();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.01.02";
                     
            new StartUp().Run();
            // Outside the ZalnoVel host, the application shuts down once Run returns.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Current.Shutdown();
        }
        public static string FcCaption
        {
            get
            {
                if (Language == "V") return "Ngoại tệ";
                return "Fc";
            }
        }
        public static string ReportTypeCaption
        {
            get
            {
                if (Language == "V") return "Mẫu " + Ma_nt0 + "/Ngoại tệ";
                return "Report form " + Ma_nt0 + "/Fc";
            }
        }
    }
}
