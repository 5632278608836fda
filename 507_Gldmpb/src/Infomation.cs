using System;
using System.Data;
using JalroTra;

namespace Gldmpb
{
    /// <summary>
    /// The menu command row of the module (Info, from SysFunc.GetCommandInfo) and what the
    /// StartUp reads of it, as in the family's Glctpb module. Info must be set first.
    /// </summary>
    static class Cmd
    {
        public static string Bar
        {
            get { return StartupBase.M_LAN == "V" ? Info["bar"].ToString() : Info["bar2"].ToString(); }
        }

        public static string Store_proc
        {
            get { return Info["store_proc"].ToString(); }
        }

        public static string Rep_file
        {
            get { return Info["rep_file"].ToString(); }
        }

        static string[] _fields = null;

        /// <summary>
        /// The browse fields of the header grid and of the detail grid, '|'-separated in
        /// Vbrowse1/Vbrowse2 (Ebrowse1/Ebrowse2 in English) by report type; read once.
        /// </summary>
        public static string[] Fields
        {
            get
            {
                if (_fields != null)
                    return _fields;
                string arr;
                if (StartupBase.M_LAN == "V")
                    arr = ReportType == 1 ? Info["Vbrowse1"].ToString() : Info["Vbrowse2"].ToString();
                else
                    arr = ReportType == 1 ? Info["Ebrowse1"].ToString() : Info["Ebrowse2"].ToString();
                _fields = arr.Split('|');
                return _fields;
            }
        }

        internal static DataRow Info { get; set; }

        static int _ReportType = 1;
        internal static int ReportType
        {
            get { return _ReportType; }
            set { _ReportType = value; }
        }
    }

    static class Options
    {
        public static string Ma_nt0 = "VND";
        public static string Language = StartupBase.M_LAN;
        public static DateTime M_ngay_ky1, M_ngay_ks;

        internal static void Load(SysLib.SysObject sysObj)
        {
            Ma_nt0 = (string)sysObj.GetOption("M_MA_NT0");
            Language = StartupBase.M_LAN;
            M_ngay_ky1 = (DateTime)sysObj.GetSysVar("M_NGAY_KY1");
            M_ngay_ks = (DateTime)sysObj.GetSysVar("M_NGAY_KS");
        }
    }
}
