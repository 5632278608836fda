using System.Data.SqlClient;
using SmErrorLib;

namespace Sm.SmMisc.Error
{
    /// <summary>
    /// Reports a failed SQL statement: it is written to the error log and shown to the user.
    /// </summary>
    public static class ErrorHandler
    {
        public static void SqlError(SqlException e)
        {
            ErrorLog.CatchMessage(e);
        }
    }
}
