/*
 * Exposes one configuration row, Info, as named string properties for the rest of the screen.
 * Title and Bar read the plain column when StartupBase.M_LAN is "V" and the column ending in 2
 * otherwise. Fields picks one of four browse column lists from the language and ReportType, splits
 * it on '|' and caches the array. Info must be assigned before any property is read, because every
 * getter indexes it directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using JalroTra;

namespace NorroRo
{
    internal static class Cmd
    {
        static Cmd()
        {
            // Defaults to 1, so Fields uses the Vbrowse1 or Ebrowse1 list until a caller sets
            // another value.
            ReportType = 1;
        }

        internal static DataRow Info { get; set; }

        internal static int ReportType { get; set; }

        public static string Title
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                {
                    return Info["title"].ToString();
                }

                return Info["title2"].ToString();
            }
        }

        public static string Bar
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                {
                    return Info["bar"].ToString();
                }

                return Info["bar2"].ToString();
            }
        }

        public static string Procedure { get { return Info["procedure"].ToString(); } }

        public static string Store_proc { get { return Info["store_proc"].ToString(); } }
        
        public static string Vbrowse1 {get {return Info["Vbrowse1"].ToString(); }}

        public static string Vbrowse2 { get { return Info["Vbrowse2"].ToString(); } }

        public static string Ebrowse1 { get { return Info["Ebrowse1"].ToString(); } }

        public static string Ebrowse2 { get { return Info["Ebrowse2"].ToString(); } }

        public static string Rep_file { get { return Info["rep_file"].ToString(); } }

        public static string Parameter { get { return Info["parameter"].ToString(); } }

        /// <summary>
        /// Cache filled on the first read of Fields; nothing in this class clears it.
        /// </summary>
        private static string[] _fields;
        public static string[] Fields
        {
            get
            {
                // After the first read the cached array is returned as it is, so later changes to
                // ReportType or M_LAN do not change the result.
                if (_fields != null)
                {
                    return _fields;
                }

                var fieldList = "";
                if (StartupBase.M_LAN == "V")
                {
                    if (ReportType == 1)
                    {
                        fieldList = Vbrowse1;
                    }
                    else
                    {
                        fieldList = Vbrowse2;
                    }
                }
                else
                {
                    if (ReportType == 1)
                    {
                        fieldList = Ebrowse1;
                    }
                    else
                    {
                        fieldList = Ebrowse2;
                    }
                }

                // Split keeps empty entries: a list "a|b|" gives three items, the last one empty.
                _fields = fieldList.Split('|');
                return _fields;
            }
        }
    }
}
