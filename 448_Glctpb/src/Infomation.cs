/*
 * Cmd exposes the configuration row Info as strings. Title and Bar pick the Vietnamese or the
 * second column by StartupBase.M_LAN, and Fields splits the browse column list chosen by language
 * and ReportType on '|'. Info has to be assigned before any of these properties is read. Options
 * loads the base currency, language and period dates from the system object in Load.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;

namespace Glctpb
{
	static class Cmd
	{
		public static string Title
		{
			get
			{
                if (StartupBase.M_LAN == "V")
					return Info["title"].ToString();

				return Info["title2"].ToString();
			}
		}

		public static string Bar
		{
			get
			{
                if (StartupBase.M_LAN == "V")
					return Info["bar"].ToString();

				return Info["bar2"].ToString();
			}
		}
        
        public static string Procedure
        {
            get
            {
                return Info["procedure"].ToString();
            }
        }
        
        public static string Store_proc
        {
            get
            {
                return Info["store_proc"].ToString();
            }
        }

        static string[] _fields = null;

        public static string Vbrowse1
        {
            get
            {
                return Info["Vbrowse1"].ToString();
            }
        }

        public static string Vbrowse2
        {
            get
            {
                return Info["Vbrowse2"].ToString();
            }
        }

        public static string Ebrowse1
        {
            get
            {
                return Info["Ebrowse1"].ToString();
            }
        }

        public static string Ebrowse2
        {
            get
            {
                return Info["Ebrowse2"].ToString();
            }
        }

        public static string Rep_file
        {
            get
            {
                return Info["rep_file"].ToString();
            }
        }

        public static string Parameter
        {
            get
            {
                return Info["parameter"].ToString();
            }
        }

        public static string[] Fields
        {
            get
            {
                // Fields is computed once and cached, so later changes to ReportType, Info or the
                // language don't change what it returns.
                if (_fields != null)
                    return _fields;

                string arr;
                if (StartupBase.M_LAN == "V")
                    arr = ReportType == 1 ? Vbrowse1 : Vbrowse2 ;
                else
                    arr = ReportType == 1 ? Ebrowse1 : Ebrowse2;
                
                _fields = arr.Split('|');
                return _fields;
            }
        }

        static DataRow _info;
        internal static DataRow Info
        {
            get { return _info; }
            set { _info = value; }
        }

        static int _ReportType = 1;
        internal static int ReportType
        {
            get { return _ReportType; }
            set { _ReportType = value; }
        }
		
    }

    static class Options
    {
        /// <summary>
        /// VND holds only until Load reads M_MA_NT0.
        /// </summary>
        public static string Ma_nt0 = "VND";
        public static string Language = StartupBase.M_LAN;
        public static string ReportID = "";
        public static string ReportGroup = "";

        private static String Ip_gia, Ip_gia_nt, Ip_tien, Ip_tien_nt, Ip_sl;
        private static string Num_separator;
        public static DateTime  M_ngay_ky1, M_ngay_ks;

        internal static void Load(SysLib.SysObject sysObj)
        {
            Ma_nt0   = (string)sysObj.GetOption("M_MA_NT0");
            Language = StartupBase.M_LAN;
            // These are direct casts, so both variables must hold DateTime values, or Load throws
            // before reaching the try block.
            M_ngay_ky1 = (DateTime)sysObj.GetSysVar("M_NGAY_KY1");
            M_ngay_ks  = (DateTime)sysObj.GetSysVar("M_NGAY_KS");
            // Failures while reading the formatting options are swallowed, and the earlier values,
            // null at first, stay in place.
            try
            {   Num_separator = (string)sysObj.GetOption("M_NUM_SEPARATOR");
                Ip_gia= (string)sysObj.GetOption("M_IP_GIA");
                Ip_gia_nt= (string)sysObj.GetOption("M_IP_GIA_NT");
                Ip_tien= (string)sysObj.GetOption("M_IP_TIEN");
                Ip_tien_nt= (string)sysObj.GetOption("M_IP_TIEN_NT");
                Ip_sl= (string)sysObj.GetOption("M_IP_SL");
            }
            catch(Exception ){}
        }
    }
}
