 /*
  * Wraps a remote e-invoice web service behind static calls that each return a DataSet, with error
  * rows in Tables[0] and result rows in Tables[1]. Most methods read the company tax code from the
  * M_MA_THUE option and pack it with the credentials and invoice fields into an object array in a
  * fixed order. They send that array through EvreDex.EInvoice.Util.Invoke and parse the text reply
  * by splitting on braces, colons, semicolons, dashes and underscores. Replies that are not "OK"
  * go to tbError, which tries to read the reply as a JSON object. UpdateCustomer instead calls the
  * MinvoiceWebService proxy row by row, building XML from a mapping template. DownloadPdfBase64
  * hands the decoded PDF to ShowPdf, which asks the user where to save it.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.Text;
 using System.Threading;
 using System.IO;
 using System.Xml;
using System.Data;
using JalroTra;
using Newtonsoft.Json;
using FA11Einvoice.mv2;

namespace FA11Einvoice
{
    class MInvoice2
    {
        /// <summary>
        /// Passed as the service name to every Util.Invoke call in this class; it is the only
        /// static field and is never reassigned.
        /// </summary>
        static string serviceName0 = "MinvoiceWebService";

        /// <summary>
        /// Issues a new invoice from xmlInvData; on an OK reply it adds one Tables[1] row with
        /// template, series, zero-padded number and stt_rec as key, otherwise one Tables[0] error
        /// row.
        /// </summary>
        public static DataSet CreateInvoice(string proxyServer, string url, string xmlInvData, string username, string pass, string pattern, string serial, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            // Gives dsRes the two tables that every later step writes into: error rows with
            // error_code and mess_text go to Tables[0], and result rows go to Tables[1].
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string methodName = "CreateInvoice";
            string path = url;
            string key = stt_rec;
            // Runs before the try, so a failure reading the option reaches the caller instead of
            // becoming an error row.
            string taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
            try
            {
                // Invoke receives the values positionally in this order: tax code, user, password,
                // pattern, serial, invoice XML.
                object[] ob_p = new object[] { taxCode, username, pass, pattern, serial, xmlInvData };
                object result = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, ob_p);
                if (result != null && !string.IsNullOrEmpty(result.ToString().Trim()))
                {
                    // Strips the JSON braces so the reply is one "key": "value" pair; e.g.
                    // {\n"ok": "P/01;S1-N_42"\n} becomes "ok": "P/01;S1-N_42".
                    string strRes = result.ToString().Replace("{\n", "");
                    strRes = strRes.Replace("\n}", "");

                    // In the example, part 0 is "ok" with its quotes, and part 1 becomes
                    // P/01;S1-N_42 once trimmed and unquoted; only text up to the second colon is
                    // kept.
                    string _strRes = strRes.Split(':')[0].Trim();
                    string _strRes1 = strRes.Split(':')[1].Trim();
                    _strRes1 = _strRes1.Replace("\"", "");

                    // Substring(1, 2) skips the opening quote of the key, so "ok" matches in any
                    // case; a key shorter than three characters throws and ends as a -200 row.
                    if (_strRes.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                    {
                        // Text before ';' is the template (P/01); after it, the part before '-' is
                        // the series (S1) and the part after '_' is the number (42).
                        string _strRes2 = _strRes1.Split(';')[0].Trim();
                        string _strRes21 = _strRes1.Split(';')[1].Split('-')[0];

                        string _strRes21t1 = _strRes1.Split(';')[1].Split('-')[1];
                        string _strRes21s = _strRes21t1.Split('_')[1];

                        DataRow newCust = dsRes.Tables[1].NewRow();
                        newCust["mau_hddt"] = _strRes2;
                        newCust["so_seri_hddt"] = _strRes21;
                        // Pads the number to seven digits, so 42 is stored as 0000042.
                        newCust["so_ct_hddt"] = _strRes21s.PadLeft(7, '0');
                        newCust["key"] = key;
                        dsRes.Tables[1].Rows.Add(newCust);
                    }
                    else
                    {
                        // A non-empty reply whose key is not ok is turned into an error row by
                        // tbError.
                        tbError(ref dsRes, result);
                    }
                }
                else
                {
                    // Null or whitespace replies also go to tbError, which gives -200 for null and
                    // -100 for a blank reply that parses to no JSON rows.
                    tbError(ref dsRes, result);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception in the call or in the parsing, such as a missing ';', '-' or '_'
                // segment, ends as one -200 row holding the exception message.
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Replaces an existing invoice so_hd with xmlInvData; so_hd goes between serial and the
        /// XML in the argument array.
        /// </summary>
        public static DataSet UpdateInvoice(string proxyServer, string url, string xmlInvData, string username, string pass, string pattern, string serial, string so_hd, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string methodName = "UpdateInvoice";
            string path = url;
            string key = stt_rec;
            string taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                object[] ob_p = new object[] { taxCode, username, pass, pattern, serial, so_hd, xmlInvData };
                object result = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, ob_p);
                if (result != null && !string.IsNullOrEmpty(result.ToString().Trim()))
                {
                    // Unlike the other methods, this checks the raw reply's first two characters,
                    // so success needs a reply starting with OK rather than a brace-wrapped key;
                    // the success row only carries the key.
                    if (result.ToString().Substring(0, 2).ToUpper().Equals("OK"))
                    {
                        DataRow newCust = dsRes.Tables[1].NewRow();
                        newCust["key"] = key;
                        dsRes.Tables[1].Rows.Add(newCust);
                    }
                    else
                    {
                        tbError(ref dsRes, result);
                    }
                }
                else
                {
                    tbError(ref dsRes, result);
                }
            }
            catch (System.Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Sends each customer row as XML to the service, one call per row; each success adds a
        /// Tables[1] row with ma_kh as key and the XML sent.
        /// </summary>
        public static DataSet UpdateCustomer(string proxyServer, string url, string username, string pass, DataTable data)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string serviceName = string.Empty;

            try
            {
                string xts = string.Empty;
                int cRows = data.Rows.Count;
                // Rows are sent in table order; an empty table makes no calls and returns both
                // tables empty.
                for (int i = 0; i < cRows; i++)
                {
                    string xml = DataTableToXml(data.Rows[i]);
                    try
                    {
                        // Overwrites the same temp file on every row, so only the last XML built
                        // is left; write failures are ignored so logging never stops the upload.
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "UpdateCustomer.log"), xml);
                    }
                    catch (System.Exception) { }

                    string path = url;

                    serviceName = serviceName0;
                    var taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

                    object[] ob_p = new object[] { xml, taxCode, username, pass, path };
                    // Calls the generated proxy directly with the given url, so proxyServer plays
                    // no part here.
                    var mvInv = new MinvoiceWebService();
                    mvInv.Url = url;
                    var sRtn = mvInv.UpdateCustomer(xml, taxCode, username, pass, path);
                    // Success is recognised only by a fixed text inside the reply, not by JSON
                    // parsing.
                    if (!string.IsNullOrEmpty(sRtn) && sRtn.ToString().Contains("Cập nhật thành công"))
                    {
                        DataRow newCust = dsRes.Tables[1].NewRow();
                        newCust["key"] = data.Rows[i]["ma_kh"];
                        newCust["xml_inv"] = xml;
                        dsRes.Tables[1].Rows.Add(newCust);
                    }
                    else
                    {
                        // On the first failure the XML is stored with the error and the loop
                        // stops, so later rows are not sent while earlier successes stay in
                        // Tables[1]; an empty reply becomes "[]" in tbError and gives -100.
                        tbError(ref dsRes, sRtn, xml);
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An exception in any row, e.g. a template column missing from the data row, also
                // ends the loop, keeping rows already added.
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Issues an adjustment of invoice so_hd; typeOfAdjustment is passed last, after the XML.
        /// </summary>
        public static DataSet AdjustInvoice(string proxyServer, string url, string xmlInvData, string username, string pass, string pattern, string serial, string so_hd, int typeOfAdjustment, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string methodName = "AdjustInvoice";
            string path = url;
            string key = stt_rec;
            string taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                object[] ob_p = new object[] { taxCode, username, pass, pattern, serial, so_hd, xmlInvData, typeOfAdjustment };
                object result = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, ob_p);
                if (result != null && !string.IsNullOrEmpty(result.ToString().Trim()))
                {
                    string strRes = result.ToString().Replace("{\n", "");
                    strRes = strRes.Replace("\n}", "");

                    string _strRes = strRes.Split(':')[0].Trim();
                    string _strRes1 = strRes.Split(':')[1].Trim();
                    _strRes1 = _strRes1.Replace("\"", "");

                    // The OK check reads the first field, but the invoice data is taken from the
                    // second comma-separated field of the reply.
                    if (_strRes.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                    {
                        // E.g. for "ok": "x", "data": "P/01;S1-N_42" the second field gives P/01,
                        // S1 and 0000042 by the same ';', '-' and '_' splits used in
                        // CreateInvoice.
                        string _strRes1b = strRes.Split(',')[1];
                        string _strRes2 = _strRes1b.Split(':')[0].Trim();
                        string _strRes21 = _strRes1b.Split(':')[1].Trim();
                        _strRes21 = _strRes21.Replace("\"", "");
                        string _strRes21a = _strRes21.Split(';')[0].Trim();
                        string _strRes21b = _strRes21.Split(';')[1].Split('-')[0];
                        string _strRes21t1 = _strRes21.Split(';')[1].Split('-')[1];
                        string _strRes21s = _strRes21t1.Split('_')[1];

                        DataRow newCust = dsRes.Tables[1].NewRow();
                        newCust["mau_hddt"] = _strRes21a;
                        newCust["so_seri_hddt"] = _strRes21b;
                        newCust["so_ct_hddt"] = _strRes21s.PadLeft(7, '0');
                        newCust["key"] = key;
                        dsRes.Tables[1].Rows.Add(newCust);
                    }
                    else
                    {
                        tbError(ref dsRes, result);
                    }
                }
                else
                {
                    tbError(ref dsRes, result);
                }
            }
            catch (System.Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Issues a replacement invoice; idOfInvoiceAdjment goes between serial and the XML, and
        /// the reply is parsed exactly as in CreateInvoice.
        /// </summary>
        public static DataSet SubstituteInvoice(string proxyServer, string url, string username, string pass, string pattern, string serial, string idOfInvoiceAdjment, string xmlInvData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string methodName = "SubstituteInvoice";
            string path = url;
            string key = stt_rec;
            string taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                object[] ob_p = new object[] { taxCode, username, pass, pattern, serial, idOfInvoiceAdjment, xmlInvData };
                object result = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, ob_p);
                if (result != null && !string.IsNullOrEmpty(result.ToString().Trim()))
                {
                    string strRes = result.ToString().Replace("{\n", "");
                    strRes = strRes.Replace("\n}", "");

                    string _strRes = strRes.Split(':')[0].Trim();
                    string _strRes1 = strRes.Split(':')[1].Trim();
                    _strRes1 = _strRes1.Replace("\"", "");

                    if (_strRes.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                    {
                        string _strRes2 = _strRes1.Split(';')[0].Trim();

                        string _strRes21 = _strRes1.Split(';')[1].Split('-')[0];

                        string _strRes21t1 = _strRes1.Split(';')[1].Split('-')[1];
                        string _strRes21s = _strRes21t1.Split('_')[1];

                        DataRow newCust = dsRes.Tables[1].NewRow();
                        newCust["mau_hddt"] = _strRes2;
                        newCust["so_seri_hddt"] = _strRes21;
                        newCust["so_ct_hddt"] = _strRes21s.PadLeft(7, '0');
                        newCust["key"] = key;
                        dsRes.Tables[1].Rows.Add(newCust);
                    }
                    else
                    {
                        tbError(ref dsRes, result);
                    }
                }
                else
                {
                    tbError(ref dsRes, result);
                }
            }
            catch (System.Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Cancels the invoice whose series and number are in the first row of Data.Tables[0];
        /// success adds a row holding only the key.
        /// </summary>
        public static DataSet CancelInvoice(string proxyServer, string url, DataSet Data, string username, string pass, string pattern, string serial, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string methodName = "CancelInvoice";
            string path = url;
            string key = stt_rec;
            string taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
            try
            {
                string inv_series = string.Empty;
                string inv_no = string.Empty;
                // With no row in Data.Tables[0] this throws and the catch records -200.
                inv_series = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                inv_no = Data.Tables[0].Rows[0]["so_ct_hddt"].ToString().Trim();

                string xml = "<Invoices><Inv><InvPattern><![CDATA[{0}]]></InvPattern><InvSerial><![CDATA[{1}]]></InvSerial>"
                           + "<InvNumber>{2}</InvNumber><SoVb>{3}</SoVb><NgayVb>{4}</NgayVb><GhiChu>{5}</GhiChu></Inv></Invoices>";
                // Fills the cancel XML with the pattern and series in CDATA, the number, today's
                // date as yyyy-MM-dd, and empty SoVb and GhiChu.
                string xmlInvData = string.Format(xml, pattern, inv_series, inv_no, "", DateTime.Now.ToString("yyyy-MM-dd"), "");

                object[] ob_p = new object[] { taxCode, username, pass, pattern, serial, xmlInvData };
                object result = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, ob_p);
                if (result != null && !string.IsNullOrEmpty(result.ToString().Trim()))
                {
                    string strRes = result.ToString().Replace("{\n", "");
                    strRes = strRes.Replace("\n}", "");

                    string _strRes = strRes.Split(':')[0].Trim();
                    string _strRes1 = strRes.Split(':')[1].Trim();
                    _strRes1 = _strRes1.Replace("\"", "");

                    // Only the key of the reply is checked; its value is not used on success.
                    if (_strRes.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                    {
                        DataRow newCust = dsRes.Tables[1].NewRow();
                        newCust["key"] = key;
                        dsRes.Tables[1].Rows.Add(newCust);
                    }
                    else
                    {
                        tbError(ref dsRes, result);
                    }
                }
                else
                {
                    tbError(ref dsRes, result);
                }
            }
            catch (System.Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Issues an invoice with a signing mode signType passed last; the reply must start with
        /// OK, and the value after the first colon is split as in CreateInvoice.
        /// </summary>
        public static DataSet CreateInvoiceSse(string proxyServer, string url, string xmlInvData, string username, string pass, string pattern, string serial, int signType, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string methodName = "CreateInvoiceSse";
            string path = url;
            string key = stt_rec;
            string taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
            try
            {
                object[] ob_p = new object[] { taxCode, username, pass, pattern, serial, xmlInvData, signType };
                object result = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, ob_p);
                if (result != null && !string.IsNullOrEmpty(result.ToString().Trim()))
                {
                    if (result.ToString().Substring(0, 2).ToUpper().Equals("OK"))
                    {
                        // E.g. OK:P/01;S1-N_42 gives template P/01, series S1 and number 0000042.
                        string _strRes1 = result.ToString().Split(':')[1].Trim();
                        string _strRes2 = _strRes1.Split(';')[0].Trim();
                        string _strRes21 = _strRes1.Split(';')[1].Split('-')[0];

                        string _strRes21a = _strRes1.Split(';')[1].Split('-')[1];
                        string _strRes21s = _strRes21a.Split('_')[1];

                        DataRow newCust = dsRes.Tables[1].NewRow();
                        newCust["mau_hddt"] = _strRes2;
                        newCust["so_seri_hddt"] = _strRes21;
                        newCust["so_ct_hddt"] = _strRes21s.PadLeft(7, '0');
                        newCust["key"] = key;
                        dsRes.Tables[1].Rows.Add(newCust);
                    }
                    else
                    {
                        tbError(ref dsRes, result);
                    }
                }
                else
                {
                    tbError(ref dsRes, result);
                }
            }
            catch (System.Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Fetches invoice so_hd as Base64 PDF and offers it for saving under a name built from
        /// FKey; returns a message only when the reply is null, otherwise an empty string.
        /// </summary>
        public static string DownloadPdfBase64(string proxyServer, string url, string FKey, string username, string pass, string pattern, string serial, string file_name, string so_hd, string stt_rec)
        {
            string msg = string.Empty;
            string serviceName = serviceName0;
            string methodName = "DownloadPdfBase64";
            string path = url;
            string key = string.Empty;
            string taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            object[] ob_p = new object[] { taxCode, username, pass, pattern, serial, so_hd };
            // There is no try here, so invoke, parse and Base64 errors reach the caller.
            object result = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, ob_p);
            if (result != null && !string.IsNullOrEmpty(result.ToString().Trim()))
            {
                string strRes = result.ToString().Replace("{\n", "");
                strRes = strRes.Replace("\n}", "");

                strRes = strRes.Replace("http://", "");

                string _strRes = strRes.Split(':')[0].Trim();
                string _strRes1 = strRes.Split(':')[1].Trim();
                _strRes1 = _strRes1.Replace("\"", "");

                // A reply whose key is not ok returns an empty message and shows nothing.
                if (_strRes.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                {
                    byte[] bytes;
                    bytes = Convert.FromBase64String(_strRes1);
                    ShowPdf(bytes, FKey);
                }
            }
            else if (result == null)
            {
                // A blank but non-null reply falls through both branches and also returns an empty
                // message.
                msg = "Dữ liệu đầu vào không hợp lệ!";
            }
            return msg;
        }

        /// <summary>
        /// Asks the user for a save path, writes the bytes there and opens the file with the
        /// system's default handler; as a WinForms dialog it needs a UI thread.
        /// </summary>
        public static void ShowPdf(byte[] bytes, string file_name)
        {
            System.Windows.Forms.SaveFileDialog sfdialog = new System.Windows.Forms.SaveFileDialog();

            // Quotes and dots become underscores, then today's date in the current culture's short
            // pattern is appended in brackets with '/' turned into '-'.
            string tenHoaDon = (file_name).Replace('"', '_').Replace(".", "_");
            tenHoaDon = tenHoaDon + " (" + DateTime.Today.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            sfdialog.FileName = tenHoaDon;

            sfdialog.Filter = "PDF|*.pdf";
            sfdialog.Title = "Save a file";
            // Clears the proposed name when name validation is off.
            if (sfdialog.ValidateNames == false)
            {
                sfdialog.FileName = "";
            }
            // Cancelling the dialog writes nothing.
            if (sfdialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(sfdialog.FileName))
                {
                    System.IO.File.WriteAllBytes(sfdialog.FileName, bytes);
                    if (File.Exists(sfdialog.FileName))
                    {
                        // Starts the file only after checking it exists on disk.
                        System.Diagnostics.Process.Start(sfdialog.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up invoice so_hd and returns one Tables[1] row with its key, id, status, template,
        /// series and number, tagged with stt_rec.
        /// </summary>
        public static DataSet GetInvoice(string proxyServer, string url, string username, string pass, string pattern, string serial, string so_hd, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string methodName = "GetInvoice";
            string path = url;
            string key = string.Empty;
            string taxCode = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
            try
            {
                // Adds any missing result columns so the field mapping below can always assign
                // them.
                if (!dsRes.Tables[1].Columns.Contains("key")) dsRes.Tables[1].Columns.Add("key", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("id")) dsRes.Tables[1].Columns.Add("id", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("stt_rec")) dsRes.Tables[1].Columns.Add("stt_rec", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("tinh_trang_hddt")) dsRes.Tables[1].Columns.Add("tinh_trang_hddt", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("mau_hddt")) dsRes.Tables[1].Columns.Add("mau_hddt", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("so_seri_hddt")) dsRes.Tables[1].Columns.Add("so_seri_hddt", typeof(string));
                if (!dsRes.Tables[1].Columns.Contains("so_ct_hddt")) dsRes.Tables[1].Columns.Add("so_ct_hddt", typeof(string));

                object[] ob_p = new object[] { taxCode, username, pass, pattern, serial, so_hd };
                object result = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, ob_p);
                if (result != null && !string.IsNullOrEmpty(result.ToString().Trim()))
                {
                    string strRes = result.ToString().Replace("{\n", "");
                    strRes = strRes.Replace("\n}", "");

                    string _strRes = strRes.Split(':')[0].Trim();

                    if (_strRes.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                    {
                        // The key check above reads the raw reply, but the fields are taken from
                        // the values JSon.ToResultSet returns, joined into one string.
                        var jsonResult = JSon.ToResultSet(result.ToString());

                        StringBuilder strVal = new StringBuilder();
                        foreach (KeyValuePair<string, object> kvp in jsonResult)
                        {
                            strVal.Append(kvp.Value);
                        }
                        string val = strVal.ToString();
                        // The joined text is split on ',' into name:value pairs with quotes and
                        // braces removed; a pair without a colon throws and ends as -200.
                        val = val.ToString().Replace("{", "");
                        val = val.Replace("\n}", "");
                        string[] vals = val.Split(',');

                        DataRow newCust = dsRes.Tables[1].NewRow();
                        foreach (string ss in vals)
                        {
                            string _vals = ss.Split(':')[0].Replace("\"", "").Trim();
                            string _col_val = ss.Split(':')[1].Replace("\"", "").Trim();
                            // Set on every pair, so the row carries stt_rec even when no field
                            // name matches.
                            newCust["stt_rec"] = stt_rec;
                            switch (_vals)
                            {
                                case "key":
                                    newCust["key"] = _col_val;
                                    break;
                                case "id":
                                    newCust["id"] = _col_val;
                                    break;
                                case "inv_invoiceNumber":
                                    newCust["so_ct_hddt"] = _col_val;
                                    break;
                                case "trang_thai_hd":
                                    // Service status codes are mapped onto local status values: 1,
                                    // 5, 21 and 19 become "2", 13 becomes "9", 11 becomes "3";
                                    // other codes leave tinh_trang_hddt empty.
                                    switch (_col_val)
                                    {
                                        case "1":
                                        case "5":
                                        case "21":
                                        case "19":
                                            newCust["tinh_trang_hddt"] = "2";
                                            break;
                                        case "13":
                                            newCust["tinh_trang_hddt"] = "9";
                                            break;
                                        case "11":
                                            newCust["tinh_trang_hddt"] = "3";
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case "mau_so":
                                    newCust["mau_hddt"] = _col_val;
                                    break;
                                case "ky_hieu":
                                    newCust["so_seri_hddt"] = _col_val;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Exactly one row is added per OK reply, whatever fields were found.
                        dsRes.Tables[1].Rows.Add(newCust);
                    }
                    else
                    {
                        tbError(ref dsRes, result);
                    }
                }
                else
                {
                    tbError(ref dsRes, result);
                }
            }
            catch (System.Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Turns a failed reply into a Tables[0] error row that also keeps the XML sent; used by
        /// UpdateCustomer.
        /// </summary>
        private static void tbError(ref DataSet dsRes, object strRes, string xml)
        {
            DataRow drow = dsRes.Tables[0].NewRow();
            DataRow drow2 = dsRes.Tables[1].NewRow();
            if (strRes == null)
            {
                drow["error_code"] = "-200";
                drow["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
                drow["xml_inv"] = xml;
                dsRes.Tables[0].Rows.Add(drow);
            }
            else
            {
                try
                {
                    // Wrapping the reply in brackets makes one JSON object a one-row array, so
                    // each property becomes a column.
                    DataTable dtInv = (DataTable)JsonConvert.DeserializeObject("[" + strRes + "]", (typeof(DataTable)));
                    if (dtInv.Rows.Count > 0)
                    {
                        if (dtInv.Columns.Contains("ok"))
                        {
                            drow2["key"] = 10;
                            drow2["xml_inv"] = "OK";
                        }
                        // Only a column named exactly error produces a row, coded 11, with the
                        // text as "(MInvoice) - text!"; a parsed object with no such column adds
                        // nothing to either table.
                        if (dtInv.Columns.Contains("error"))
                        {
                            drow["error_code"] = 11;
                            drow["mess_text"] = "(MInvoice) - " + dtInv.Rows[0]["error"] + "!";
                            drow["xml_inv"] = xml;
                            dsRes.Tables[0].Rows.Add(drow);
                        }
                    }
                    else
                    {
                        // An empty array, e.g. from an empty reply, gives -100 with the raw reply
                        // in the message.
                        drow["error_code"] = "-100";
                        drow["mess_text"] = "(MInvoice) - " + strRes + "!";
                        drow["xml_inv"] = xml;
                        dsRes.Tables[0].Rows.Add(drow);
                    }
                }
                catch
                {
                    // Text that is not JSON cannot be deserialized, so it is stored raw with code
                    // 11.
                    drow["error_code"] = 11;
                    drow["mess_text"] = "(MInvoice) - " + strRes + "!";
                    drow["xml_inv"] = xml;
                    dsRes.Tables[0].Rows.Add(drow);
                }
            }
        }

        /// <summary>
        /// Same as the overload above but without XML, and it accepts any column whose name
        /// contains ERROR in any case.
        /// </summary>
        private static void tbError(ref DataSet dsRes, object strRes)
        {
            DataRow drow = dsRes.Tables[0].NewRow();
            DataRow drow2 = dsRes.Tables[1].NewRow();
            if (strRes == null)
            {
                drow["error_code"] = "-200";
                drow["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
                dsRes.Tables[0].Rows.Add(drow);
            }
            else
            {
                try
                {
                    DataTable dtInv = (DataTable)JsonConvert.DeserializeObject("[" + strRes + "]", (typeof(DataTable)));
                    if (dtInv.Rows.Count > 0)
                    {
                        if (dtInv.Columns.Contains("ok"))
                        {
                            drow2["key"] = 10;
                            drow2["xml_inv"] = "OK";
                        }
                        bool error = false;
                        string colname = string.Empty;
                        // Stops at the first matching column, so with several only the first one's
                        // value is reported.
                        for (int i = 0; i < dtInv.Columns.Count; i++)
                        {
                            colname = dtInv.Columns[i].ColumnName;
                            if (colname.ToUpper().Contains("ERROR"))
                            {
                                error = true;
                                break;
                            }
                        }

                        // If no column matched, colname still holds the last column's name but no
                        // row is added.
                        if (error)
                        {
                            drow["error_code"] = 11;
                            drow["mess_text"] = "(MInvoice) - " + dtInv.Rows[0][colname] + "!";
                            dsRes.Tables[0].Rows.Add(drow);
                        }
                    }
                    else
                    {
                        drow["error_code"] = "-100";
                        drow["mess_text"] = "(MInvoice) - " + strRes + "!";
                        dsRes.Tables[0].Rows.Add(drow);
                    }
                }
                catch
                {
                    drow["error_code"] = 11;
                    drow["mess_text"] = "(MInvoice) - " + strRes + "!";
                    dsRes.Tables[0].Rows.Add(drow);
                }
            }
        }

        /// <summary>
        /// Builds one customer's XML from the Customers.xml template: each template element names
        /// the data-row column whose value goes into that element.
        /// </summary>
        private static string DataTableToXml(DataRow Data)
        {
            string xml = string.Empty;
            string xmlFile = "Customers.xml";
            var path = Path.GetDirectoryName(typeof(StartupBase).Assembly.Location);
            // The template is read from Template\Invoice\M-Invoice2 beside the assembly that holds
            // StartupBase, not from the working directory.
            path = Path.Combine(path, Path.Combine("Template\\Invoice\\M-Invoice2", xmlFile));
            DataSet dset = new DataSet();
            // The file is loaded twice: the DataSet supplies the column list inferred for its
            // first table, and the XmlDocument supplies the element texts.
            dset.ReadXml(path);
            DataTable dtblMap = dset.Tables[0];

            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            xml += "<Customers>";
            XmlNodeList nodeMaps = doc.SelectNodes("/Customers/Customer");
            xml += "<Customer>";
            foreach (DataColumn dcol1 in dtblMap.Columns)
            {
                string nameVals1 = string.Empty;
                foreach (XmlNode node1 in nodeMaps)
                {
                    // Only the first Customer node is used; a column with no matching child
                    // element throws here.
                    nameVals1 = node1[dcol1.ColumnName].InnerText;
                    break;
                }
                string valData1 = string.Empty;
                if (nameVals1 != string.Empty)
                {
                    // E.g. an element Name with text col_a and a row value " ABC " gives
                    // <Name><![CDATA[ABC]]></Name>; an empty value gives an empty element, and an
                    // unknown column name throws.
                    valData1 = Data[nameVals1].ToString().Trim();
                    valData1 = valData1.Equals(string.Empty) ? string.Empty : "<![CDATA[" + valData1 + "]]>";
                }
                // Output elements take the template column names in the order of the inferred
                // table's columns.
                xml += string.Format("<{0}>{1}</{0}>", dcol1.ColumnName, valData1);
            }
            xml += "</Customer>";

            xml += "</Customers>";
            return xml;
        }
    }
}
