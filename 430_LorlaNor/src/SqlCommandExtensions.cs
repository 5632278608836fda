using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SysLib;

namespace LorlaNor
{
    /// <summary>
    /// Runs a command on the module's SysObject (StartupBase.SysObj), for code that writes
    /// cmd.ExcuteReader() in place of StartupBase.SysObj.ExcuteReader(cmd).
    /// </summary>
    public static class SqlCommandExtensions
    {
        public static DataSet ExcuteReader(this SqlCommand cmd)
        {
            return StartupBase.SysObj.ExcuteReader(cmd);
        }

        public static int ExcuteNonQuery(this SqlCommand cmd)
        {
            return StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        public static object ExcuteScalar(this SqlCommand cmd)
        {
            return StartupBase.SysObj.ExcuteScalar(cmd);
        }

        /// <summary>
        /// The option the name gives, read through sysObj (SysObject.GetOption), as text;
        /// a missing option reads as "".
        /// </summary>
        public static string GetValueOption(this SqlCommand cmd, string name, SysObject sysObj)
        {
            object value = sysObj.GetOption(name);
            return value == null ? "" : value.ToString();
        }
    }
}
