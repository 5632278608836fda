using System;
using System.Data.SqlClient;
using SmErrorLib;

namespace LordeVik
{
    /// <summary>
    /// Reports a failed database read of the browse frames: logged and shown, the caller goes on
    /// with an empty result.
    /// </summary>
    public static class ExpProvider
    {
        public static void DbException(SqlException ex)
        {
            ErrorLog.CatchMessage(ex);
        }
    }

    public static class ExceptionProvider
    {
        public static void DbException(Exception ex)
        {
            ErrorLog.CatchMessage(ex);
        }
    }
}
