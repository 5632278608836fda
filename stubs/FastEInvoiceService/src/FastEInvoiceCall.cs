// Stand-in for FastEInvoiceService (FastEInvoiceCall), written for this project because the
// library is not available here. No e-invoice server can be reached here: every call sends
// nothing and answers as a failed call, never as a success.
using System.Data;
using FastEInvoiceService.Implements;

namespace FastEInvoiceService
{
    public static class FastEInvoiceCall
    {
        public static DataSet EIImportAndPublish(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string username, string pass, string url, DataSet data,
            string pattern, string serial, int convert, string language)
        {
            return EIImportAndPublish(urlFastService, customerId, networkKey, partner, account, acPass, username, pass, url, data, pattern, serial, convert, language, string.Empty);
        }

        public static DataSet EIImportAndPublish(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string username, string pass, string url, DataSet data,
            string pattern, string serial, int convert, string language, string extra)
        {
            return UnavailableService.FailedResult();
        }

        public static DataSet EIReplace(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string username, string pass, string url, DataSet data, string fkey,
            string pattern, string serial, int convert, string language)
        {
            return EIReplace(urlFastService, customerId, networkKey, partner, account, acPass, username, pass, url, data, fkey, pattern, serial, convert, language, string.Empty);
        }

        public static DataSet EIReplace(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string username, string pass, string url, DataSet data, string fkey,
            string pattern, string serial, int convert, string language, string extra)
        {
            return UnavailableService.FailedResult();
        }

        public static DataSet EIAdjustment(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string username, string pass, string url, DataSet data, string fkey,
            string pattern, string serial, int convert, string language)
        {
            return EIAdjustment(urlFastService, customerId, networkKey, partner, account, acPass, username, pass, url, data, fkey, pattern, serial, convert, language, string.Empty);
        }

        public static DataSet EIAdjustment(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string username, string pass, string url, DataSet data, string fkey,
            string pattern, string serial, int convert, string language, string extra)
        {
            return UnavailableService.FailedResult();
        }

        /// <summary>The callers count a reply whose first colon-separated part is "OK", in any case, as a cancelled invoice; this reply never is.</summary>
        public static string EIDestroy(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string username, string pass, string url, string fkey, string language)
        {
            return UnavailableService.Message;
        }

        public static string EIUpdateCustomer(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string url, DataSet data, int convertType, string language)
        {
            return EIUpdateCustomer(urlFastService, customerId, networkKey, partner, account, acPass, url, data, convertType, language, string.Empty);
        }

        /// <summary>
        /// The callers read the reply as colon-separated parts: "OK" first means success, otherwise
        /// the third part is the message. This reply is "ERR:-10:message".
        /// </summary>
        public static string EIUpdateCustomer(string urlFastService, string customerId, string networkKey, int partner,
            string account, string acPass, string url, DataSet data, int convertType, string language, string extra)
        {
            return "ERR:" + UnavailableService.ErrorCode + ":" + UnavailableService.Message;
        }
    }
}
