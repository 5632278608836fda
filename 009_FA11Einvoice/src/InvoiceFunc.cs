// Written from its callers (the EInvoice actions and the providers). The invoice XML is the data the
// actions are handed, mapped through the provider's template in the envelope
// VNPT_HSM_TT78.GenerateInvoicesXML shows (Invoices/Inv, ReplaceInv, AdjustInv); the password cipher is the protocol's CryptoDES; the FAST portal's own
// password encoding is the provider's and lives in the stand-in stubs/FastProxy.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using JalroTra;
using SmErrorLib;

namespace FA11Einvoice
{
    public class InvoiceFunc
    {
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

        /// <summary>
        /// The XML of the invoices in data: Tables[0] the master rows (keyed by stt_rec), Tables[1]
        /// the detail rows, matched to their master by stt_rec when both tables carry it. st picks
        /// the envelope the callers send: 0 issue (Invoices/Inv/Invoice), 3 adjust (AdjustInv),
        /// 4 replace (ReplaceInv). The fields are mapped through the provider's template file, as
        /// VNPT_HSM_TT78.GenerateInvoicesXML maps them: each child of the template's
        /// /Invoices/Inv/Invoice (and of its Products/Product for the details) is an output element,
        /// and its text names the source column (an empty text writes an empty element). Values are
        /// written as text, numbers in invariant form, dates as yyyy-MM-dd, DBNull as empty.
        /// </summary>
        public static string GenerateInvoicesXML(int Partner, DataSet data, bool isToken, int type, string type_hd = "", int st = 0)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(StartupBase).Assembly.Location), TemplateFile(Partner, isToken));
            XmlDocument template = new XmlDocument();
            template.Load(path);
            XmlNode invoiceMap = template.SelectSingleNode("/Invoices/Inv/Invoice");
            if (invoiceMap == null)
                throw new InvalidOperationException("The template " + path + " has no /Invoices/Inv/Invoice element.");
            XmlNode productMap = invoiceMap.SelectSingleNode("Products/Product");
            DataTable master = data.Tables[0];
            DataTable detail = data.Tables.Count > 1 ? data.Tables[1] : null;
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8 };
            using (XmlWriter w = XmlWriter.Create(sb, settings))
            {
                if (st == 3 || st == 4)
                {
                    // One adjusting or replacing invoice per call, as the callers send.
                    w.WriteStartElement(st == 3 ? "AdjustInv" : "ReplaceInv");
                    WriteInvoice(w, master.Rows[0], detail, invoiceMap, productMap);
                    w.WriteEndElement();
                }
                else
                {
                    w.WriteStartElement("Invoices");
                    foreach (DataRow row in master.Rows)
                    {
                        w.WriteStartElement("Inv");
                        w.WriteElementString("key", row["stt_rec"].ToString().Trim());
                        w.WriteStartElement("Invoice");
                        WriteFields(w, row, invoiceMap);
                        WriteProducts(w, row, detail, productMap);
                        w.WriteEndElement();
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
            }
            return sb.ToString();
        }

        // The provider's template beside the StartupBase assembly, in the folder its own client
        // reads: VNPT's named by M_TEMPLATE_VNPT, under VNPT\HSM_TT78 when no token signs (the
        // HSM path VNPT_HSM_TT78 serves); the other providers' Invoices.xml, the file ThaiSon's
        // client reads and FAST, SInvoice and M-Invoice2 fall back to.
        private static string TemplateFile(int Partner, bool isToken)
        {
            switch (Partner)
            {
                case (int)enumNhaCungCap.VNpt:
                    return Path.Combine(isToken ? @"Template\Invoice\VNPT" : @"Template\Invoice\VNPT\HSM_TT78",
                        StartupBase.SysObj.GetSysVar("M_TEMPLATE_VNPT").ToString().Trim());
                case (int)enumNhaCungCap.ThaiSon:
                case (int)enumNhaCungCap.ThaiSon2:
                    return @"Template\Invoice\ThaiSon\Invoices.xml";
                case (int)enumNhaCungCap.Bkav:
                    return @"Template\Invoice\M-Invoice\Invoices.xml";
                case (int)enumNhaCungCap.BPhongDulieu:
                    return @"Template\Invoice\FAST\Invoices.xml";
                case (int)enumNhaCungCap.Minvoice:
                    return @"Template\Invoice\M-Invoice2\Invoices.xml";
                default:
                    return @"Template\Invoice\SInvoice\Invoices.xml";
            }
        }

        private static void WriteInvoice(XmlWriter w, DataRow row, DataTable detail, XmlNode invoiceMap, XmlNode productMap)
        {
            w.WriteElementString("key", row["stt_rec"].ToString().Trim());
            WriteFields(w, row, invoiceMap);
            WriteProducts(w, row, detail, productMap);
        }

        private static void WriteProducts(XmlWriter w, DataRow master, DataTable detail, XmlNode productMap)
        {
            w.WriteStartElement("Products");
            if (detail != null && productMap != null)
            {
                bool byKey = master.Table.Columns.Contains("stt_rec") && detail.Columns.Contains("stt_rec");
                foreach (DataRow row in detail.Rows)
                {
                    if (byKey && row["stt_rec"].ToString().Trim() != master["stt_rec"].ToString().Trim())
                        continue;
                    w.WriteStartElement("Product");
                    WriteFields(w, row, productMap);
                    w.WriteEndElement();
                }
            }
            w.WriteEndElement();
        }

        // Each field element of the template (its Products and "key", written by the caller, left
        // out) as <element>value of the column its text names</element>. A named column the row
        // lacks throws, as in VNPT_HSM_TT78; the callers report it as the action's error.
        private static void WriteFields(XmlWriter w, DataRow row, XmlNode map)
        {
            foreach (XmlNode field in map.ChildNodes)
            {
                if (field.NodeType != XmlNodeType.Element || field.Name.Equals("key") || field.Name.Equals("Products"))
                    continue;
                string column = field.InnerText.Trim();
                w.WriteElementString(field.Name, column == string.Empty ? string.Empty : FormatValue(row[column]));
            }
        }

        private static string FormatValue(object value)
        {
            if (value == null || value == DBNull.Value)
                return string.Empty;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (value is IFormattable)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString().Trim();
        }

        /// <summary>
        /// Hands the XML the action sent back with its result, in xml_inv, which the callers store
        /// with its hash: a result row (Tables[1]) gets it where the provider left none or only its
        /// "OK" mark, an error row (Tables[0]) where it has none. An action that sent no XML leaves
        /// the result as the provider returned it.
        /// </summary>
        public static void GetXml(string xml, ref DataSet ds)
        {
            if (string.IsNullOrEmpty(xml) || ds == null)
                return;
            if (ds.Tables.Count > 1)
            {
                DataTable result = ds.Tables[1];
                if (!result.Columns.Contains("xml_inv"))
                    result.Columns.Add("xml_inv");
                foreach (DataRow row in result.Rows)
                {
                    string held = row["xml_inv"].ToString().Trim();
                    if (held == string.Empty || held == "OK")
                        row["xml_inv"] = xml;
                }
            }
            if (ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains("xml_inv"))
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                    if (string.IsNullOrEmpty(row["xml_inv"].ToString()))
                        row["xml_inv"] = xml;
            }
        }

        /// <summary>
        /// Writes one entry of the e-invoice log: the provider's error code and message, and the
        /// data sent, under the action's name. The tree's one such table, request_sinvoice (213's
        /// CreateRequest.InsertLog), keeps an SInvoice HTTP call (URL, method, content type, reply)
        /// and has no column for the action or error code, so the entry goes to the program's error
        /// log (SmErrorLib's ErrorLog), which stamps the time.
        /// </summary>
        public static void InsertLogHDDT(string error_code, string xml, string action, string message)
        {
            ErrorLog.AddMsg(string.Format("{0} {1}{2}{3}", error_code, message, Environment.NewLine, xml), action);
        }

        /// <summary>A password as the program stores it (the protocol's CryptoDES).</summary>
        public static string Encrypt(string text)
        {
            return CryptoDES.Encrypt(text);
        }

        /// <summary>
        /// A stored password in plain text. A value that does not decrypt is reported in the
        /// answer, "ERR:-1:message", which CheckPass reads as a wrong password.
        /// </summary>
        public static string Decrypt(string text)
        {
            try
            {
                return CryptoDES.Decrypt(text);
            }
            catch (Exception ex)
            {
                return "ERR:-1:" + ex.Message.Replace(":", " ");
            }
        }

        /// <summary>A password as the FAST portal stores it: the portal's encoding (stand-in).</summary>
        public static string EncodeFastPassword(string text)
        {
            return Crypto.EncodePassword(text);
        }
    }
}
