using System;
using System.Data;
using System.Data.SqlClient;
using SysLib;

namespace SysReport
{
    /// <summary>
    /// SysObject members that 667's ClsReport.cs calls and SysLib's SysObject does not have,
    /// written from those calls on top of what SysObject offers.
    /// </summary>
    internal static class SysObjectExtensions
    {
        /// <summary>
        /// Runs the command with these parameters and this timeout (in seconds) instead of the
        /// SysObject's nTimeOutExecute, which is restored afterwards.
        /// </summary>
        internal static int ExcuteNonQueryTimeOut(this SysObject sysObj, SqlCommand cmd, int timeout, params SqlParameter[] parameters)
        {
            foreach (SqlParameter parameter in parameters)
                cmd.Parameters.Add(parameter);
            int saved = sysObj.nTimeOutExecute;
            sysObj.nTimeOutExecute = timeout;
            try
            {
                return sysObj.ExcuteNonQuery(cmd);
            }
            finally
            {
                sysObj.nTimeOutExecute = saved;
            }
        }

        internal static string LocalComputerName(this SysObject sysObj)
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Drops the copy of a report layout cached in table dmbc (rpt_data, hash_code), so that a
        /// layout just saved in the designer is not replaced by the older cached one. Ids that are
        /// not numbers have no cached copy.
        /// </summary>
        internal static void DelDataCache(this SysObject sysObj, string reportId)
        {
            int id;
            if (!int.TryParse((reportId ?? "").Trim(), out id)) return;
            SqlCommand cmd = new SqlCommand("update dmbc set rpt_data = null, hash_code = null where id = @id");
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            sysObj.ExcuteNonQuery(cmd);
        }
    }
}
