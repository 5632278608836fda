// Written from its callers (the EInvoice actions and the providers). The invoice XML is the data the
// actions are handed, in the envelope VNPT_HSM_TT78.GenerateInvoicesXML shows (Invoices/Inv,
// ReplaceInv, AdjustInv); the password cipher is the protocol's CryptoDES; the FAST portal's own
// password encoding is the provider's and lives in the stand-in stubs/FastProxy.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using JalroTra;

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
        /// 4 replace (ReplaceInv). Every column is written under its own name; strings as text,
        /// numbers in invariant form, dates as yyyy-MM-dd, DBNull as an empty element.
        /// </summary>
        public static string GenerateInvoicesXML(int Partner, DataSet data, bool isToken, int type, string type_hd = "", int st = 0)
        {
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
                    WriteInvoice(w, master.Rows[0], detail);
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
                        WriteFields(w, row);
                        WriteProducts(w, row, detail);
                        w.WriteEndElement();
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
            }
            return sb.ToString();
        }

        private static void WriteInvoice(XmlWriter w, DataRow row, DataTable detail)
        {
            w.WriteElementString("key", row["stt_rec"].ToString().Trim());
            WriteFields(w, row);
            WriteProducts(w, row, detail);
        }

        private static void WriteProducts(XmlWriter w, DataRow master, DataTable detail)
        {
            w.WriteStartElement("Products");
            if (detail != null)
            {
                bool byKey = master.Table.Columns.Contains("stt_rec") && detail.Columns.Contains("stt_rec");
                foreach (DataRow row in detail.Rows)
                {
                    if (byKey && row["stt_rec"].ToString().Trim() != master["stt_rec"].ToString().Trim())
                        continue;
                    w.WriteStartElement("Product");
                    WriteFields(w, row);
                    w.WriteEndElement();
                }
            }
            w.WriteEndElement();
        }

        // Each column as <column>value</column>; "key" is written from stt_rec by the caller.
        private static void WriteFields(XmlWriter w, DataRow row)
        {
            foreach (DataColumn col in row.Table.Columns)
            {
                if (col.ColumnName.Equals("key"))
                    continue;
                w.WriteElementString(XmlConvert.EncodeLocalName(col.ColumnName), FormatValue(row[col]));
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
        /// Writes one row of the e-invoice log: the provider's error code, the data sent, the
        /// action and the provider's message, with the user and the time.
        /// </summary>
        public static void InsertLogHDDT(string error_code, string xml, string action, string message)
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO loghddt(error_code,xml_inv,action,mess_text,user_id,host_name,date0,time0) " +
                "VALUES (@error_code,@xml_inv,@action,@mess_text,@user_id,@host_name,@date0,@time0)");
            cmd.Parameters.Add("@error_code", SqlDbType.NVarChar).Value = error_code ?? string.Empty;
            cmd.Parameters.Add("@xml_inv", SqlDbType.NVarChar).Value = xml ?? string.Empty;
            cmd.Parameters.Add("@action", SqlDbType.NVarChar).Value = action ?? string.Empty;
            cmd.Parameters.Add("@mess_text", SqlDbType.NVarChar).Value = message ?? string.Empty;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@host_name", SqlDbType.NVarChar).Value = Environment.MachineName;
            cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            cmd.Parameters.Add("@time0", SqlDbType.NVarChar).Value = DateTime.Now.ToString("HH:mm:ss");
            StartupBase.SysObj.ExcuteNonQuery(cmd);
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
