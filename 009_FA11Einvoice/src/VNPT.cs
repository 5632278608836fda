/*
 * Wraps calls to a remote e-invoice web service behind static methods that return DataSets or
 * status strings. Most calls go through EvreDex.EInvoice.Util.Invoke with a service name, an
 * operation name and an object array whose order must match the remote operation's parameters.
 * Publishing and adjusting run in two phases. getHashInvWithToken first sends the invoice XML.
 * getHashInv then fetches a hash, SignHashCert signs it with the caller's certificate, and the
 * signature is sent back. An error row at either phase triggers rolBackWithToken. Result sets
 * share one shape, with error rows in Tables[0] and result rows in Tables[1], and replies
 * beginning with "ERR" are handed to tbError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using EInvService = FastEInvoiceService.EInvoiceService;
using FA11Einvoice.hsm;
using FA11Einvoice.hsmp;

using JalroTra;
namespace FA11Einvoice
{
    /// <summary>
    /// Holds only static members, so it carries no state between calls. Each public method rebuilds
    /// its own result DataSet and its own parameter array on every call.
    /// </summary>
    class VNPT
    {
        /// <summary>
        /// First phase of publishing and adjusting. It sends the raw invoice XML and reads back the
        /// idInv, pattern and serial the service assigned. The caller treats a non-empty Tables[0]
        /// as failure and returns at once, so the rollback at the end of this method is the only
        /// cleanup for this phase.
        /// </summary>
        private static DataSet getHashInvWithToken(string proxyServer, string url, string Account, string ACpass, string xmlInvData, string username, string pass, string serialCert, int type, string pattern, string serial, string InvNo, int convert)
        {
            DataSet dsRes = new DataSet();
            // The code below relies on Tables[0] having error_code and mess_text columns, and on
            // Tables[1] having mau_hddt, so_seri_hddt, so_ct_hddt, key and xml_inv columns.
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string service_name = "PublishService";
            string func_name = "getHashInvWithToken";
            string strInput = string.Empty;
            string idInv = string.Empty;

            try
            {
                // An empty pattern leaves strInput empty instead of sending ";;". With pattern
                // "P1", serial "S1" and InvNo "12" it becomes "P1;S1;12". The publish path passes
                // an empty InvNo, giving "P1;S1;".
                if (pattern != string.Empty)
                    strInput = string.Format("{0};{1};{2}", pattern, serial, InvNo);

                // The order is fixed by the remote operation: account pair, XML, user pair,
                // certificate serial, type, the joined string, pattern, serial and convert.
                object[] param = new object[] { Account, ACpass, xmlInvData, username, pass, serialCert, type, strInput, pattern, serial, convert };

                object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);

                // A reply that is empty or only whitespace matches neither branch. No row is added
                // to either table, so the caller sees no error and goes on to the signing phase.
                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    // The prefix test is case-insensitive. A non-null reply shorter than three
                    // characters makes Substring throw, and that ends in the catch below as a -200
                    // row.
                    if (!strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        System.IO.StringReader sr = new System.IO.StringReader(strRes.ToString());
                        DataSet dsDataRes = new DataSet();
                        // ReadXml infers tables from the reply. If the first table's first row
                        // lacks the idInv, pattern or serial column, the reads below throw and
                        // become a -200 row.
                        dsDataRes.ReadXml(sr);

                        DataRow dr = dsRes.Tables[1].NewRow();
                        // idInv is kept in the outer variable so the rollback at the end can use
                        // it. If failure comes before this line, the rollback is sent with an
                        // empty id.
                        idInv = (string)dsDataRes.Tables[0].Rows[0]["idInv"];
                        dr["mau_hddt"] = (string)dsDataRes.Tables[0].Rows[0]["pattern"];
                        dr["so_seri_hddt"] = (string)dsDataRes.Tables[0].Rows[0]["serial"];
                        // xml_inv echoes the XML that was sent, not the service reply.
                        dr["xml_inv"] = xmlInvData;

                        dsRes.Tables[1].Rows.Add(dr);
                    }
                    else
                    {
                        tbError(ref dsRes, strRes);
                    }
                }
                else if (strRes == null)
                {
                    tbError(ref dsRes, strRes);
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes one error row with code "-200" and the exception message.
                // Every DataSet-returning method here follows this same pattern.
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }

            // Any error row, whether from tbError or from the catch, triggers a rollback of
            // whatever idInv was recorded. The rollback reply is ignored.
            if (dsRes.Tables[0].Rows.Count > 0)
                rolBackWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, idInv);

            return dsRes;
        }
        /// <summary>
        /// Publishes a new invoice. Phase one returns early on error. Otherwise a fresh result set
        /// is built from the hash, signature and publish replies. The key argument only seeds the
        /// getHashInv request; it is then replaced by the key in the hash reply.
        /// </summary>
        public static DataSet PublishInvWithToken(string proxyServer,
                                                string url, 
                                                string Account, 
                                                string ACpass, 
                                                string username, 
                                                string pass, 
                                                string pattern,
                                                string serial, 
                                                X509Certificate2 chung_thuc,
                                                string xmlInvData0,
                                                string key,
                                                int type,
                                                int convert)
        {
            try
            {
                // Overwrites invoices.log in the temp folder with the outgoing XML on every call.
                // A failed write is swallowed so publishing still goes on.
                System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "invoices.log"), xmlInvData0);
            }
            catch (Exception ex)
            {

            }
            string serialCert = string.Empty;
            // Without a certificate, serialCert stays empty and SignHashCert returns an empty
            // string, so the request is still sent with an empty signValue.
            if (chung_thuc != null)
                serialCert = chung_thuc.SerialNumber.ToString();
            string InvNo = string.Empty;
            string idInv = string.Empty;
            DataSet dsRes = new DataSet();
            dsRes = getHashInvWithToken(proxyServer, url, Account, ACpass, xmlInvData0, username, pass, serialCert, type, pattern, serial, InvNo, convert);

            // Phase one has already rolled back on error, so its DataSet is returned unchanged.
            if (dsRes != null && dsRes.Tables.Count > 0 && dsRes.Tables[0].Rows.Count > 0)
            {
                return dsRes;
            }
            else
            {
                string service_name = "PublishService";
                string func_name = "publishInvWithToken";
                DataSet dsResPub = new DataSet();
                // Phase one's Tables[1] row is dropped here; the caller only receives rows built
                // from the publish reply.
                dsResPub = InvoiceFunc.DataResStruct(dsResPub);

                try
                {
                    // getHashInv returns the raw reply text. If it is not XML, for example an
                    // "ERR:" string, LoadXml throws and the catch records -200 while idInv is
                    // still empty.
                    string hashVal = getHashInv(proxyServer, url, Account, ACpass, username, pass, serialCert, key, pattern);

                    XmlDocument xmlHash = new XmlDocument();
                    xmlHash.LoadXml(hashVal);
                    XmlNodeList xml_mainHash = xmlHash.SelectNodes("/Invoices/Inv");

                    string hashValue = string.Empty;
                    // Only the last Inv node's values survive the loop. With no Inv nodes, key
                    // keeps its argument value and idInv and hashValue stay empty.
                    foreach (XmlNode xml_datasetHash in xml_mainHash)
                    {
                        key = xml_datasetHash["key"].InnerText;
                        idInv = xml_datasetHash["idInv"].InnerText;
                        hashValue = xml_datasetHash["hashValue"].InnerText;
                    }
                    // The signature replaces the hash in hashValue. An empty string here means the
                    // signing step failed or had no certificate.
                    hashValue = SignHashCert(chung_thuc, hashValue);

                    // The values are inserted by plain formatting. The signature is Base64, whose
                    // characters need no escaping in XML text.
                    string strInput = string.Format("<Invoices><SerialCert>{0}</SerialCert><Inv><key>{1}</key><idInv>{2}</idInv><signValue>{3}</signValue></Inv></Invoices>", serialCert, key, idInv, hashValue);

                    object[] param = new object[] { Account, ACpass, strInput, username, pass, pattern, serial };

                    object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);
                    if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                    {
                        if (!strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                        {
                            // The reply is expected as "OK:pattern;serial-id_number". Only the
                            // text between the first and second ':' is used. "OK:P1;S1-K9_15"
                            // gives mau "P1", seri "S1", key "K9" and number "15". A missing ';',
                            // '-' or '_' throws IndexOutOfRangeException, which leads to -200 and
                            // a rollback.
                            string soHDDT = strRes.ToString().Split(':')[1];
                            string mauHDDT = soHDDT.Split(';')[0];
                            string seriHDDT = soHDDT.Split(';')[1].Split('-')[0];
                            string invID = soHDDT.Split(';')[1].Split('-')[1].Split('_')[0];
                            string invNum = soHDDT.Split(';')[1].Split('-')[1].Split('_')[1];
                            DataRow drRes = dsResPub.Tables[1].NewRow();
                            drRes["mau_hddt"] = mauHDDT;
                            drRes["so_seri_hddt"] = seriHDDT;
                            // Numbers are left-padded with zeros to seven digits, so "15" becomes
                            // "0000015". Longer numbers are kept whole.
                            drRes["so_ct_hddt"] = invNum.PadLeft(7, '0');
                            drRes["key"] = invID;
                            dsResPub.Tables[1].Rows.Add(drRes);
                        }
                        else
                        {
                            tbError(ref dsResPub, strRes);
                        }
                    }
                    else
                    {
                        tbError(ref dsResPub, strRes);
                    }
                }
                catch (Exception ex)
                {
                    DataRow drError = dsResPub.Tables[0].NewRow();
                    drError["error_code"] = "-200";
                    drError["mess_text"] = ex.Message;
                    dsResPub.Tables[0].Rows.Add(drError);
                }

                // Rolls back with the idInv from the hash reply. If the failure came before that
                // value was read, the id sent is empty.
                if (dsResPub.Tables[0].Rows.Count > 0)
                    rolBackWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, idInv);

                return dsResPub;
            }
        }

        /// <summary>
        /// Adjusts or replaces an existing invoice in the same two phases as publishing. InvNo
        /// reaches phase one, and the signed request also carries pattern, serial and InvNo as the
        /// PatternOld, SerialOld and NoOlde elements.
        /// </summary>
        public static DataSet AdjustReplaceInvWithToken(string proxyServer,
                                                            string url, 
                                                            string Account, 
                                                            string ACpass, 
                                                            string username, 
                                                            string pass, 
                                                            string pattern,
                                                            string serial,
                                                            string InvNo,
                                                            X509Certificate2 chung_thuc,
                                                            string xmlInvData0,
                                                            int type,
                                                            int convert,
                                                            string key)
        {
            try
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "invoices.log"), xmlInvData0);
            }
            catch (Exception ex)
            {

            }

            string serialCert = string.Empty;
            if (chung_thuc != null)
                serialCert = chung_thuc.SerialNumber.ToString();

            DataSet dsRes = new DataSet();
            dsRes = getHashInvWithToken(proxyServer, url, Account, ACpass, xmlInvData0, username, pass, serialCert, type, pattern, serial, InvNo, convert);

            if (dsRes != null && dsRes.Tables.Count > 0 && dsRes.Tables[0].Rows.Count > 0)
            {
                return dsRes;
            }
            else
            {
                string idInv = string.Empty;
                DataSet dsResAdj = new DataSet();
                dsResAdj = InvoiceFunc.DataResStruct(dsResAdj);

                string service_name = "PublishService";
                string func_name = "AdjustReplaceInvWithToken";
                try
                {
                    string hashVal = getHashInv(proxyServer, url, Account, ACpass, username, pass, serialCert, key, pattern);

                    XmlDocument xmlHash = new XmlDocument();
                    xmlHash.LoadXml(hashVal);
                    XmlNodeList xml_mainHash = xmlHash.SelectNodes("/Invoices/Inv");

                    string hashValue = string.Empty;
                    foreach (XmlNode xml_datasetHash in xml_mainHash)
                    {
                        key = xml_datasetHash["key"].InnerText;
                        idInv = xml_datasetHash["idInv"].InnerText;
                        hashValue = xml_datasetHash["hashValue"].InnerText;
                    }
                    hashValue = SignHashCert(chung_thuc, hashValue);


                    // Pattern, serial and signature are wrapped in CDATA, while key, idInv and
                    // InvNo are inserted as plain text.
                    string strInput = string.Format("<Invoices><SerialCert>{0}</SerialCert><PatternOld><![CDATA[{1}]]></PatternOld><SerialOld><![CDATA[{2}]]></SerialOld><NoOlde>{3}</NoOlde><Inv><key>{4}</key><idInv>{5}</idInv><signValue><![CDATA[{6}]]></signValue></Inv></Invoices>", serialCert, pattern, serial, InvNo, key, idInv, hashValue);

                    // Unlike the publish call, type sits between pass and pattern, and the remote
                    // operation depends on this order.
                    object[] param = new object[] { Account, ACpass, strInput, username, pass, type, pattern, serial };
                    object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);
                    if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                    {
                        if (!strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                        {
                            // This reply uses ';' between all three parts: "OK:P1;S1;K9_15" gives
                            // "P1", "S1", key "K9" and number "15", stored as "0000015". A reply
                            // in the publish form "S1-K9_15" has no third part, so it throws and
                            // ends as -200.
                            string soHDDT = strRes.ToString().Split(':')[1];
                            string mauHDDT = soHDDT.Split(';')[0];
                            string seriHDDT = soHDDT.Split(';')[1];
                            string invID = soHDDT.Split(';')[2].Split('_')[0];
                            string invNum = soHDDT.Split(';')[2].Split('_')[1];
                            DataRow drRes = dsResAdj.Tables[1].NewRow();
                            drRes["mau_hddt"] = mauHDDT;
                            drRes["so_seri_hddt"] = seriHDDT;
                            drRes["so_ct_hddt"] = invNum.PadLeft(7, '0');
                            drRes["key"] = invID;
                            dsResAdj.Tables[1].Rows.Add(drRes);
                        }
                        else
                        {
                            tbError(ref dsResAdj, strRes);
                        }
                    }
                    else
                    {
                        tbError(ref dsResAdj, strRes);
                    }
                }
                catch (Exception ex)
                {
                    DataRow drError = dsResAdj.Tables[0].NewRow();
                    drError["error_code"] = "-200";
                    drError["mess_text"] = ex.Message;
                    dsResAdj.Tables[0].Rows.Add(drError);
                }
                if (dsResAdj.Tables[0].Rows.Count > 0)
                    rolBackWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, idInv);

                return dsResAdj;
            }
        }

        /// <summary>
        /// Cancels one invoice described by the first row of Data.Tables[0]. It never rolls back.
        /// Success requires the trimmed reply to equal "OK" ignoring case; any other reply is
        /// handed to tbError.
        /// </summary>
        public static DataSet CancelInvoiceWithToken(string proxyServer,
                                                    string url, 
                                                    string Account, 
                                                    string ACpass, 
                                                    string username, 
                                                    string password, 
                                                    DataSet Data)
        {
            string pattern = string.Empty;
            string serial = string.Empty;
            string invNo = string.Empty;

            // These reads run outside the try block. A null Data, an empty table or a non-numeric
            // so_ct_hddt throws to the caller instead of becoming a -200 row.
            pattern = Data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
            serial = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
            // The round-trip through int strips padding: "0000015" is sent as "15" and padded back
            // to "0000015" in the result.
            invNo = int.Parse(Data.Tables[0].Rows[0]["so_ct_hddt"].ToString().Trim()).ToString().Trim();

            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string service_name = "PublishService";
            string func_name = "CancelInvoiceWithToken";

            string strInput = string.Format("<Invoices><Inv><Serial><![CDATA[{0}]]></Serial><InvNo>{1}</InvNo></Inv></Invoices>", serial, invNo);
            try
            {
                object[] param = new object[] { Account, ACpass, strInput, username, password, pattern };
                object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);
                // A null reply throws NullReferenceException here, and the catch records it as
                // -200.
                if (strRes.ToString().Trim().ToUpper().Equals("OK"))
                {
                    DataRow drRes = dsRes.Tables[1].NewRow();
                    drRes["mau_hddt"] = pattern;
                    drRes["so_seri_hddt"] = serial;
                    drRes["so_ct_hddt"] = invNo.PadLeft(7, '0');
                    // The key column comes from the input row's stt_rec, because the service reply
                    // carries nothing but "OK".
                    drRes["key"] = Data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
                    drRes["xml_inv"] = "OK";
                    dsRes.Tables[1].Rows.Add(drRes);
                }
                else
                {
                    tbError(ref dsRes, strRes);
                }
            }
            catch (Exception ex)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }

        /// <summary>
        /// Imports invoice XML without signing and without any rollback. The reply is expected as
        /// "OK:pattern;serial-id", so "OK:P1;S1-K9" gives "P1", "S1" and key "K9". so_ct_hddt is
        /// left empty because the reply holds no invoice number.
        /// </summary>
        public static DataSet ImportInv(string proxyServer, string url, string username, string password, string xmlInvData, int convert)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string service_name = "PublishService";
            string func_name = "ImportInv";

            try
            {
                object[] param = new object[] { xmlInvData, username, password, convert };
                object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);
                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    if (!strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        string soHDDT = strRes.ToString().Split(':')[1];
                        string mauHDDT = soHDDT.Split(';')[0];
                        string seriHDDT = soHDDT.Split(';')[1].Split('-')[0];
                        string invID = soHDDT.Split(';')[1].Split('-')[1];
                        DataRow drRes = dsRes.Tables[1].NewRow();
                        drRes["mau_hddt"] = mauHDDT;
                        drRes["so_seri_hddt"] = seriHDDT;
                        drRes["so_ct_hddt"] = string.Empty;
                        drRes["key"] = invID;
                        dsRes.Tables[1].Rows.Add(drRes);
                    }
                    else
                    {
                        tbError(ref dsRes, strRes);
                    }
                }
                else
                {
                    tbError(ref dsRes, strRes);
                }
            }
            catch (Exception ex)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }

        /// <summary>
        /// Downloads one invoice PDF by fkey using hsmp.PortalService directly instead of Invoke.
        /// It shows a save dialog, so it needs a Windows Forms UI thread. It returns a status text:
        /// a fixed error message, "OK", an exception message, or an empty string.
        /// </summary>
        public static string DownloadInvPDFFkeyNoPay(string proxyServer,
                                                    string url, 
                                                    string fkey, 
                                                    string userName, 
                                                    string userPass, 
                                                    string file_name)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            hsmp.PortalService ws = new hsmp.PortalService();
            ws.Url = url;

            string strRes = ws.downloadInvPDFFkeyNoPay(fkey, userName, userPass);
            string errCode = string.Empty;
            if (strRes != null)
            {
                // The switch runs outside the try, so a non-null reply shorter than five
                // characters makes Substring throw to the caller. Error codes other than the two
                // listed contain ':', fail the Base64 test and return an empty string.
                switch (strRes.Substring(0, 5).ToUpper())
                {
                    case "ERR:1":
                        errCode = "(VNPT) - Tên đăng nhập hoặc mật khẩu không đúng!";
                        break;
                    case "ERR:6":
                        errCode = "(VNPT) - Không tìm thấy hóa đơn!";
                        break;
                    default:
                        try
                        {
                            // The test accepts only strings whose length is a multiple of four and
                            // that use the Base64 alphabet with at most three trailing '='. A
                            // reply that fails it falls through with errCode still empty.
                            if (strRes.Length % 4 == 0 && Regex.IsMatch(strRes, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None))
                            {
                                byte[] bytes = Convert.FromBase64String(strRes);
                                SaveFileDialog save = new SaveFileDialog();
                                // Quotes and dots become '_' and the current date is appended in
                                // the culture's short pattern with '/' turned into '-'. For
                                // example, "A.1" becomes "A_1 (" plus the date and ")".
                                file_name = file_name.Replace('"', '_').Replace(".", "_") + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
                                save.FileName = file_name;
                                save.Filter = "PDF|*.pdf";
                                save.Title = "Save a file";
                                // ValidateNames is a dialog setting, true by default, not a test
                                // of the name. This branch runs only when that setting is off.
                                if (!save.ValidateNames)
                                {
                                    save.FileName = "";
                                }
                                if (save.ShowDialog() == DialogResult.OK)
                                {
                                    if (!string.IsNullOrEmpty(save.FileName))
                                    {
                                        System.IO.File.WriteAllBytes(save.FileName, bytes);
                                        if (System.IO.File.Exists(save.FileName))
                                        {
                                            // Opens the saved file with whatever program the shell
                                            // associates with it.
                                            System.Diagnostics.Process.Start(save.FileName);
                                        }
                                    }
                                }
                                // "OK" is returned once the bytes decode, even if the user cancels
                                // the dialog and nothing is written.
                                errCode = "OK";
                            }
                        }
                        catch (Exception ex)
                        {
                            errCode = ex.Message;
                        }
                        break;
                }
            }
            else
                errCode = "Dữ liệu đầu vào không hợp lệ!";
            return errCode;
        }

        /// <summary>
        /// Downloads several PDFs. Both lists are split on ';' and paired by index. All downloads
        /// finish before one folder dialog is shown, and then each successful entry is written by
        /// GetPDF. The two tables are built locally, so Tables[1] has only key, result and status
        /// columns.
        /// </summary>
        public static DataSet DownloadListInv(string proxyServer,
                                            string url, 
                                            string Listfkey, 
                                            string userName, 
                                            string userPass, 
                                            string ListInvNo)
        {
            DataSet dsRes = new DataSet();

            DataTable dtTableRes = new DataTable();
            dtTableRes.Columns.Add("error_code");
            dtTableRes.Columns.Add("mess_text");
            dtTableRes.Columns.Add("xml_inv");
            dsRes.Tables.Add(dtTableRes);
            dsRes.Tables[0].TableName = "Table Error";

            DataTable dtTableResult = new DataTable();
            dtTableResult.Columns.Add("key");
            dtTableResult.Columns.Add("result");
            dtTableResult.Columns.Add("status");
            dsRes.Tables.Add(dtTableResult);
            dsRes.Tables[1].TableName = "Table Result";

            // Each entry is stored as "Fkey|InvNo|status|content". Content holds the Base64 PDF
            // when status is "OK", and the error text otherwise.
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

            string service_name = "PortalService";
            string func_name = "downloadInvPDFFkeyNoPay";
            string errCode = string.Empty;
            string[] _ListFkey = Listfkey.Split(';');
            string[] _ListInvNo = ListInvNo.Split(';');
            int intCount = _ListFkey.Count();

            for (int i = 0; i < intCount; i++)
            {
                string Fkey = _ListFkey[i];
                errCode = string.Empty;
                string InvNo = Fkey;
                // If there are fewer numbers than keys, the index read throws and is swallowed, so
                // InvNo stays equal to the key. With keys "a;b;c" and numbers "1;2", the third
                // file is named after "c".
                try
                {
                    InvNo = _ListInvNo[i];
                }
                catch { }
                object[] param = new object[] { Fkey, userName, userPass };
                object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);
                if (strRes != null)
                {
                    // This line is not inside a try, so a non-null reply shorter than five
                    // characters throws out of the whole method. Trim runs after Substring, so
                    // only those five characters are trimmed.
                    switch (strRes.ToString().Substring(0, 5).Trim().ToUpper())
                    {
                        case "ERR:1":
                            errCode = "(VNPT) - Tên đăng nhập hoặc mật khẩu không đúng!";
                            break;
                        case "ERR:6":
                            errCode = "(VNPT) - Không tìm thấy hóa đơn!";
                            break;
                        default:
                            try
                            {
                                // errCode is cleared for each key. A reply that is neither a
                                // listed error nor Base64 leaves it empty, so the entry is
                                // marked ERR.
                                if (strRes.ToString().Length % 4 == 0 && Regex.IsMatch(strRes.ToString(), @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None))
                                {
                                    errCode = "OK";
                                }
                            }
                            catch (Exception ex)
                            {
                                errCode = ex.Message;
                            }
                            break;
                    }
                }
                else
                    errCode = "Dữ liệu đầu vào không hợp lệ!";
                // Any errCode other than "OK" is marked "ERR". An empty errCode, from a reply that
                // is neither a listed error nor Base64, gives an entry with empty content.
                list.Add(string.Format("{0}|{1}|{2}|{3}", Fkey, InvNo, errCode.Equals("OK") ? errCode : "ERR", errCode.Equals("OK") ? strRes.ToString() : errCode));
            }
            string folder_select = string.Empty;
            // If the user cancels, folder_select stays empty and Path.Combine yields a bare file
            // name, which is written relative to the current directory.
            FolderBrowserDialog save = new FolderBrowserDialog();
            DialogResult save_res = save.ShowDialog();
            if (save_res == DialogResult.OK)
                folder_select = save.SelectedPath;
            foreach (string item in list)
            {
                string key = item.Split('|')[0];
                string connent = item.Split('|')[3];
                string status = item.Split('|')[2];
                string invoke = item.Split('|')[1];
                DataRow drRes = dsRes.Tables[1].NewRow();
                drRes["key"] = key;
                // The file name is the invoice number, '_', and the bracketed date. GetPDF later
                // replaces any dots and adds ".pdf".
                string file_name = System.IO.Path.Combine(folder_select, string.Format("{0}_{1}", invoke, "(" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")"));
                // GetPDF returns its input on success and an exception message on failure, so
                // result holds either the Base64 text or that message.
                drRes["result"] = status.ToString().Trim().Equals("OK") ? GetPDF(connent.ToString().Trim(), file_name) : connent;
                // An "OK" entry is downgraded to "ERR" when GetPDF's return differs from the
                // content, which happens only when the write or decode threw.
                drRes["status"] = status.ToString().Trim().Equals("OK") && !drRes["result"].ToString().Equals(connent.ToString().Trim()) ? "ERR" : status;
                dsRes.Tables[1].Rows.Add(drRes);
            }
            return dsRes;
        }

        /// <summary>
        /// Decodes Base64 content and writes it as a PDF. Success is signalled by returning the
        /// same string that was passed in, and failure by returning the exception message.
        /// </summary>
        private static string GetPDF(string ContrainFile, string file_name)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(ContrainFile);
                // Only the file-name part is changed: quotes and dots become '_' and ".pdf" is
                // appended. A path ending in "1.5_(x)" becomes "1_5_(x).pdf" in the same
                // directory.
                file_name = string.Format("{0}.pdf", System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file_name), System.IO.Path.GetFileName(file_name).Replace('"', '_').Replace(".", "_")));
                System.IO.File.WriteAllBytes(file_name, bytes);
                return ContrainFile;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Looks up each ';'-separated key with listInvByCusFkey and adds one row per key from the
        /// first row of the parsed reply. The first "ERR" reply adds an error and stops the loop.
        /// Result rows are kept only if success is true at the end.
        /// </summary>
        public static DataSet GetListInvbyFkey(string proxyServer, string url, string username, string pass, string listFkey)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            bool success = false;

            // These columns are added only when DataResStruct did not already create them, so a
            // second Add with the same name cannot throw.
            if (!dsRes.Tables[1].Columns.Contains("stt_rec")) dsRes.Tables[1].Columns.Add("stt_rec");
            if (!dsRes.Tables[1].Columns.Contains("tinh_trang_hddt")) dsRes.Tables[1].Columns.Add("tinh_trang_hddt");
            if (!dsRes.Tables[1].Columns.Contains("mau_hddt")) dsRes.Tables[1].Columns.Add("mau_hddt");
            if (!dsRes.Tables[1].Columns.Contains("so_seri_hddt")) dsRes.Tables[1].Columns.Add("so_seri_hddt");
            if (!dsRes.Tables[1].Columns.Contains("so_ct_hddt")) dsRes.Tables[1].Columns.Add("so_ct_hddt");

            string service_name = "PortalService";
            string func_name = "listInvByCusFkey";

            string[] ListFkey = listFkey.Split(';');
            try
            {
                foreach (string fkey in ListFkey)
                {
                    // The two empty strings fill remote parameters that this lookup leaves blank;
                    // only the key and credentials are supplied.
                    object[] param = new object[] { fkey, string.Empty, string.Empty, username, pass };
                    object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);
                    if (strRes != null)
                    {
                        if (strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                        {
                            // An ERR reply ends the loop with success false, so rows gathered for
                            // earlier keys are cleared below.
                            tbError(ref dsRes, strRes);
                            success = false;
                            break;
                        }
                        DataRow dr = dsRes.Tables[1].NewRow();
                        System.IO.StringReader sr = new System.IO.StringReader(strRes.ToString());
                        DataSet dsDataRes = new DataSet();
                        dsDataRes.ReadXml(sr);
                        // A reply that parses to no rows adds nothing but still counts as success.
                        if (dsDataRes.Tables.Count > 0 && dsDataRes.Tables[0].Rows.Count > 0)
                        {
                            dr["stt_rec"] = fkey;
                            // DefaultView[0] is the first row in the view's order, which matches
                            // table order because no sort or filter is set here.
                            dr["tinh_trang_hddt"] = dsDataRes.Tables[0].DefaultView[0]["status"];
                            dr["mau_hddt"] = dsDataRes.Tables[0].DefaultView[0]["pattern"];
                            dr["so_seri_hddt"] = dsDataRes.Tables[0].DefaultView[0]["serial"];
                            dr["so_ct_hddt"] = dsDataRes.Tables[0].DefaultView[0]["invNum"];
                            dsRes.Tables[1].Rows.Add(dr);
                        }
                        success = true;
                        continue;
                    }
                    else
                        tbError(ref dsRes, strRes);
                }
            }
            catch (Exception ex)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }

            // Results are all or nothing: any path that leaves success false, including an
            // exception before any good key, empties Tables[1] while the error rows remain.
            if (!success)
            {
                dsRes.Tables[1].Rows.Clear();
            }

            return dsRes;
        }
        /// <summary>
        /// Asks the service for the hash of the invoice identified by key and returns the raw
        /// reply. A null reply throws NullReferenceException, which both callers catch and record
        /// as -200.
        /// </summary>
        public static string getHashInv(string proxyServer,
                                        string url, 
                                        string Account, 
                                        string ACpass, 
                                        string username, 
                                        string pass, 
                                        string serialCert, 
                                        string key, 
                                        string pattern)
        {
            DataSet dsRes = new DataSet();
            string service_name = "PublishService";
            string func_name = "getHashInv";

            string strInput = string.Format("<Invoices><Inv><key>{0}</key></Inv></Invoices>", key);

            object[] param = new object[] { Account, ACpass, username, pass, serialCert, strInput, pattern };
            object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);
            return strRes.ToString();
        }
        /// <summary>
        /// Lets the user pick one certificate from the current user's personal store. It returns
        /// the first selected certificate, or null if the dialog is cancelled. The store is opened
        /// read-only.
        /// </summary>
        public static X509Certificate2 GetCertificate()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection cers = store.Certificates;
            X509Certificate2 signingCert = null;
            string str_List_Digita_SignCert = string.Empty;
            string str_Notice_Mess = string.Empty;
            // An M_LAN value of "V" selects the Vietnamese captions; any other value selects the
            // English ones.
            if (JalroTra.StartupBase.M_LAN.Equals("V"))
            {
                str_List_Digita_SignCert = "Danh sách chữ ký số";
                str_Notice_Mess = "Hãy chọn một chứng thư số";
            }
            else
            {
                str_List_Digita_SignCert = "List of digital certificate";
                str_Notice_Mess = "Please choose a digital certificate";
            }
            X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(cers, str_List_Digita_SignCert, str_Notice_Mess, X509SelectionFlag.SingleSelection);
            if (scollection.Count > 0)
            {
                X509Certificate2Enumerator enumerator = scollection.GetEnumerator();
                enumerator.MoveNext();
                signingCert = enumerator.Current;
            }
            store.Close();
            return signingCert;
        }

        /// <summary>
        /// Signs a server-supplied hash with the certificate's RSA private key and returns the
        /// signature as Base64. A null certificate, a null key or any exception yields an empty
        /// string. The content list records progress and is written out only on failure.
        /// </summary>
        public static string SignHashCert(X509Certificate2 current, string hashValue)
        {
            string res = string.Empty;
            List<string> content = new List<string>();
            try
            {
                if (current == null)
                    return string.Empty;
                RSACryptoServiceProvider rsa = null;
                content.Add("Log start");
                // The explicit cast throws InvalidCastException when the key is not an
                // RSACryptoServiceProvider, and the catch then returns an empty string.
                rsa =(RSACryptoServiceProvider) current.PrivateKey;
                if (rsa == null)
                    return string.Empty;
                content.Add("Get hash data");
                // The decoded bytes are signed as they are, as a SHA1 digest. No hashing happens
                // here, and invalid Base64 throws at this step.
                byte[] convertHashData = Convert.FromBase64String(hashValue);
                content.Add("Get MapNameToOID");
                string hashAlgorism = CryptoConfig.MapNameToOID("SHA1");
                content.Add("Get SignHash");
                byte[] signature = rsa.SignHash(convertHashData, hashAlgorism);
                content.Add("ToBase64String");
                res = Convert.ToBase64String(signature);
            }
            catch (System.Exception ex)
            {
                try
                {
                    content.Add("=========== Error ============");
                    content.Add(ex.Message);
                    // Overwrites signErr.log in the temp folder on each failure. The last step
                    // logged before the error shows where it stopped; for example, "Get hash data"
                    // followed by the error means the Base64 decode failed.
                    System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "signErr.log"), string.Join("\r\n", content.ToArray()));
                }
                catch (System.Exception exFile)
                {

                }
                // Callers do not check for the empty result; they send it as signValue.
                return string.Empty;
            }

            return res;
        }

        /// <summary>
        /// Asks the service to undo an invoice identified by id. It returns the reply text, or an
        /// empty string when the reply is null, and every caller ignores the result.
        /// </summary>
        private static string rolBackWithToken(string proxyServer, string url, string Account, string ACpass, string username, string pass, string pattern, string id)
        {
            DataSet dsRes = new DataSet();
            string service_name = "PublishService";
            string func_name = "rolBackWithToken";

            object[] param = new object[] { Account, ACpass, id, username, pass, pattern};
            object strRes = EvreDex.EInvoice.Util.Invoke(proxyServer, url, service_name, func_name, param);
            return strRes == null ? string.Empty : strRes.ToString();
        }

        /// <summary>
        /// Uploads customer rows. The password is decrypted first, outside the try, so a decrypt
        /// failure reaches the caller. The table is turned into XML by DataTableToXml, and the
        /// integer code from UpdateCus is mapped to an "OK:" or "ERR:" string.
        /// </summary>
        public static string UpdateCustomer(string url, string username, string pass, DataTable data)
        {
            string result = "";
            pass = EInvService.DecryptString(pass);
            try
            {
                hsm.PublishService service = new hsm.PublishService();
                service.Url = url;
                int count = data.Rows.Count;
                string xmlData = DataTableToXml(data);
                int rs = service.UpdateCus(xmlData, username, pass, 0);

                // The remote codes -1, -2 and -3 map to the text codes -3, -4 and -5. A positive
                // count n gives "OK:n:n", so 3 gives "OK:3:3". Zero, or anything below -3, gives
                // the catch-all "ERR:-10".
                switch (rs)
                {
                    case -1:
                        result = "ERR:-3:Tài khoản đăng nhập sai, không có quyền thêm khách hàng";
                        break;
                    case -2:
                        result = "ERR:-4:Không import được khách hàng vào database";
                        break;
                    case -3:
                        result = "ERR:-5:Dữ liệu xml đầu vào không đúng quy định";
                        break;
                    default:
                        if (rs > 0)
                            result = "OK:" + rs.ToString() + ":" + rs.ToString();
                        else
                            result = "ERR:-10:Lỗi không xác định";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failure inside DataTableToXml, collapses into the
                // same catch-all message.
                result = "ERR:-10:Lỗi không xác định";
            }

            return result;
        }

        /// <summary>
        /// Builds a "&lt;Customers&gt;" document from Data using a template file next to the
        /// assembly that defines StartupBase. The template's columns set the output element names
        /// and their order. Each template element's text names the Data column to read, so
        /// "&lt;Customer&gt;&lt;Name&gt;colA&lt;/Name&gt;&lt;/Customer&gt;" emits "&lt;Name&gt;"
        /// holding row["colA"].
        /// </summary>
        private static string DataTableToXml(DataTable Data)
        {
            string result = string.Empty;
            string TemplateFileName = "Customers.xml";
            string TemplateFolder = System.IO.Path.GetDirectoryName(typeof(StartupBase).Assembly.Location);
            TemplateFolder = System.IO.Path.Combine(TemplateFolder, System.IO.Path.Combine(@"Template\Invoice\VNPT", TemplateFileName));

            DataSet dsTemplates = new DataSet();
            // Read as a DataSet, the template's first table provides the column list in template
            // order.
            dsTemplates.ReadXml(TemplateFolder);

            DataTable dtTemplates = dsTemplates.Tables[0];
            XmlDocument xmlMain = new XmlDocument();
            // The template is loaded a second time as XML so the mapping text of each element can
            // be read.
            xmlMain.Load(TemplateFolder);

            result += "<Customers>";

            // SelectNodes("/Customer") matches only a root element named Customer. Any other root
            // leaves the list empty, so every element is written empty.
            XmlNodeList xml_dataset = xmlMain.SelectNodes("/Customer");
            foreach(DataRow row in Data.Rows)
            {
                result += "<Customer>";
                foreach (DataColumn col in dtTemplates.Columns)
                {
                    string strTransName = string.Empty;
                    // Only the first matched node is used. If that node lacks the element, the
                    // indexer returns null and the property access throws, which UpdateCustomer
                    // reports as ERR:-10.
                    foreach (XmlNode xml_Col in xml_dataset)
                    {
                        strTransName = xml_Col[col.ColumnName].InnerText;
                        break;
                    }
                    string strValue = string.Empty;
                    // An element with empty mapping text is written as an empty element. A mapping
                    // that names a column missing from Data throws on the next line.
                    if (strTransName != string.Empty)
                    {
                        strValue = row[strTransName].ToString().Trim();
                        strValue = strValue.Equals(string.Empty) ? string.Empty : System.Security.SecurityElement.Escape(strValue);
                    }
                    // Values are XML-escaped before insertion.
                    result += string.Format("<{0}>{1}</{0}>", col.ColumnName, strValue);
                }
                result += "</Customer>";
            }
            result += "</Customers>";
            return result;
        }
    }
}
