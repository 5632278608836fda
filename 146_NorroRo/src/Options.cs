/*
 * Static store of program options and system variables that Load reads from the passed SysObject.
 * Ma_nt0 and Language keep their initial values until Load runs. The two date variables are cast
 * outside the try, so a failure there escapes Load. Failures while reading the separator and the
 * Ip_ options are swallowed, which keeps the values read before the failure and leaves the rest
 * unchanged.
 */
using System;
using SysLib;
using JalroTra;

namespace NorroRo
{
    static class Options
    {
        public static string Ma_nt0 = "VND";
        static string Ip_gia;
        static string Ip_gia_nt;
        static string Ip_tien;
        static string Ip_tien_nt;
        static string Ip_sl;
        static string Num_separator;

        public static string Language = StartupBase.M_LAN;

        public static DateTime M_ngay_ky1, M_ngay_ks;

        internal static void Load(SysObject sysObj)
        {
            Ma_nt0 = (string)sysObj.GetOption("M_MA_NT0");
            Language = StartupBase.M_LAN;

            M_ngay_ky1 = (DateTime)sysObj.GetSysVar("M_NGAY_KY1");
            M_ngay_ks = (DateTime)sysObj.GetSysVar("M_NGAY_KS");

            try
            {
                Num_separator = (string)sysObj.GetOption("M_NUM_SEPARATOR");
                
                Ip_gia = (string)sysObj.GetOption("M_IP_GIA");
                Ip_gia_nt = (string)sysObj.GetOption("M_IP_GIA_NT");
                Ip_tien = (string)sysObj.GetOption("M_IP_TIEN");
                Ip_tien_nt = (string)sysObj.GetOption("M_IP_TIEN_NT");
                Ip_sl = (string)sysObj.GetOption("M_IP_SL");
            }
            catch
            {
            }
        }

        public static string ReportID = "";
        public static string ReportGroup = "";
    }
}
