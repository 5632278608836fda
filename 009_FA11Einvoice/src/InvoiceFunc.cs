// DataResStruct is written from its callers. The other members are stand-ins: the invoice XML
// layouts, the password cipher and the e-invoice log they stand for are not part of the source,
// so they throw NotSupportedException and code that reaches them stops there.
using System;
using System.Data;

namespace FA11Einvoice
{
    public class InvoiceFunc
    {
        private const string Missing = "FA11Einvoice.InvoiceFunc.{0} is not part of the source.";

        /// <summary>
        /// Adds the two result tables every EInvoice action returns: Tables[0] the errors
        /// (error_code, mess_text, xml_inv), Tables[1] the invoices done, with the columns the
        /// providers fill. A row in Tables[0] means the action failed.
        /// </summary>
        public static DataSet DataResStruct(DataSet ds)
        {
            DataTable error = new DataTable("error");
            foreach (string col in new[] { "error_code", "mess_text", "xml_inv" })
                error.Columns.Add(col);
            DataTable result = new DataTable("result");
            foreach (string col in new[] { "key", "stt_rec", "mau_hddt", "so_seri_hddt", "so_ct_hddt", "ngay_hddt",
                "tinh_trang_hddt", "ma_hddt", "id", "idInv", "hashValue", "transactionID", "result", "status", "xml_inv" })
                result.Columns.Add(col);
            ds.Tables.Add(error);
            ds.Tables.Add(result);
            return ds;
        }

        public static string GenerateInvoicesXML(int Partner, DataSet data, bool isToken, int type, string type_hd = "", int st = 0)
        {
            throw new NotSupportedException(string.Format(Missing, "GenerateInvoicesXML"));
        }

        public static void GetXml(string xml, ref DataSet ds)
        {
            throw new NotSupportedException(string.Format(Missing, "GetXml"));
        }

        public static void InsertLogHDDT(string error_code, string xml, string action, string message)
        {
            throw new NotSupportedException(string.Format(Missing, "InsertLogHDDT"));
        }

        public static string Encrypt(string text)
        {
            throw new NotSupportedException(string.Format(Missing, "Encrypt"));
        }

        public static string Decrypt(string text)
        {
            throw new NotSupportedException(string.Format(Missing, "Decrypt"));
        }

        public static string EncodeFastPassword(string text)
        {
            throw new NotSupportedException(string.Format(Missing, "EncodeFastPassword"));
        }
    }
}
