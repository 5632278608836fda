/*
 * Holds static startup state shared across the program: menu id, system object, language code and
 * a cached option. FastLoader stores the system object and parameters, reads M_LAN and then calls
 * the virtual Run, which only happens when a system object is given. Exceptions thrown there are
 * logged through ErrorLog.CatchMessage, not rethrown.
 */
using System;
using SysLib;

namespace JalroTra
{
    public partial class StartupBase
    {
        public static string Menu_Id;
        public static SysObject SysObj;
        public static string M_LAN = "V";

        private static string _ma_nt0 = "";
        public static string M_MA_NT0
        {
            get
            {
                // Cached after the first non-empty read; while SysObj is null or the option is
                // empty, the getter returns an empty string and reads again on the next call.
                if (_ma_nt0 != "")
                    return _ma_nt0;
                if (SysObj != null)
                    _ma_nt0 = Sys.Option["M_MA_NT0"].ToString();
                return _ma_nt0;
            }
        }

        public static string Namespace;

        public int RunState { get; set; }

        public StartupBase()
        {
            if (SysObj != null)
            {
                M_LAN = Sys.Option["M_LAN"].ToString();
            }
            Sys.Reset();
        }

        public virtual void Run()
        {
            Namespace = "JalroTra";
        }

        public static bool IsDoWaiting = true;

        public event EventHandler DerivedEvent;

        public object[] Parameters;

        public virtual void FastLoader(Object[] parameters, SysObject SysO)
        {
            try
            {
                SysObj = SysO;
                Parameters = parameters;
                // The first parameter as text, or empty when no parameters are passed.
                Menu_Id = parameters.Length > 0 ? parameters[0].ToString() : "";
                RunState = 2016;
                if (SysObj != null)
                {
                    M_LAN = Sys.Option["M_LAN"].ToString();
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
