// Stand-in for SmTCT, the tax-authority e-invoice portal client, written for this project because
// the client is not part of the source. No portal can be reached here: every call sends nothing and
// answers as a failed call, never as a success; the trial allowance is never granted.
using System;
using System.Net;

namespace SmTCT
{
    public static class Hddr
    {
        // Not JSON, not "OK", and without the throttling texts the callers retry on.
        internal const string Failed = "The tax authority's e-invoice portal is not available here (SmTCT stand-in), nothing was asked.";

        /// <summary>
        /// Signs an account in to the portal (SOImexInv's FrmLogin): no portal can be reached here,
        /// so it fails as a lost connection does.
        /// </summary>
        public static bool Login(string user, string password)
        {
            throw new WebException("The tax authority's e-invoice portal cannot be reached here (SmTCT stand-in), nothing was asked.", WebExceptionStatus.ConnectFailure);
        }

        /// <summary>The callers read "OK" as a downloaded file; this reply is a failure.</summary>
        public static string DownloadFile(string token, string mst_ban, string kh_mau_hd, string so_seri, string so_ct, string file_zip, string ttxly)
        {
            return Failed;
        }

        /// <summary>The callers take only a JSON object as detail; this reply is a failure text.</summary>
        public static string GetInvDetail(string token, string mst_ban, string kh_mau_hd, string so_seri, string so_ct, string ttxly)
        {
            return Failed;
        }

        /// <summary>The callers take only a JSON object as a page of the list; this reply is a failure text.</summary>
        public static string GetIssuedInvoiceList(string token, DateTime ngay_ct1, DateTime ngay_ct2, string mst_mua, string mau_so, string so_seri, string so_ct, string trang_thai_hd, string ktr, string state)
        {
            return Failed;
        }
    }

    public static class Hddv
    {
        /// <summary>Whether the trial allowance covers the period: it is the portal's to grant, so never here.</summary>
        public static bool CanGetInvoice(DateTime ngay_ct1, DateTime ngay_ct2)
        {
            return false;
        }
    }
}
