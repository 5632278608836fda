/*
 * Holds process-wide cached connection settings and a lazily created database object, and runs SQL
 * commands through that object. ServiceName and Database both depend on DatabaseHost, and every
 * execute helper goes through Database, so the first query triggers initialization. Failures are
 * swallowed: queries yield null or do nothing rather than throwing.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using App;

namespace SysLib
{
    internal partial class SysEnv
    {
        internal const byte AccessLevelRead = 1;
        internal const byte AccessLevelWrite = 2;

        static string strServerMachineName = "";
        static string strServerName = "";
        static SysObject _SysObject = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static string _M_LAN;

        internal static string LanAddress { get => _M_LAN; set => _M_LAN = value; }
        internal static string DatabaseHost
        {
            get
            {
                if (strServerMachineName != null)
                    return strServerMachineName;
                strServerMachineName = c106ac3e934d835aa361bb0b6c6662a44.c992c36301228ca5fa2a71a1c88476efa(InstanceHolder066.c24ce759bf1eaf53259751f9c9accb0ea());
                // Keeps the text up to and including the first occurrence of the separator; if it
                // is not found, IndexOf gives -1, so iPos is 0 and the result is empty.
                int iPos = strServerMachineName.IndexOf(StringTable.ReadString(833)) + 1;
                strServerMachineName = strServerMachineName.Substring(0, iPos);
                return strServerMachineName;
            }
        }
        internal static string ServiceName
        {
            get
            {
                // A non-empty name counts as cached; when no database is available or the lookup
                // gives an empty name, the fallback string is stored instead.
                if (strServerName != "")
                    return strServerName;
                if (Database != null)
                    strServerName = ElmCache.c992c36301228ca5fa2a71a1c88476efa(c36e74b82aceee01a98e093870ab72ace.c992c36301228ca5fa2a71a1c88476efa(InstanceHolder117.c992c36301228ca5fa2a71a1c88476efa(Database, StringTable.ReadString(836))));
                if (strServerName == "")
                    strServerName = StringTable.ReadString(857);
                return strServerName;
            }
        }
        internal static SysObject Database
        {
            get
            {
                try
                {
                    // The object is created on first access from DatabaseHost; if creation throws,
                    // the field stays null and null is returned, so the next access tries again.
                    if (_SysObject == null)
                        fInit(ref _SysObject, DatabaseHost);
                    return _SysObject;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        internal static DataSet ExecuteDataSet(string strSQL)
        {
            return ExecuteDataSet(new SqlCommand(strSQL));
        }

        internal static DataSet ExecuteDataSet(SqlCommand cmdSQL)
        {
            try
            {
                // Null covers both a missing database and any exception, so callers cannot tell a
                // failed query from an unavailable connection.
                if (Database == null)
                    return null;
                DataSet res = Database.Run(cmdSQL);
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static void ExecuteNonQuery(string strSQL)
        {
            ExecuteNonQuery(new SqlCommand(strSQL));
        }

        internal static void ExecuteNonQuery(SqlCommand cmdSQL)
        {
            try
            {
                if (Database == null)
                    return;
                // The affected-row count is discarded, and failures leave no trace for the caller.
                int res = Database.RC(cmdSQL);
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
