using System;
using System.Data;
using SmErrorLib;

namespace SysLib.SysUtil
{
    /// <summary>
    /// Stand-in for the client of the vendor's tax-code service (company details and trading
    /// status by tax code, captcha upload). The service and its address are not part of the source
    /// and cannot be reached here: every lookup fails as a network failure would, and the callers
    /// show their "no connection" message.
    /// </summary>
    public static class Mst
    {
        public static DataTable GetInfo(string mst)
        {
            throw Unavailable();
        }

        public static DataTable CheckStatus(string mstList)
        {
            throw Unavailable();
        }

        /// <summary>
        /// Runs in the background after a list is shown: a failure is only written to the log.
        /// </summary>
        public static void UpdateStatus(string mstList)
        {
            ErrorLog.Write(Unavailable());
        }

        internal static Exception Unavailable()
        {
            return new InvalidOperationException("The tax-code service is not available here.");
        }
    }

    public static class Capt
    {
        public static void Upload(string svg, string value)
        {
            throw Mst.Unavailable();
        }
    }
}
