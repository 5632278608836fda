using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Microsoft.Win32;

namespace DalnoLio
{
    public class StartupBase
    {
        public StartupBase()
        {
            // The language can only come from a SysObj kept from an earlier FastLoader; otherwise
            // M_LAN keeps its current value.
            if (SysObj != null) M_LAN = Sys.Option["M_LAN"].ToString();
            JoinJalroTra();
            Sys.Reset();

            // The ID depends on the application path, so copies run from different folders get
            // different taskbar identities.
            string appName = string.Format("{0}.{1}", "FA11_R09", Sys.Env.AppPath);
            appName = Sys.Data.GetMd5Hash(appName);
            Win32.SetCurrentProcessExplicitAppUserModelID(appName);
        }

        /// <summary>
        /// A stand-alone start's connection arguments { kind, Config_Path, Menu_Splash_Path }
        /// (ZalviVik's App). Kind "F" takes the connection from the file in the folder that
        /// follows (RemotingClient reads MMP_Server.xml there), when none is made yet; a splash
        /// picture that exists is shown for two seconds while the module opens.
        /// </summary>
        public StartupBase(string[] config_connection) : this()
        {
            if (config_connection.Length > 1 && config_connection[0] == "F" && SysObj == null)
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref SysObj, config_connection[1]);
                if (SysObj != null) M_LAN = Sys.Option["M_LAN"].ToString();
                JoinJalroTra();
            }
            if (config_connection.Length > 2 && System.IO.File.Exists(config_connection[2]))
                ShowSplash(config_connection[2]);
        }

        /// <summary>
        /// The folder of the connection file, the program folder (the path the ZalnoVel host
        /// hands to RemotingClient.InitClientRemoteObject).
        /// </summary>
        public static string Config_Path { get { return Sys.Env.AppPath; } }

        /// <summary>
        /// The splash picture of a stand-alone start: Splash.png in the program's Images folder.
        /// </summary>
        public static string Menu_Splash_Path { get { return System.IO.Path.Combine(System.IO.Path.Combine(Sys.Env.AppPath, "Images"), "Splash.png"); } }

        private static void ShowSplash(string path)
        {
            Window splash = new Window
            {
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(path, UriKind.Absolute)), Stretch = System.Windows.Media.Stretch.None }
            };
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += delegate { timer.Stop(); splash.Close(); };
            splash.Show();
            timer.Start();
        }

        public static string M_LAN = "V"; //Ngon ngu nhap 
        // One menu id for both bases: the stand-alone start sets it after the StartUp is made.
        public static string Menu_Id { get { return JalroTra.StartupBase.Menu_Id; } set { JalroTra.StartupBase.Menu_Id = value; } }
        public static string Ma_ct = string.Empty;//Tranf loai GD (Ma_ct)
        private static string _ma_nt0 = "";

        public static SysLib.SysObject SysObj;
        public static string Namespace;

        /// <summary>
        /// Text of the save-failed message, shown when the module's message file has no row for
        /// the id the window passes with it.
        /// </summary>
        public static string MesSave = "Lưu không thành công, kiểm tra lại dữ liệu!";

        public object[] Parameters;
        public static string M_MA_NT0
        {
            get
            {
                // An empty cache means the option has not been loaded yet, so an empty option is
                // read again on every call.
                if (_ma_nt0 != "") return _ma_nt0;
                if (SysObj != null) _ma_nt0 = Sys.Option["M_MA_NT0"].ToString();
                return _ma_nt0;
            }
        }

        public int RunState
        {
            get;
            set;
        }
        /// <summary>
        /// Only the exact code "V" counts as Vietnamese.
        /// </summary>
        public static bool IsVie { get { return M_LAN == "V"; } }

        public static bool IsDoWaiting = true;


        public virtual void Run()
        {
            Namespace = "DalnoLio";

        }
        /// <summary>
        /// LorlaNor's SysFunc and browse windows read JalroTra's StartupBase: the SysObject and
        /// language a v4 start set here are handed on to it. Without a SysObject (the ZalnoVel
        /// host makes the StartUp before FastLoader) JalroTra's is left as it is.
        /// </summary>
        private static void JoinJalroTra()
        {
            if (SysObj == null) return;
            JalroTra.StartupBase.SysObj = SysObj;
            JalroTra.StartupBase.M_LAN = M_LAN;
        }

        public virtual void FastLoader(object[] parameters, SysLib.SysObject SysO)
        {

            try
            {
                SysObj = SysO;
                Parameters = parameters;
                // An empty parameter array leaves Menu_Id empty. Any exception, including one from
                // a null array, is logged and not rethrown.
                Menu_Id = parameters.Length > 0 ? parameters[0].ToString() : "";
                RunState = 2016;
                if (SysObj != null)
                {
                    M_LAN = Sys.Option["M_LAN"].ToString();
                    JoinJalroTra();
                    Run();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }




    }
}
