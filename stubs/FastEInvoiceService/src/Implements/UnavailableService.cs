// Stand-in for FastEInvoiceService (FastEInvoiceService.Implements), written for this project
// because the library is not available here. It builds the failed answers of FastEInvoiceCall.
using System.Data;

namespace FastEInvoiceService.Implements
{
    internal static class UnavailableService
    {
        // -10 is the code the callers themselves give a failed call. The message holds no colon
        // and not the letters "ok", which the callers read as parts of a reply or as success.
        internal const string ErrorCode = "-10";
        internal const string Message = "The e-invoice service is not available here (FastEInvoiceService stand-in), nothing was sent.";

        /// <summary>
        /// The result shape the callers read: table 0 holds errors (error_code, mess_text) and
        /// table 1 holds results (key, xml_inv). The answer has one error row and no result.
        /// </summary>
        internal static DataSet FailedResult()
        {
            DataSet result = new DataSet();
            DataTable errors = result.Tables.Add("Errors");
            errors.Columns.Add("error_code");
            errors.Columns.Add("mess_text");
            DataTable results = result.Tables.Add("Results");
            results.Columns.Add("key");
            results.Columns.Add("xml_inv");
            errors.Rows.Add(ErrorCode, Message);
            return result;
        }
    }
}
