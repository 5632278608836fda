// Stand-in for SysLib.SysUtil, the client of the vendor's tax-code service (company details and trading
// status by tax code, captcha upload), written for this project because the client and the service are
// not part of the source. No service can be reached here: every lookup fails as a network failure
// would, naming the tax codes it was asked for, and the callers show their "no connection" message.
using System;
using System.Data;
using System.Net;
using SmErrorLib;

namespace SysLib.SysUtil
{
    public static class Mst
    {
        public static DataTable GetInfo(string mst)
        {
            throw Unavailable(mst);
        }

        public static DataTable CheckStatus(string mstList)
        {
            throw Unavailable(mstList);
        }

        /// <summary>
        /// Runs in the background after a list is shown: a failure is only written to the log.
        /// </summary>
        public static void UpdateStatus(string mstList)
        {
            ErrorLog.Write(Unavailable(mstList));
        }

        internal static Exception Unavailable(string request)
        {
            return new WebException("The tax-code service cannot be reached here (" + request + ").", WebExceptionStatus.ConnectFailure);
        }
    }

    public static class Capt
    {
        public static void Upload(string svg, string value)
        {
            throw Mst.Unavailable(value);
        }
    }
}
