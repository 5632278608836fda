/*
 * Sends invoice requests to a SOAP web service over HTTP POST and turns each reply into the
 * two-table result DataSet made by InvoiceFunc.DataResStruct: Tables[0] holds error_code/mess_text
 * rows and Tables[1] holds per-invoice result rows. The issuing, cancelling, replacing, adjusting
 * and importing operations each pass a caller-built envelope through Invoke and hand the parsed
 * reply to GetDataResult. Any exception inside them becomes a "-200" error row instead of
 * propagating. Importing first asks GetListInvbyFkey whether the key already exists on the server.
 * DownHoaDon chains two lookups to fetch an invoice as HTML and opens it from the temp folder.
 * Envelopes built here take the unit tax code and security code from system options, and private
 * mapping-driven builders turn DataSet rows into envelope bodies.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using System.Net;
using System.Data;
using JalroTra;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace FA11Einvoice
{
    class ThaiSon2
    {
        /// <summary>
        /// Path of the XML mapping file that CreateInvoiceInfo loads twice, once as a DataSet and
        /// once as an XmlDocument, to decide which invoice columns feed which envelope elements.
        /// </summary>
        static string xmlInvoice = string.Empty;
        /// <summary>
        /// Path of the mapping file read the same way by CreateCancelInvoiceInfo for the cancel
        /// envelope body.
        /// </summary>
        static string xmlCancelInvoice = string.Empty;

        private static string username;
        /// <summary>
        /// Static, so one value is shared by every caller in the process; ImportThongTinHoaDon
        /// passes this property, not its own userName argument, to the duplicate-key check.
        /// </summary>
        public static string UserName
        {
            get { return username; }
            set { username = value; }
        }

        /// <summary>
        /// Static and shared like UserName; ImportThongTinHoaDon passes it to CheckTrungFkey in
        /// place of its own password argument.
        /// </summary>
        private static string password;
        public static string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Posts an already-built SOAP envelope to url and returns the reply parsed into a DataSet,
        /// or null if anything fails; every public operation goes through this or through the
        /// inline copy in GetListInvbyFkey.
        /// </summary>
        static DataSet Invoke(string url, string methodName, string xmlData)
        {
            try
            {
                // Each call overwrites this same temp file, so it only ever holds the most recent
                // outgoing envelope.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), string.Format(@"thaison2.xml")), xmlData);
                DataSet ds0 = new DataSet();
                // The operation is selected by the op query parameter, e.g. url "…/service.asmx"
                // with methodName "HuyHoaDon" becomes "…/service.asmx?op=HuyHoaDon".
                url = string.Format("{0}?op={1}", url, methodName);
                HttpWebRequest httpWebRequest = WebRequest.Create(url ?? "") as HttpWebRequest;
                httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                httpWebRequest.Accept = "text/xml";
                httpWebRequest.Method = "POST";

                XmlDocument soapEnvelopeXml = new XmlDocument();
                // LoadXml throws on malformed XML, such as a bare "&" in a field value, which
                // lands in the catch below and yields null.
                soapEnvelopeXml.LoadXml(xmlData);

                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    soapEnvelopeXml.Save(stream);
                }

                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        string soapResult = rd.ReadToEnd();
                        StringReader xmlSR = new StringReader(soapResult.ToString());
                        // ReadXml infers tables from the reply's element names, so a reply element
                        // XuatHoaDonDienTuResult or MsgError becomes a table of that name, which
                        // GetDataResult looks up.
                        ds0.ReadXml(xmlSR);
                    }
                }
                return ds0;
            }
            catch (Exception ex)
            {
                // Network failures, HTTP error statuses (GetResponse throws WebException for them)
                // and unparsable replies all end here; the null result is reported by
                // GetDataResult as error code 100.
                string strErr = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Issues an invoice from a caller-built envelope. It normalizes the XML before sending and
        /// returns the standard result DataSet with a success row in Tables[1] and/or error rows in
        /// Tables[0].
        /// </summary>
        public static DataSet XuatHoaDonDienTu(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                string methodName = "XuatHoaDonDienTu";
                DataSet dsRes0 = new DataSet();

                // The raw input goes to a separate temp file before normalization, so this file
                // and the one written below can be compared.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), string.Format(@"thaison3.xml")), xmlData);

                // Every "&" is escaped so that text such as "A & B" parses in the next step.
                xmlData = xmlData.Replace("&", "&amp;");
                // Round-tripping through XDocument re-indents the envelope. An element written as
                // an open/close pair with nothing between stays as a pair, hence the next
                // replacement.
                xmlData = XDocument.Parse(xmlData).ToString();
                // Collapses an empty SoHoaDon element to self-closing form. This only matches this
                // exact spelling with the inv prefix and no whitespace inside.
                xmlData = xmlData.Replace("<inv:SoHoaDon></inv:SoHoaDon>", "<inv:SoHoaDon/>");


                File.WriteAllText(Path.Combine(Path.GetTempPath(), string.Format(@"thaison2.xml")), xmlData);

                // May be null; GetDataResult handles that case itself.
                dsRes0 = Invoke(url, methodName, xmlData);
                string name = "XuatHoaDonDienTuResult";

                GetDataResult(ref dsRes, dsRes0, name, stt_rec);
            }
            catch (Exception ex)
            {
                DataRow newRow = dsRes.Tables[0].NewRow();
                newRow["error_code"] = "-200";
                newRow["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(newRow);
            }
            return dsRes;
        }

        /// <summary>
        /// Copies the useful parts of a parsed reply into dsRes. A result table named name gives
        /// one Tables[1] row keyed by stt_rec, and a MsgError table gives one Tables[0] row. Both
        /// can be added for the same reply.
        /// </summary>
        private static void GetDataResult(ref DataSet dsRes, DataSet dsRes0, string name, string stt_rec)
        {
            DataRow newRow;
            // A null reply from Invoke becomes error code 100 with a fixed invalid-input message.
            if (dsRes0 == null)
            {
                newRow = dsRes.Tables[0].NewRow();
                newRow["error_code"] = 100;
                newRow["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
                dsRes.Tables[0].Rows.Add(newRow);
            }
            else
            {
                // Anything other than the trimmed text "1" in the M_IMPORT_HDDT option counts as
                // off. A missing option makes the cast or ToString throw, which the callers' catch
                // turns into "-200".
                bool f_ImportHDDT = (((string)StartupBase.SysObj.GetOption("M_IMPORT_HDDT")).ToString().Trim().Equals("1") ? true : false);
                // With the option off, an issue reply is read from XuatHoaDonDienTu_XMLResult
                // instead. For example, option "0" plus name "XuatHoaDonDienTuResult" looks for
                // the _XMLResult table. This also applies to ThayTheHoaDon and DieuChinhHoaDon,
                // which pass the same name.
                if (name.Equals("XuatHoaDonDienTuResult")) if (!f_ImportHDDT) name = "XuatHoaDonDienTu_XMLResult";
                if (dsRes0 != null && dsRes0.Tables.Contains(name))
                {
                    // All four values come from the first row of the result table; a missing
                    // column gives an empty string. A table with no rows makes DefaultView[0]
                    // throw, which the caller reports as "-200".
                    newRow = dsRes.Tables[1].NewRow();
                    newRow["key"] = stt_rec;
                    newRow["mau_hddt"] = dsRes0.Tables[name].Columns.Contains("MauSo") ? dsRes0.Tables[name].DefaultView[0]["MauSo"] : string.Empty;
                    newRow["so_seri_hddt"] = dsRes0.Tables[name].Columns.Contains("KyHieu") ? dsRes0.Tables[name].DefaultView[0]["KyHieu"] : string.Empty;
                    newRow["so_ct_hddt"] = dsRes0.Tables[name].Columns.Contains("SoHoaDon") ? dsRes0.Tables[name].DefaultView[0]["SoHoaDon"] : string.Empty;
                    newRow["ma_hddt"] = dsRes0.Tables[name].Columns.Contains("MaEinvoice") ? dsRes0.Tables[name].DefaultView[0]["MaEinvoice"] : string.Empty;
                    dsRes.Tables[1].Rows.Add(newRow);
                }

                // Checked independently of the success table, so a reply carrying both yields a
                // Tables[1] row and a Tables[0] row.
                if (dsRes0 != null && dsRes0.Tables.Contains("MsgError"))
                {
                    newRow = dsRes.Tables[0].NewRow();
                    // The server's code column is used when present; otherwise the invoice key
                    // stt_rec stands in as the error code.
                    newRow["error_code"] = dsRes0.Tables["MsgError"].Columns.Contains("code") ? dsRes0.Tables["MsgError"].DefaultView[0]["code"] : stt_rec;
                    // With M_LAN "V", columns 1 and 3 of the first MsgError row are joined by
                    // ".\n\r"; any other language uses column 2. This relies on column positions,
                    // so a MsgError table with fewer than four columns throws when M_LAN is "V".
                    newRow["mess_text"] = "(Thái Sơn) - " + (StartupBase.M_LAN.Equals("V") ? dsRes0.Tables["MsgError"].Rows[0][1].ToString().Trim() + ".\n\r" + dsRes0.Tables["MsgError"].Rows[0][3].ToString().Trim() : dsRes0.Tables["MsgError"].Rows[0][2].ToString());
                    dsRes.Tables[0].Rows.Add(newRow);
                }
            }
        }
        /// <summary>
        /// Cancels an invoice by posting the caller's envelope unchanged, with no ampersand
        /// escaping. It reads the HuyHoaDonResult table from the reply.
        /// </summary>
        public static DataSet HuyHoaDon(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                string methodName = "HuyHoaDon";
                DataSet dsRes0 = new DataSet();
                dsRes0 = Invoke(url, methodName, xmlData);
                string name = "HuyHoaDonResult";
                GetDataResult(ref dsRes, dsRes0, name, stt_rec);
            }
            catch (Exception ex)
            {
                DataRow newRow = dsRes.Tables[0].NewRow();
                newRow["error_code"] = "-200";
                newRow["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(newRow);
            }
            return dsRes;
        }
        /// <summary>
        /// Sent through the same XuatHoaDonDienTu operation and result table as issuing, but
        /// without the ampersand escaping, re-indenting or temp copies that XuatHoaDonDienTu
        /// applies.
        /// </summary>
        public static DataSet ThayTheHoaDon(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            try
            {
                string methodName = "XuatHoaDonDienTu";
                DataSet dsRes0 = new DataSet();
                dsRes0 = Invoke(url, methodName, xmlData);
                string name = "XuatHoaDonDienTuResult";
                GetDataResult(ref dsRes, dsRes0, name, stt_rec);
            }
            catch (Exception ex)
            {
                DataRow newRow = dsRes.Tables[0].NewRow();
                newRow["error_code"] = "-200";
                newRow["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(newRow);
            }
            return dsRes;
        }
        /// <summary>
        /// Identical in flow to ThayTheHoaDon: same operation and result table, with the envelope
        /// posted as given.
        /// </summary>
        public static DataSet DieuChinhHoaDon(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                string methodName = "XuatHoaDonDienTu";
                DataSet dsRes0 = new DataSet();
                dsRes0 = Invoke(url, methodName, xmlData);
                string name = "XuatHoaDonDienTuResult";
                GetDataResult(ref dsRes, dsRes0, name, stt_rec);
            }
            catch (Exception ex)
            {
                DataRow newRow = dsRes.Tables[0].NewRow();
                newRow["error_code"] = "-200";
                newRow["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(newRow);
            }

            return dsRes;
        }
        /// <summary>
        /// Imports invoice information only when stt_rec is not already registered on the server.
        /// Otherwise it returns a "-201" error without calling the import operation.
        /// </summary>
        public static DataSet ImportThongTinHoaDon(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            try
            {
                // The lookup lists the seller's invoices with no date range and filters them by
                // stt_rec, so its cost grows with the server's invoice count.
                DataSet dsTrungKey = CheckTrungFkey(url, UserName, Password, stt_rec);
                // Lookup errors, such as "-200" when the service is unreachable, are returned as
                // they are, and the import is not attempted.
                if (dsTrungKey.Tables[0].Rows.Count > 0)
                {
                    return dsTrungKey;
                }
                // Any matching server row counts as a duplicate. GetListInvbyFkey only keeps
                // matches with a nonzero invoice number, so a key registered with number 0 does
                // not block the import.
                if (dsTrungKey.Tables[1].Rows.Count > 0)
                {
                    DataRow newRow = dsRes.Tables[0].NewRow();
                    newRow["error_code"] = "-201";
                    newRow["mess_text"] = "Key " + stt_rec + " của hóa đơn đã sử dụng!";
                    dsRes.Tables[0].Rows.Add(newRow);
                }
                else
                {
                    string methodName = "ImportThongTinHoaDon";
                    DataSet dsRes0 = new DataSet();
                    dsRes0 = Invoke(url, methodName, xmlData);
                    string name = "ImportThongTinHoaDonResult";
                    GetDataResult(ref dsRes, dsRes0, name, stt_rec);
                }

            }
            catch (Exception ex)
            {
                DataRow newRow = dsRes.Tables[0].NewRow();
                newRow["error_code"] = "-200";
                newRow["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(newRow);
            }
            return dsRes;
        }

        /// <summary>
        /// Passes an empty FromDay and ToDay, so no date filter is sent. Key may hold several keys
        /// separated by ";", since GetListInvbyFkey splits it.
        /// </summary>
        private static DataSet CheckTrungFkey(string url, string Account, string ACpass, string Key)
        {
            DataSet dsData = GetListInvbyFkey(url, string.Empty, string.Empty, Account, ACpass, Key);
            return dsData;
        }

        /// <summary>
        /// Looks up an invoice by its code plus the template, series and number in the first row of
        /// ds0, fetches its HTML rendering and opens it. The returned string is empty in every
        /// path.
        /// </summary>
        public static string DownHoaDon(string url, string ma_hddt, DataSet ds0 = null)
        {
            string res = string.Empty;
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                string ActionNode = "LayThongTinHoaDon";
                DataSet dsRes0 = new DataSet();
                string MauSo = string.Empty;
                string SoSeri = string.Empty;
                string SoBC = string.Empty;
                string MST = string.Empty;
                // ds0 must have a first table with at least one row. A null or empty ds0 throws
                // here, and the catch below handles it.
                MauSo = ds0.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
                SoSeri = ds0.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                SoBC = ds0.Tables[0].Rows[0]["so_ct_hddt"].ToString().Trim();
                // The seller's tax code comes from the M_MA_THUE option, the same value
                // CreateAuthenticationData puts in the header.
                MST = ((string)StartupBase.SysObj.GetOption("M_MA_THUE")).ToString().Trim();

                // Field values are concatenated without XML escaping, so a value containing "<" or
                // "&" makes Invoke's LoadXml fail and return null. The following dsRes0.Tables
                // access then throws into the catch.
                string XmlData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">" +
                "<soapenv:Header>       " + CreateAuthenticationData() + " \n" +
                "</soapenv:Header>" +
                "<soapenv:Body>" +
                "<inv:LayThongTinHoaDon>" +
                "<inv:hoaDon>" +
                "<inv:MaEinvoice>" + ma_hddt + "</inv:MaEinvoice>" +
                "<inv:MauSo>" + MauSo + "</inv:MauSo>" +
                "<inv:KyHieu>" + SoSeri + "</inv:KyHieu>" +
                "<inv:SoHoaDon>" + SoBC + "</inv:SoHoaDon>" +
                "<inv:MaSoThue>" + MST + "</inv:MaSoThue>" +
                "</inv:hoaDon>" +
                "</inv:LayThongTinHoaDon>" +
                "</soapenv:Body>" +
                "</soapenv:Envelope>";

                dsRes0 = Invoke(url, ActionNode, XmlData);
                string name = "LayThongTinHoaDonResult";
                // Passes an empty key, so a success row added to dsRes has an empty key column.
                GetDataResult(ref dsRes, dsRes0, name, string.Empty);

                // Indexing a missing table gives null here, and dtRes.Rows then throws into the
                // catch.
                DataTable dtRes = dsRes0.Tables["LayThongTinHoaDonResult"];
                if (dtRes.Rows.Count > 0)
                {
                    // The internal id from the first lookup is the only input to the second,
                    // HTML-producing request.
                    string dhoadonid = dtRes.Rows[0]["dhoadonid"].ToString().Trim();


                    ActionNode = "LayThongTinHoaDonHtml";
                    dsRes0 = new DataSet();

                    XmlData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">" +
                    "<soapenv:Header>       " + CreateAuthenticationData() + " \n" +
                    "</soapenv:Header>" +
                    "<soapenv:Body>" +
                    "<inv:LayThongTinHoaDonHtml>" +
                    "<inv:idHoaDon>" + dhoadonid + "</inv:idHoaDon>" +
                    "</inv:LayThongTinHoaDonHtml>" +
                    "</soapenv:Body>" +
                    "</soapenv:Envelope>";

                    dsRes0 = Invoke(url, ActionNode, XmlData);
                    name = "LayThongTinHoaDonHtmlResult";
                    GetDataResult(ref dsRes, dsRes0, name, string.Empty);
                }
                string htmlpath = string.Format(@"{0}/{1}.html", Path.GetTempPath(), ma_hddt);
                // The HTML is read from the first cell of the reply's second table. If the first
                // lookup had no rows, dsRes0 is still that first reply, so this reads its second
                // table instead.
                string datahtml = dsRes0.Tables[1].Rows[0][0].ToString();
                // Builds the target path through the containment check, so an invoice code that
                // resolves outside the temp folder throws before any file is written.
                string htmlFile = GetTempHtmlPath(ma_hddt);
                File.WriteAllText(htmlFile, datahtml);

                // Passing a file path makes the shell open it with the default program for .html
                // files.
                Process.Start(htmlFile);
            }
            catch (Exception ex)
            {
                DataRow newRow = dsRes.Tables[0].NewRow();
                newRow["error_code"] = "-200";
                newRow["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(newRow);
            }
            // Errors are recorded only in the local dsRes; the caller always receives the empty
            // string.
            return res;
        }

        /// <summary>
        /// Builds "&lt;temp&gt;\&lt;name&gt;.html" and throws ArgumentException if the resolved
        /// path leaves the temp folder. For example, name "..\x" resolves to the temp folder's
        /// parent and is rejected.
        /// </summary>
        private static string GetTempHtmlPath(string name)
        {
            string baseDir = Path.GetFullPath(Path.GetTempPath());
            // The trailing separator keeps the prefix test from accepting a sibling folder, e.g.
            // "C:\Temp2\a.html" does not start with "C:\Temp\".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, string.Format("{0}.html", name)));
            // The comparison ignores case, matching how paths compare on Windows.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Mã hóa đơn không hợp lệ: " + name);
            return fullPath;
        }

        /// <summary>
        /// Wraps the mapped invoice fields in an envelope whose body element is named by
        /// ActionNode, with the entity fields inside hoaDonEntity.
        /// </summary>
        private static string CreateSoapData(string userName, string password, DataSet dsData, string ActionNode)
        {
            string Envelope = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">" +
                " <soapenv:Header>" +
                CreateAuthenticationData(userName, password) +
                "</soapenv:Header>" +
                "<soapenv:Body>" +
                "<inv:" + ActionNode + ">" +
                "   <inv:hoaDonEntity>" + CreateInvoiceInfo(dsData) + "   </inv:hoaDonEntity>" +
                "</inv:" + ActionNode + ">" +
                "</soapenv:Body>" +
                "</soapenv:Envelope>";
            return Envelope;
        }


        /// <summary>
        /// Converts the first row of dsData.Tables[0] and every row of dsData.Tables[1] into inv:
        /// elements. The element names come from the mapping file's Master and Detail tables, and
        /// each mapping element's text names the source column.
        /// </summary>
        private static string CreateInvoiceInfo(DataSet dsData)
        {
            string strSoapContent = string.Empty;
            DataSet dsXmlMapper = new DataSet();
            dsXmlMapper.ReadXml(xmlInvoice);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlInvoice);

            DataTable mapperTable = dsXmlMapper.Tables["Master"];
            DataTable dTable = dsData.Tables[0];
            DataTable dDetail = dsData.Tables[1];

            // Only the first Master node is read, because the inner loop breaks after one pass.
            XmlNodeList myXmlNodeList = xmlDoc.SelectNodes("/Invoice/Master");
            DataColumnCollection columns = null;
            columns = mapperTable.Columns;
            foreach (DataColumn column in columns)
            {
                string info = string.Empty;
                foreach (XmlNode myXmlNode in myXmlNodeList)
                {
                    // For example, a mapping element <SoTien>t_tien</SoTien> makes the output
                    // element SoTien take its value from column "t_tien". A mapping column missing
                    // from the node makes the indexer return null and throw.
                    info = myXmlNode[column.ColumnName].InnerText;
                    break;
                }

                // The "key" mapping column produces no element in the master part.
                if (!column.ColumnName.Equals("key"))
                {
                    string colval = string.Empty;
                    // An element with empty mapping text is still emitted, with an empty value.
                    if (info != string.Empty)
                    {
                        colval = dTable.Rows[0][info].ToString().Trim();
                        // Strings are sent trimmed. Types other than string and decimal, including
                        // DBNull, use their trimmed ToString, which is empty for DBNull.
                        if (dTable.Rows[0][info].GetType() == typeof(System.String))
                            colval = colval.Equals(string.Empty) ? string.Empty : colval;
                        else if (dTable.Rows[0][info].GetType() == typeof(System.Decimal))
                        {
                            // Zero decimals are sent as "0". For example, 0.00m becomes "0" rather
                            // than "0.00".
                            if (dTable.Rows[0][info].ToString().Trim().Equals(string.Empty) || (decimal)dTable.Rows[0][info] == 0)
                            {
                                colval = "0";
                            }
                            else
                            {
                                // Nonzero decimals first go through GetFormat and then have the
                                // M_NUM_POINT option's text replaced with a dot, the value
                                // assigned last.
                                string val = GetFormat((Decimal)dTable.Rows[0][info]);
                                colval = val.Replace((((string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                colval = val.Replace((((string)StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                            }
                        }
                    }
                    strSoapContent += string.Format("<inv:{0}>{1}</inv:{0}>", column.ColumnName, colval);
                }
            }

            // Line items are emitted as one HangHoaEntity per row of dsData.Tables[1], in row
            // order. Zero rows give an empty HangHoas element.
            strSoapContent += "<inv:HangHoas>";


            DataTable mapperDetail = dsXmlMapper.Tables["Detail"];

            myXmlNodeList = xmlDoc.SelectNodes("/Invoice/Detail");
            columns = null;
            columns = dDetail.Columns;
            int detailRowsCount = dDetail.Rows.Count;
            int iDetail;
            for (iDetail = 0; iDetail < detailRowsCount; iDetail++)
            {
                strSoapContent += "<inv:HangHoaEntity>";

                // Unlike the master part, no column is skipped here, so a "key" mapping column
                // also becomes an element.
                foreach (DataColumn column in mapperDetail.Columns)
                {
                    string info = string.Empty;
                    foreach (XmlNode myXmlNode in myXmlNodeList)
                    {
                        info = myXmlNode[column.ColumnName].InnerText;
                        break;
                    }

                    string colval = string.Empty;
                    if (info != string.Empty)
                    {
                        colval = dDetail.Rows[iDetail][info].ToString().Trim();
                        if (dDetail.Rows[iDetail][info].GetType() == typeof(System.String))
                            colval = colval.Equals(string.Empty) ? string.Empty : colval;
                        else if (dDetail.Rows[iDetail][info].GetType() == typeof(System.Decimal))
                        {
                            if (dDetail.Rows[iDetail][info].ToString().Trim().Equals(string.Empty) || (decimal)dDetail.Rows[iDetail][info] == 0)
                            {
                                colval = "0";
                            }
                            else
                            {
                                string val = GetFormat((Decimal)dDetail.Rows[iDetail][info]);
                                colval = val.Replace((((string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                colval = val.Replace((((string)StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                            }
                        }
                    }

                    strSoapContent += string.Format("<inv:{0}>{1}</inv:{0}>", column.ColumnName, colval);

                }

                strSoapContent += "</inv:HangHoaEntity>";
            }

            strSoapContent += "</inv:HangHoas>";

            return strSoapContent;
        }
        /// <summary>
        /// Builds a HuyHoaDon envelope whose hoaDonHuy body comes from the first table of dsData
        /// via the cancel mapping file.
        /// </summary>
        private static string CreateSoapCancelInvoice(string userName, string password, DataSet dsData)
        {
            string Envelope = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">" +
                "<soapenv:Header>       " + CreateAuthenticationData(userName, password) + " \n" +
                "</soapenv:Header>" +
                "<soapenv:Body>" +
                "<inv:HuyHoaDon>" +
                ("<inv:hoaDonHuy>" + CreateCancelInvoiceInfo(dsData.Tables[0]) + "</inv:hoaDonHuy>") +
                "</inv:HuyHoaDon>" +
                "</soapenv:Body>" +
                "</soapenv:Envelope>";
            return Envelope;
        }
        /// <summary>
        /// Uses the same mapping rules as the master part of CreateInvoiceInfo, with the table
        /// "Invoice" and node "/Invoice", and reads only the first row of dtData.
        /// </summary>
        private static string CreateCancelInvoiceInfo(DataTable dtData)
        {
            string strSoapContent = string.Empty;
            DataSet dsXmlMapper = new DataSet();
            dsXmlMapper.ReadXml(xmlCancelInvoice);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlCancelInvoice);

            DataTable mapperTable = dsXmlMapper.Tables["Invoice"];
            XmlNodeList myXmlNodeList = xmlDoc.SelectNodes("/Invoice");
            DataColumnCollection columns = null;
            columns = mapperTable.Columns;
            foreach (DataColumn column in columns)
            {
                string info = string.Empty;
                foreach (XmlNode myXmlNode in myXmlNodeList)
                {
                    info = myXmlNode[column.ColumnName].InnerText;
                    break;
                }

                if (!column.ColumnName.Equals("key"))
                {
                    string colval = string.Empty;
                    if (info != string.Empty)
                    {
                        colval = dtData.Rows[0][info].ToString().Trim();
                        if (dtData.Rows[0][info].GetType() == typeof(System.String))
                            colval = colval.Equals(string.Empty) ? string.Empty : colval;
                        else if (dtData.Rows[0][info].GetType() == typeof(System.Decimal))
                        {
                            if (dtData.Rows[0][info].ToString().Trim().Equals(string.Empty) || (decimal)dtData.Rows[0][info] == 0)
                            {
                                colval = "0";
                            }
                            else
                            {
                                string val = GetFormat((Decimal)dtData.Rows[0][info]);
                                colval = val.Replace((((string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                colval = val.Replace((((string)StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                            }
                        }
                    }
                    strSoapContent += string.Format("<inv:{0}>{1}</inv:{0}>", column.ColumnName, colval);
                }
            }

            return strSoapContent;
        }
        /// <summary>
        /// Removes a fractional part that is all zeros, but only when the current culture writes
        /// decimals with a comma. For example, 3.00m prints as "3,00" and returns "3", while 12.5m
        /// prints as "12,5" and is returned unchanged.
        /// </summary>
        private static string GetFormat(decimal vac)
        {
            string myString = vac.ToString();

            // The split uses ','. Under a culture whose decimal point is ".", such as "3.00",
            // there is one part and the text is returned as it is.
            string[] parts = myString.Split(',');

            if (parts.Count() > 1)
            {
                // Compares the value with itself rounded half away from zero after a round trip
                // through text. Equal means the fraction is all zeros, so only the integer part is
                // kept.
                if (vac != decimal.Parse(Math.Round(vac, MidpointRounding.AwayFromZero).ToString()))
                {
                    Int32 slLe = vac.ToString().Split(',')[1].Length;
                    Boolean laphansovuot = false;
                    foreach (char ct in vac.ToString().Split(',')[1].ToCharArray())
                        if (ct.Equals('0')) laphansovuot = true; else { laphansovuot = false; break; }
                    if (laphansovuot) return parts[0].ToString(); else return vac.ToString();
                }
                else
                    return parts[0].ToString();
            }
            else
                return vac.ToString();
        }
        /// <summary>
        /// Builds the SOAP Authentication header. MaDonVi comes from the M_MA_THUE option and
        /// MaBaoMat from the M_MSBM_TS2 option.
        /// </summary>
        private static string CreateAuthenticationData(string ma_so_thue = "", string ma_bao_mat = "")
        {
            // The security code is always taken from the option, whatever value is passed in.
            ma_bao_mat = ((string)StartupBase.SysObj.GetOption("M_MSBM_TS2")).ToString().Trim();
            string auth = "<inv:Authentication xmlns=\"http://thaison.vn/inv\">" +
           "           <inv:MaDonVi>" + ((string)StartupBase.SysObj.GetOption("M_MA_THUE")).ToString().Trim() + "</inv:MaDonVi>" +
           "           <inv:MaBaoMat>" + ma_bao_mat + "</inv:MaBaoMat>" +
           "</inv:Authentication>";
            return auth;
        }

        /// <summary>
        /// Lists the seller's invoices from the DanhSachHoaDon operation. It keeps those whose
        /// SO_BIEN_LAI equals one of the ";"-separated keys and whose invoice number is nonzero,
        /// and returns them as Tables[1] rows with key, template, series, number and mapped status.
        /// </summary>
        public static DataSet GetListInvbyFkey(string url, string FromDay, string ToDay, string username, string pass, string listFkey)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            // These columns are added when the result structure lacks them, so later writes by
            // name do not throw.
            if (!dsRes.Tables[1].Columns.Contains("stt_rec")) dsRes.Tables[1].Columns.Add("stt_rec");
            if (!dsRes.Tables[1].Columns.Contains("tinh_trang_hddt")) dsRes.Tables[1].Columns.Add("tinh_trang_hddt");
            if (!dsRes.Tables[1].Columns.Contains("mau_hddt")) dsRes.Tables[1].Columns.Add("mau_hddt");
            if (!dsRes.Tables[1].Columns.Contains("so_seri_hddt")) dsRes.Tables[1].Columns.Add("so_seri_hddt");
            if (!dsRes.Tables[1].Columns.Contains("so_ct_hddt")) dsRes.Tables[1].Columns.Add("so_ct_hddt");

            // The split is exact, with no trimming, so "A; B" produces the key " B", which will
            // not match "B".
            string[] keys = listFkey.Split(';');
            string sql = string.Empty;
            // Read outside the try, so a missing option throws to the caller instead of becoming a
            // "-200" row.
            string pass_key = ((string)StartupBase.SysObj.GetOption("M_MSBM_TS2")).ToString().Trim();

            string methodName = "DanhSachHoaDon";
            DataSet ds0 = new DataSet();

            try
            {
                // Dates are parsed with the current culture and sent as yyyy-MM-dd; a null or
                // empty bound is left out. The envelope is posted inline here rather than through
                // Invoke.
                string XmlData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">" +
                    "<soapenv:Header>" +
                    "<inv:Authentication xmlns=\"http://thaison.vn/inv\">" +
                    "<inv:MaDonVi>" + ((string)StartupBase.SysObj.GetOption("M_MA_THUE")).ToString().Trim() + "</inv:MaDonVi>" +
                    "<inv:MaBaoMat>" + pass_key + "</inv:MaBaoMat>" +
                    "</inv:Authentication>" +
                    "</soapenv:Header>" +
                    "<soapenv:Body>" +
                    "<inv:" + methodName + ">" +
                    (FromDay != null && FromDay != string.Empty ? "<inv:TuNgay>" + DateTime.Parse(FromDay).ToString("yyyy-MM-dd") + "</inv:TuNgay>" : string.Empty) +
                    (ToDay != null && ToDay != string.Empty ? "<inv:DenNgay>" + DateTime.Parse(ToDay).ToString("yyyy-MM-dd") + "</inv:DenNgay>" : string.Empty) +
                    "<inv:BenBanMST>" + ((string)StartupBase.SysObj.GetOption("M_MA_THUE")).ToString().Trim() + "</inv:BenBanMST>" +
                    "</inv:" + methodName + ">" +
                    "</soapenv:Body>" +
                    "</soapenv:Envelope>";

                url = string.Format("{0}?op={1}", url, methodName);
                HttpWebRequest httpWebRequest = WebRequest.Create(url ?? "") as HttpWebRequest;
                httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                httpWebRequest.Accept = "text/xml";
                httpWebRequest.Method = "POST";

                XmlDocument soapEnvelopeXml = new XmlDocument();
                soapEnvelopeXml.LoadXml(XmlData);

                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    soapEnvelopeXml.Save(stream);
                }

                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        string soapResult = rd.ReadToEnd();

                        XmlDocument xml = new XmlDocument();
                        // A null resolver stops the reply from pulling in external DTDs or
                        // entities while it loads.
                        xml.XmlResolver = null;
                        xml.LoadXml(soapResult.ToString());
                        XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
                        ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                        ns.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        ns.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");

                        // The reply's inner text is itself expected to be an XML document carried
                        // as escaped text, so it is parsed a second time below.
                        string content = xml.SelectSingleNode("//soap:Envelope", ns).InnerText;

                        // An empty payload returns the empty structure, which ImportThongTinHoaDon
                        // treats as no duplicate.
                        if (string.IsNullOrEmpty(content)) return dsRes;

                        StringReader xmlSR = new StringReader(content.ToString());
                        ds0.ReadXml(xmlSR);
                        // Copy().Clone() yields an empty table with the reply table's schema,
                        // which collects the filtered rows.
                        DataTable cloneTbl = ds0.Tables.Count > 0 ? ds0.Tables[0].Copy().Clone() : null;

                        if (ds0.Tables.Count > 0 && ds0.Tables[0].Rows.Count > 0)
                        {
                            // Pairs every row with every key and keeps the rows whose SO_BIEN_LAI
                            // equals a key. With keys "A;A", a row "A" is kept twice and produces
                            // two result rows.
                            var ds = ds0.Tables[0].AsEnumerable().SelectMany(row => keys, (row, key) => new { row, key }).Where(pair => string.Equals(pair.row.Field<string>("SO_BIEN_LAI"), pair.key)).Select(pair => pair.row).ToList();

                            foreach (var row in ds)
                            {
                                int so_hd = 0;
                                // A non-numeric or zero SO_HOA_DON leaves so_hd at 0, and the row
                                // is dropped.
                                int.TryParse(row["SO_HOA_DON"].ToString(), out so_hd);
                                if (!so_hd.Equals(0))
                                {
                                    DataRow newRow = cloneTbl.NewRow();
                                    newRow.ItemArray = row.ItemArray;
                                    cloneTbl.Rows.Add(newRow);
                                }
                            }

                            if (cloneTbl.Rows.Count > 0)
                            {
                                foreach (DataRow row in cloneTbl.Rows)
                                {
                                    DataRow newRow = dsRes.Tables[1].NewRow();
                                    newRow["stt_rec"] = row["SO_BIEN_LAI"];
                                    newRow["key"] = row["SO_BIEN_LAI"];
                                    // int.Parse throws on a non-numeric status. The catch then
                                    // adds a "-200" row, while rows already added to Tables[1]
                                    // remain.
                                    newRow["tinh_trang_hddt"] = GetStatus(int.Parse(row["TRANG_THAI_DIEU_CHINH"].ToString()));
                                    newRow["mau_hddt"] = row["MAU_SO"];
                                    newRow["so_seri_hddt"] = row["KY_HIEU"];
                                    newRow["so_ct_hddt"] = row["SO_HOA_DON"];
                                    dsRes.Tables[1].Rows.Add(newRow);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow newRow = dsRes.Tables[0].NewRow();
                newRow["error_code"] = "-200";
                newRow["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(newRow);
            }
            return dsRes;
        }

        /// <summary>
        /// Maps the server's adjustment status to the local status code: 1→2, 3→4, 5→3, 7→9, and
        /// every other value→0. The result is returned boxed as object.
        /// </summary>
        private static object GetStatus(int p)
        {
            int trangthai = 0;
            switch (p)
            {
                case 1:
                    trangthai = 2;
                    break;
                case 3:
                    trangthai = 4;
                    break;
                case 5:
                    trangthai = 3;
                    break;
                case 7:
                    trangthai = 9;
                    break;
                default:
                    trangthai = 0;
                    break;
            }
            return trangthai;
        }
    }
}
