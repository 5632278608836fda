/*
 * Wraps calls to a remote invoice web service named PublishService: issuing, updating, cancelling,
 * checking and downloading invoices, plus updating customers. Each reply becomes a two-table
 * DataSet, where table 0 collects error rows (error_code, mess_text, xml_inv) and table 1 collects
 * result rows. Most calls go through EvreDex.EInvoice.Util.Invoke with the service name, a method
 * name and a positional argument array, and replies that are not recognised go to tbError, which
 * reads them as JSON. Issuing and updating first call CheckTrungFkey, which runs CheckInfoInvoices
 * on the record key and stops when the service already holds an invoice for it. The multi-invoice
 * download asks the user for a folder and saves one PDF per link.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using System.IO.Compression;

using System.Web.Services.Protocols;
using System.Web.Services;
using System.Net;
using Microsoft.CSharp;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows.Forms;
using JalroTra;
namespace FA11Einvoice
{
    class MInvoice
    {
        /// <summary>
        /// Service name passed to Invoke in every call here that goes through
        /// EvreDex.EInvoice.Util.
        /// </summary>
        private static string serviceName0 = "PublishService";
        /// <summary>
        /// Issues one invoice from xmlInvData under the key stt_rec. Table 0 gets -201 when the key
        /// already exists on the service, -200 when anything throws, or a tbError code when the
        /// reply is not OK. On success, one table 1 row holds the returned pattern, the serial, the
        /// zero-padded number and the key.
        /// </summary>
        public static System.Data.DataSet AddIssuingInvoices(string proxyServer, string url, string Account, string ACpass, string xmlInvData,
           string username, string pass, string serialCert, string pattern, string serial, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);//tạo bảng lỗi và bảng kết quả tra về
            string serviceName = serviceName0;
            string methodName = "AddIssuingInvoices";//tên method gọi trong file wsdl
            string proxy = url;
            string Key = stt_rec;

            try
            {
                // CheckTrungFkey returns false once the service already holds an invoice for this
                // key, so the same record is not issued twice through this method.
                if (!CheckTrungFkey(proxyServer, url, Account, ACpass, Key, username, pass, serialCert, pattern, serial))
                {
                    DataRow drErr = dsRes.Tables[0].NewRow();
                    drErr["error_code"] = "-201";
                    drErr["mess_text"] = "Key " + stt_rec + " của hóa đơn đã sử dụng!";
                    dsRes.Tables[0].Rows.Add(drErr);
                }
                else
                {
                    // The order must match the service method's parameter list, and the url is
                    // sent again as the last argument.
                    object[] args = { username, pass, xmlInvData, Account, ACpass, serialCert, pattern, serial, proxy };//tham số gọi lên webservice
                                                                                                                       //thực hiện gọi webservice
                    object ws = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, args);

                    // A null or blank reply goes to tbError. There, null becomes -200, and blank
                    // text parses as an empty JSON array and becomes -100.
                    if (ws != null && !string.IsNullOrEmpty(ws.ToString().Trim()))//nếu tra về != rỗng
                    {
                        // Only the first two characters are compared, ignoring case. A
                        // one-character reply makes Substring throw and ends in the catch with
                        // -200.
                        if (ws.ToString().Substring(0, 2).ToUpper().Equals("OK"))//nếu OK
                        {
                            String SubInvNo;
                            String Pattern;
                            String Serial;
                            String InvNo;

                            // The reply is read as OK:pattern;serial-prefix_number,rest. For
                            // example, "OK:P1;S1-K_45,x" gives "P1;S1-K_45,x" after the colon,
                            // pattern "P1", serial "S1" and number "45", which is stored as
                            // "0000045". A reply missing any of these separators throws an index
                            // error and lands in the catch.
                            SubInvNo = ws.ToString().Split(':')[1].Trim();
                            Pattern = SubInvNo.Split(';')[0].Trim();
                            Serial = SubInvNo.Split(';')[1].Split('-')[0];
                            InvNo = SubInvNo.Split(';')[1].Split('-')[1].Split('_')[1].Split(',')[0];

                            DataRow drRes = dsRes.Tables[1].NewRow();
                            drRes["mau_hddt"] = Pattern;
                            drRes["so_seri_hddt"] = Serial;
                            drRes["so_ct_hddt"] = InvNo.PadLeft(7, '0');
                            drRes["key"] = Key;
                            dsRes.Tables[1].Rows.Add(drRes);
                        }
                        else
                        {
                            tbError(ref dsRes, ws);
                        }
                    }
                    else
                    {
                        tbError(ref dsRes, ws);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the key check, the service call or the reply
                // parsing, becomes one -200 row carrying the exception message.
                DataRow drErr = dsRes.Tables[0].NewRow();
                drErr["error_code"] = "-200";
                drErr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drErr);
            }

            return dsRes;
        }

        /// <summary>
        /// Follows the same flow as AddIssuingInvoices, but calls the service method
        /// UpdateIssuingInvoices with the extra type value and a reference to an existing invoice.
        /// The reply is parsed the same way, and the result row holds the returned pattern, serial
        /// and number.
        /// </summary>
        public static System.Data.DataSet UpdateIssuingInvoices(string proxyServer, string url, string Account, string ACpass, string xmlInvData, string username,
            string pass, string serialCert, int type, string pattern, string serial, string so_hd_hddt, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);//tạo bảng lỗi và bảng kết quả tra về
            string serviceName = serviceName0;
            string methodName = "UpdateIssuingInvoices";//tên method gọi trong file wsdl
            string StrInv = string.Empty;
            string proxy = url;
            string Key = stt_rec;

            try
            {
                // The key check runs here too, so stt_rec must be a key the service does not yet
                // know.
                if (!CheckTrungFkey(proxyServer, url, Account, ACpass, Key, username, pass, serialCert, pattern, serial))
                {
                    DataRow drErr = dsRes.Tables[0].NewRow();
                    drErr["error_code"] = "-201";
                    drErr["mess_text"] = "Key " + stt_rec + " của hóa đơn đã sử dụng!";
                    dsRes.Tables[0].Rows.Add(drErr);
                }
                else
                {

                    // The reference is pattern;serial;number with the number left-padded to seven
                    // digits. For example, pattern P1, serial S1 and number 45 give
                    // "P1;S1;0000045". With an empty pattern the reference stays empty.
                    if (pattern != string.Empty)
                        StrInv = string.Format("{0};{1};{2}", pattern, serial, so_hd_hddt.ToString().PadLeft(7, '0'));

                    // type and StrInv sit between serialCert and pattern, and this order must
                    // match the service method.
                    object[] args = { username, pass, xmlInvData, Account, ACpass, serialCert, type, StrInv, pattern, serial, proxy };//tham số gọi lên webservice
                                                                                                                                     //thực hiện gọi webservice
                    object ws = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, args);

                    if (ws != null && !string.IsNullOrEmpty(ws.ToString().Trim()))//nếu tra về != rỗng
                    {
                        if (ws.ToString().Substring(0, 2).ToUpper().Equals("OK"))//nếu OK
                        {
                            String SubInvNo;
                            String Pattern;
                            String Serial;
                            String InvNo;

                            // Uses the same OK:pattern;serial-prefix_number,rest layout as
                            // AddIssuingInvoices. A reply that does not fit throws and is reported
                            // as -200.
                            SubInvNo = ws.ToString().Split(':')[1].Trim();
                            Pattern = SubInvNo.Split(';')[0].Trim();
                            Serial = SubInvNo.Split(';')[1].Split('-')[0];
                            InvNo = SubInvNo.Split(';')[1].Split('-')[1].Split('_')[1].Split(',')[0];

                            DataRow drRes = dsRes.Tables[1].NewRow();
                            drRes["mau_hddt"] = Pattern;
                            drRes["so_seri_hddt"] = Serial;
                            drRes["so_ct_hddt"] = InvNo.PadLeft(7, '0');
                            drRes["key"] = Key;
                            dsRes.Tables[1].Rows.Add(drRes);

                        }
                        else
                        {
                            tbError(ref dsRes, ws);
                        }
                    }
                    else
                    {
                        tbError(ref dsRes, ws);
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow drErr = dsRes.Tables[0].NewRow();
                drErr["error_code"] = "-200";
                drErr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drErr);
            }

            return dsRes;
        }

        /// <summary>
        /// Cancels the invoice described by the first row of Data.Tables[0] through the service
        /// method CancelInvoices. Every reply goes through tbError, so a JSON reply with an ok
        /// field and no error field adds no row at all, while any other reply adds an error row.
        /// </summary>
        public static System.Data.DataSet DeleteInvoices(string proxyServer, string url, string Account, string ACpass, string username, string pass,
            System.Data.DataSet Data)
        {

            string pattern = string.Empty;
            string serial = string.Empty;
            string inv_no = string.Empty;

            // Only row 0 is read. An empty table throws here, before the try, so the exception
            // reaches the caller.
            pattern = Data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
            serial = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
            inv_no = Data.Tables[0].Rows[0]["so_ct_hddt"].ToString().Trim();

            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);//tạo bảng lỗi và bảng kết quả tra về
            try
            {
                string serviceName = serviceName0;
                string methodName = "CancelInvoices";//tên method gọi trong file wsdl
                // The serial is wrapped in CDATA while the number is inserted as is, so only the
                // serial may contain XML special characters.
                string StrInv =
                   string.Format(
                   "<Invoices><Inv><Serial><![CDATA[{0}]]></Serial><InvNo>{1}</InvNo></Inv></Invoices>",
                   serial, inv_no);
                string proxy = url;
                // The pattern travels as a separate argument, not inside the XML.
                object[] args = { username, pass, StrInv, Account, ACpass, pattern, proxy };//tham số gọi lên webservice
                //thực hiện gọi webservice
                object ws = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, args);

                tbError(ref dsRes, ws);
            }
            catch (Exception ex)
            {
                DataRow drErr = dsRes.Tables[0].NewRow();
                drErr["error_code"] = "-200";
                drErr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drErr);
            }

            return dsRes;
        }

        /// <summary>
        /// Sends each row of data as a customer XML document, one service call per row. Each
        /// accepted row adds a table 1 row with its ma_kh value and the XML sent. The loop stops at
        /// the first rejected row, so later rows are not sent, while earlier successes stay in
        /// table 1.
        /// </summary>
        public static System.Data.DataSet UpdateCustomer(string proxyServer, string url, string username, string pass,
            System.Data.DataTable data)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);//tạo bảng lỗi và bảng kết quả tra về

            try
            {
                string methodName = string.Empty;//tên method gọi trong file wsdl

                int cout = data.Rows.Count;
                for (int i = 0; i < cout; i++)
                {
                    // Builds the XML from the template mapping, reading the template file again
                    // for every row.
                    string xmlCus = DataTableToXml(data.Rows[i]);

                    try
                    {
                        // The file is overwritten on each row, so afterwards the temp file holds
                        // the last XML built. Write errors are ignored so that logging cannot stop
                        // the upload.
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "UpdateCustomer.log"), xmlCus);
                    }
                    catch (Exception)
                    {

                    }

                    string proxy = url;
                    var serviceName = serviceName0;//tên file wsdl
                    var nameMethod = "UpdateCustomer";
                    object[] args = { xmlCus, username, pass, proxy };//tham số gọi lên webservice
                                                                      //thực hiện gọi webservice

                    object ws = new FA11Einvoice.mv.PublishService()
                    { Url = url }.UpdateCustomer(xmlCus, username, pass, proxy);

                    // Success is only the exact reply text "Cập nhật thành công" (update
                    // successful). Any other text, including a JSON error, goes to tbError with
                    // the XML attached before the loop breaks.
                    if (!string.IsNullOrEmpty((string)ws) && ws.ToString().Equals("Cập nhật thành công"))//nếu tra về != rỗng
                    {
                        DataRow drRes = dsRes.Tables[1].NewRow();
                        drRes["key"] = data.Rows[i]["ma_kh"];
                        drRes["xml_inv"] = xmlCus;
                        dsRes.Tables[1].Rows.Add(drRes);

                    }
                    else
                    {
                        tbError(ref dsRes, ws, xmlCus);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow drErr = dsRes.Tables[0].NewRow();
                drErr["error_code"] = "-200";
                drErr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drErr);
            }

            return dsRes;
        }
        /// <summary>
        /// Asks the service for the invoices stored under one or more keys and adds one table 1 row
        /// per invoice found. CheckTrungFkey also uses it, treating any result row as a key already
        /// taken.
        /// </summary>
        public static System.Data.DataSet CheckInfoInvoices(string proxyServer, string url, string lstKey,
          string Account, string ACpass, string username, string pass, string serialCert, string pattern, string serial)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);//tạo bảng lỗi và bảng kết quả tra về
            string serviceName = serviceName0;
            string methodName = "CheckInfoInvoices";//tên method gọi trong file wsdl
            string proxy = url;

            int slen_check = 2;

            string mauhd = string.Empty;

            try
            {
                // Columns are added only when the base structure lacks them, so an existing column
                // is not added twice.
                if (!dsRes.Tables[1].Columns.Contains("key")) dsRes.Tables[1].Columns.Add("key", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("stt_rec")) dsRes.Tables[1].Columns.Add("stt_rec", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("tinh_trang_hddt")) dsRes.Tables[1].Columns.Add("tinh_trang_hddt", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("mau_hddt")) dsRes.Tables[1].Columns.Add("mau_hddt", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("so_seri_hddt")) dsRes.Tables[1].Columns.Add("so_seri_hddt", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("so_ct_hddt")) dsRes.Tables[1].Columns.Add("so_ct_hddt", typeof(string));

                // Keys may be given separated by semicolons, and the service receives them
                // comma-separated; for example, "A;B" becomes "A,B".
                lstKey = lstKey.Replace(';', ',');
                // The argument order must match the service method's parameters.
                object[] args = { username, pass, lstKey, Account, ACpass, serialCert, slen_check, mauhd, pattern, serial, proxy };//tham số gọi lên webservice
                                                                                                                                 //thực hiện gọi webservice
                object ws = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, args);

                // A non-empty reply is treated as XML. Text that is not XML throws in ReadXml and
                // is reported as -200.
                if (ws != null && !string.IsNullOrEmpty(ws.ToString().Trim()))//nếu tra về != rỗng
                {
                    StringReader theReader = new StringReader(ws.ToString());

                    DataSet ds = new DataSet();
                    // While the reply is parsed, DTD processing is prohibited and external
                    // resources are not resolved.
                    ds.ReadXml(XmlReader.Create(theReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

                    // An XML reply with no rows in its first table adds nothing to either table,
                    // which CheckTrungFkey reads as an unused key.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            DataRow drRes = dsRes.Tables[1].NewRow();

                            // FKey fills both key and stt_rec. Status "1" is stored as "2", and
                            // any other status is copied unchanged. Reply rows need FKey, Status,
                            // Pattern, Serial and InvNo columns, or the indexer throws.
                            drRes["key"] = dr["FKey"];
                            drRes["stt_rec"] = dr["FKey"];
                            drRes["tinh_trang_hddt"] = dr["Status"].ToString().Trim().Equals("1") ? "2" : dr["Status"];
                            drRes["mau_hddt"] = dr["Pattern"];
                            drRes["so_seri_hddt"] = dr["Serial"];
                            drRes["so_ct_hddt"] = dr["InvNo"];
                            dsRes.Tables[1].Rows.Add(drRes);
                        }
                    }
                }
                else
                {
                    // A null reply becomes -200 and a blank one becomes -100 through tbError.
                    tbError(ref dsRes, ws);
                }
            }
            catch (Exception ex)
            {
                DataRow drErr = dsRes.Tables[0].NewRow();
                drErr["error_code"] = "-200";
                drErr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drErr);
            }

            return dsRes;
        }


        /// <summary>
        /// Fetches the link for one invoice key and opens it with the system's default handler. It
        /// returns "OK" when the link is opened, an invalid-input message for a null reply or a
        /// non-http(s) link, the exception text when the reply is not a URI, and an empty string
        /// for a blank reply. Exceptions from the service call itself are not caught here.
        /// </summary>
        public static string DownloadInvoices(string proxyServer, string url, string Account, string ACpass, string FKey,
            string username, string pass, string file_name)
        {
            string mess = string.Empty;
            string serviceName = serviceName0;
            string methodName = "DownloadInvoices";//tên method gọi trong file wsdl
            string proxy = url;
            object[] args = { username, pass, FKey, Account, ACpass, proxy };//tham số gọi lên webservice
            //thực hiện gọi webservice
            object ws = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, args);

            if (ws != null && !string.IsNullOrEmpty(ws.ToString().Trim()))//nếu tra về != rỗng
            {
                 
                try
                {
                    // new Uri throws for relative or malformed text, and that message is returned.
                    var uri = new Uri(ws.ToString());
                    if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    {
                        mess = "Dữ liệu đầu vào không hợp lệ!";
                    }
                    else
                    {
                        mess = "OK";
                        // mess is set before starting, so a failure in Process.Start replaces it
                        // with the exception text.
                        Process.Start(uri.AbsoluteUri);
                    }
                }
                catch (Exception ex)
                {
                    mess = ex.Message;
                }
            }
            else if (ws == null)
            {
                mess =  "Dữ liệu đầu vào không hợp lệ!";
            }

            return mess;
        }

        /// <summary>
        /// Downloads the PDFs for several invoice keys in two passes. First it queries a link per
        /// key and packs the key, number, status and link or message into strings. Then, after the
        /// user picks a folder, it downloads each OK link. Table 1 gets one row per key, with
        /// result holding the link or an error text and status holding OK or ERR.
        /// </summary>
        public static System.Data.DataSet DownloadListInv(string proxyServer, string url, string Account, string ACpass, string Listfkey, string username,
            string pass, string ListInvNo)
        {
            DataSet dsRes = new DataSet();
            DataTable tbTableError = new DataTable();
            tbTableError.Columns.Add("error_code");
            tbTableError.Columns.Add("mess_text");
            tbTableError.Columns.Add("xml_inv");
            dsRes.Tables.Add(tbTableError);
            dsRes.Tables[0].TableName = "Table Error";

            DataTable tbTableRes = new DataTable();
            tbTableRes.Columns.Add("key");
            tbTableRes.Columns.Add("result");
            tbTableRes.Columns.Add("status");
            dsRes.Tables.Add(tbTableRes);
            dsRes.Tables[1].TableName = "Table Result";

            List<string> nList = new List<string>();

            string serviceName = serviceName0;
            string methodName = "DownloadInvoices";//tên method gọi trong file wsdl
            string proxy = string.Empty;
            string mess;
            // Keys and invoice numbers are matched by position, and both lists use ';' as the
            // separator.
            string[] ArrayKey = Listfkey.Split(';');
            string[] arrayInvNo = ListInvNo.Split(';');
            int length = ArrayKey.Count();
            for (int i = 0; i < length; i++)
            {
                string FKey = ArrayKey[i];
                string invNo = FKey;
                try
                {
                    // When the number list is shorter, the index throws and the key itself serves
                    // as the file name stem.
                    invNo = arrayInvNo[i];
                }
                catch { }

                mess = string.Empty;
                // Here url goes directly into the last argument. An exception from Invoke is not
                // caught and ends the whole batch.
                object[] args = { username, pass, FKey, Account, ACpass, url };//tham số gọi lên webservice
                //thực hiện gọi webservice
                object ws = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, args);

                if (ws != null && !string.IsNullOrEmpty(ws.ToString().Trim()))//nếu tra về != rỗng
                {
                    // Any reply containing "http" anywhere counts as a link. Other non-empty text
                    // is kept as the error message.
                    if (ws.ToString().Contains("http"))
                        mess = "OK";
                    else
                        mess = ws.ToString();
                }
                else
                    mess = "Dữ liệu đầu vào không hợp lệ!";

                // Entries are packed as key|number|OK-or-ERR|link-or-message and split again
                // below. A key, number or message containing '|' shifts or cuts the fields.
                nList.Add(string.Format("{0}|{1}|{2}|{3}",
                    FKey,
                    invNo,
                    mess.Equals("OK") ? mess : "ERR",
                    mess.Equals("OK") ? ws.ToString() : mess));

            }

            string path = string.Empty;
            // The dialog blocks until it is closed. When it is cancelled, path stays empty and
            // Path.Combine yields a bare file name, so the files go to the process's current
            // directory.
            FolderBrowserDialog fldBrowserDialog = new FolderBrowserDialog();
            DialogResult dlg = fldBrowserDialog.ShowDialog();
            if (dlg == DialogResult.OK)
                path = fldBrowserDialog.SelectedPath;

            foreach (string str in nList)
            {
                string _fKey = str.Split('|')[0];
                string _invNo = str.Split('|')[1];
                string _status = str.Split('|')[2];
                string _message = str.Split('|')[3];

                DataRow dr = dsRes.Tables[1].NewRow();
                dr["key"] = _fKey;
                // The name is number_(date), using the current culture's short date pattern with
                // '/' turned into '-'. GetPDF then replaces dots and double quotes and adds .pdf.
                string fileName = Path.Combine(path, string.Format("{0}_{1}", _invNo, "(" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")"));
                // GetPDF gives back the link when the download works and the exception message
                // when it fails.
                dr["result"] = _status.ToString().Trim().Equals("OK") ? GetPDF(_message.ToString().Trim(), fileName) : _message;
                // An OK entry whose GetPDF result differs from the link failed to download and is
                // marked ERR. ERR entries keep their status and message.
                dr["status"] = _status.ToString().Trim().Equals("OK") && !dr["result"].ToString().Equals(_message.ToString().Trim()) ? "ERR" : _status;
                dsRes.Tables[1].Rows.Add(dr);
            }

            return dsRes;
        }
        /// <summary>
        /// Saves the file behind ContrainFile under file_name plus .pdf, replacing dots and double
        /// quotes in the name part with underscores while keeping the directory part. For example,
        /// the stem "45_(a.b)" becomes "45_(a_b).pdf". Any exception from the URI, the path or the
        /// download comes back as its message, which the caller detects by comparing the result
        /// with the link.
        /// </summary>
        private static string GetPDF(string ContrainFile, string file_name)
        {
            try
            {
                var uri = new Uri(ContrainFile.ToString());
                file_name = string.Format("{0}.pdf", Path.Combine(Path.GetDirectoryName(file_name), Path.GetFileName(file_name).Replace('"', '_').Replace(".", "_")));

                using (WebClient wc = new WebClient())
                {
                    // The download completes before this returns. The link is returned, not a
                    // path.
                    wc.DownloadFile(uri, file_name);
                }
                return ContrainFile;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        #region Func add-on
        /// <summary>
        /// Turns a reply into error rows in table 0. Null gives -200 with an invalid-input message.
        /// Otherwise the reply is wrapped in brackets and read as a JSON array into a DataTable, so
        /// {"error":"x"} yields code 11 with "(MInvoice) - x!". An empty array, as from a blank
        /// reply, yields -100, and non-JSON text yields 11 with the raw reply. A reply with only an
        /// ok field adds no row to either table.
        /// </summary>
        private static void tbError(ref DataSet dsRes, object strRes)
        {
            var drRes = dsRes.Tables[0].NewRow();
            var drRes2 = dsRes.Tables[1].NewRow();
            if (strRes == null)
            {
                drRes["error_code"] = "-200";
                drRes["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
                dsRes.Tables[0].Rows.Add(drRes);
            }
            else
            {
                try
                {
                    // The brackets let a single JSON object be read as a one-row table.
                    DataTable tbjson = (DataTable)JsonConvert.DeserializeObject("[" + strRes + "]", typeof(DataTable));

                    if (tbjson.Rows.Count > 0)
                    {
                        if (tbjson.Columns.Contains("ok"))
                        {
                            drRes2["key"] = 10;
                            drRes2["xml_inv"] = "OK";

                        }
                        if (tbjson.Columns.Contains("error"))
                        {
                            drRes["error_code"] = 11;
                            // Only the first row's error text is used.
                            drRes["mess_text"] = "(MInvoice) - " + tbjson.Rows[0]["error"] + "!";
                            dsRes.Tables[0].Rows.Add(drRes);
                        }
                    }
                    else
                    {
                        drRes["error_code"] = "-100";
                        drRes["mess_text"] = "(MInvoice) - " + strRes + "!";
                        dsRes.Tables[0].Rows.Add(drRes);
                    }
                }
                catch
                {
                    drRes["error_code"] = 11;
                    drRes["mess_text"] = "(MInvoice) - " + strRes + "!";
                    dsRes.Tables[0].Rows.Add(drRes);

                }
            }
        }
        /// <summary>
        /// Makes the same decisions with the same codes as the two-argument overload, but every
        /// error row also carries the sent XML in xml_inv, so the caller can see which customer
        /// failed.
        /// </summary>
        private static void tbError(ref DataSet dsRes, object strRes, string xml)
        {
            var drRes = dsRes.Tables[0].NewRow();
            var drRes2 = dsRes.Tables[1].NewRow();
            if (strRes == null)
            {
                drRes["error_code"] = "-200";
                drRes["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
                drRes["xml_inv"] = xml;
                dsRes.Tables[0].Rows.Add(drRes);
            }
            else
            {
                try
                {
                    DataTable tbjson = (DataTable)JsonConvert.DeserializeObject("[" + strRes + "]", typeof(DataTable));

                    if (tbjson.Rows.Count > 0)
                    {
                        if (tbjson.Columns.Contains("ok"))
                        {
                            drRes2["key"] = 10;
                            drRes2["xml_inv"] = "OK";

                        }
                        if (tbjson.Columns.Contains("error"))
                        {
                            drRes["error_code"] = 11;
                            drRes["mess_text"] = "(MInvoice) - " + tbjson.Rows[0]["error"] + "!";
                            drRes["xml_inv"] = xml;
                            dsRes.Tables[0].Rows.Add(drRes);
                        }
                    }
                    else
                    {
                        drRes["error_code"] = "-100";
                        drRes["mess_text"] = "(MInvoice) - " + strRes + "!";
                        drRes["xml_inv"] = xml;
                        dsRes.Tables[0].Rows.Add(drRes);
                    }
                }
                catch
                {
                    drRes["error_code"] = 11;
                    drRes["mess_text"] = "(MInvoice) - " + strRes + "!";
                    drRes["xml_inv"] = xml;
                    dsRes.Tables[0].Rows.Add(drRes);
                }
            }
        }
        /// <summary>
        /// Builds a &lt;Customers&gt;&lt;Customer&gt;…&lt;/Customer&gt;&lt;/Customers&gt; string
        /// for one row from the Customers.xml template under Template\Invoice\M-Invoice beside the
        /// assembly of JalroTra.StartupBase. The template is read twice. As a DataSet, its first
        /// table's columns give the output elements and their order. As an XmlDocument, the root
        /// Customer element's children name the Data column that feeds each element.
        /// </summary>
        private static string DataTableToXml(DataRow Data)
        {
            string sValue = string.Empty;

            string filename = "Customers.xml";
            var AssemblyObject = typeof(JalroTra.StartupBase).Assembly;
            string sSource = Path.GetDirectoryName(AssemblyObject.Location);
            sSource = Path.Combine(sSource, Path.Combine(@"Template\Invoice\M-Invoice", filename)); ;
            string SFieldNodes, sfieldEI;
            DataSet ds = new DataSet();
            ds.ReadXml(sSource);
            DataTable tbEI = (DataTable)ds.Tables[0];
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(sSource);

            sValue += "<Customers>";
            XmlNodeList cls_Document;
            // Only the root Customer element is selected, and only its first match is used below.
            cls_Document = xdoc.SelectNodes("/Customer");
            sValue += "<Customer>";
            foreach (DataColumn dc in tbEI.Columns)
            {
                SFieldNodes = string.Empty;
                foreach (XmlNode i in cls_Document)
                {
                    // Each output element needs a same-named child in the template. Otherwise the
                    // indexer returns null and InnerText throws.
                    SFieldNodes = i[dc.ColumnName].InnerText;
                    break;
                }
                sfieldEI = string.Empty;

                // An empty mapping gives an empty element. Otherwise the named column must exist
                // in Data, and its trimmed value is wrapped in CDATA. For example, mapping text
                // ma_kh with a row value " A01 " gives <Code><![CDATA[A01]]></Code> for element
                // Code, while an empty value gives <Code></Code>.
                if (SFieldNodes != string.Empty)
                {
                    sfieldEI = Data[SFieldNodes].ToString().Trim();
                    sfieldEI = sfieldEI.Equals(string.Empty) ? string.Empty : "<![CDATA["+ sfieldEI + "]]>";
                }
                sValue += string.Format("<{0}>{1}</{0}>", dc.ColumnName, sfieldEI);
            }
            
            sValue += "</Customer>";
            sValue += "</Customers>";
            return sValue;
        }
        /// <summary>
        /// Returns false when CheckInfoInvoices finds at least one invoice for Key, and true
        /// otherwise. If the check fails with an exception or an error reply, table 1 stays empty,
        /// so the key is treated as unused and issuing goes on.
        /// </summary>
        private static bool CheckTrungFkey(string proxyServer, string url, string Account, string ACpass, string Key,
           string username, string pass, string serialCert, string pattern, string serial)
        {
            bool retVal = true;
            DataSet ws = CheckInfoInvoices(proxyServer,
                url,
                Key,
                Account,
                ACpass,
                username,
                pass,
                serialCert,
                pattern,
                serial);
            if (ws != null && ws.Tables.Count > 0 && ws.Tables[1].Rows.Count > 0)
                retVal = false;

            return retVal;
        }
        #endregion
    }
}
