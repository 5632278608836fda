/*
 * Sends invoices to an e-invoice web service and turns its replies into DataSets or saved files.
 * Invoice DataSets are first reshaped by DataMapping, using an XML template that maps the
 * service's field names to the caller's column names. ConvertIntoJson then builds the request
 * body, and CreateRequest.webRequest posts it with Base64-encoded "user:pass" credentials.
 * JsonStringToDataTable flattens each reply, whose errorCode and description fields decide the
 * outcome. Status results go into the two-table DataSet from InvoiceFunc.DataResStruct: error rows
 * in Tables[0] and success rows in Tables[1]. File calls open a save dialog and then open the
 * saved file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace FA11Einvoice
{
    /// <summary>
    /// Holds only static members and no instance state. The methods share the static
    /// EInvoice.Type_HD, EInfo.IsPreview and the JalroTra system options.
    /// </summary>
    public class SInvoice
    {
        /// <summary>
        /// Creates an invoice from a DataSet that must contain a generalInvoiceInfo table with
        /// so_seri_hddt, mau_hddt and ngay_hd in row 0, plus every table DataMapping reads. Returns
        /// one error row or one success row, or neither if the parsed reply has no rows.
        /// </summary>
        public static DataSet CreateInvoice(string apiLink, DataSet ds, string username, string pass, string stt_rec)
        {
            // When the static preview flag is 1, the call becomes a draft preview, and no invoice
            // is created.
            if (EInfo.IsPreview == 1)
                return PreviewInvoice(apiLink, ds, username, pass, stt_rec);
            DataSet dataRes = new DataSet();
            // Tables[0] receives error rows (error_code, mess_text) and Tables[1] receives success
            // rows. Callers read the result by table index.
            dataRes = InvoiceFunc.DataResStruct(dataRes);
            try
            {
                string plainTextBytes = string.Format("{0}:{1}", username, pass);
                string supplierTaxCode = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                // The supplier tax code comes from the system option M_MA_THUE and is appended as
                // the last path segment.
                apiLink = apiLink + "/InvoiceAPI/InvoiceWS/createInvoice/" + supplierTaxCode;

                string Base64Api = CreateRequest.Base64Encode(plainTextBytes);

                string contentType = "application/json";
                string method = "POST";
                string serial = ds.Tables["generalInvoiceInfo"].Rows[0]["so_seri_hddt"].ToString().Trim();
                string pattern = ds.Tables["generalInvoiceInfo"].Rows[0]["mau_hddt"].ToString().Trim();
                // so_ct_dc is prefixed with the serial inside the caller's DataSet. For example,
                // serial S1 and so_ct_dc 123 become S1123. A second call with the same DataSet
                // adds the prefix again.
                if (ds.Tables["generalInvoiceInfo"].Columns.Contains("so_ct_dc"))
                {
                    ds.Tables["generalInvoiceInfo"].Rows[0]["so_ct_dc"] = string.Format("{0}{1}", serial, ds.Tables["generalInvoiceInfo"].Rows[0]["so_ct_dc"].ToString().Trim());
                }
                // DataMapping has to run before serialization, because the JSON keys are the
                // template's field names and not the caller's column names.
                DataSet dt = DataMapping(ds);
                string data = ConvertIntoJson(dt);
                // Newtonsoft writes a decimal 100.00 as "100.00", and this turns it into "100".
                // A separator and its zeros are removed only when no digit follows them, so
                // "12.005" stays as it is.
                data = Regex.Replace(data, @"[.,]0{2,}(?!\d)", "");
                // Each call overwrites invoices.log in the temp folder with the body that is about
                // to be sent.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), data);
                string result = CreateRequest.webRequest(apiLink, data, Base64Api, method, contentType);
                // With the naive parser, an unquoted JSON null comes through as the text "null". A
                // successful reply is therefore recognised by comparing errorCode with that
                // string.
                DataTable dt_inv = JsonStringToDataTable(result);
                string ngay_hd = ds.Tables["generalInvoiceInfo"].Rows[0]["ngay_hd"].ToString().Trim();
                if (dt_inv.Rows.Count > 0)
                {
                    if (dt_inv.Rows[0]["errorCode"].ToString().Equals("null"))
                    {
                        DataRow row = dataRes.Tables[1].NewRow();
                        // The service returns the number with the serial in front, and Replace
                        // strips it. For example, serial S1 and invoiceNo S1123 store 123. Replace
                        // removes every occurrence of the serial, not only the prefix.
                        row["so_ct_hddt"] = dt_inv.Rows[0]["invoiceNo"].ToString().Trim().Replace(serial, "");
                        row["key"] = stt_rec;
                        row["so_seri_hddt"] = serial;
                        row["mau_hddt"] = pattern;
                        row["ngay_hddt"] = ngay_hd;
                        row["ma_hddt"] = dt_inv.Rows[0]["reservationCode"].ToString();
                        row["transactionID"] = dt_inv.Rows[0]["transactionID"].ToString();
                        dataRes.Tables[1].Rows.Add(row);
                    }
                    else
                    {
                        DataRow _row = dataRes.Tables[0].NewRow();
                        // tbError always returns at least one row, so reading Rows[0] is safe
                        // here. The request body is passed along so that it is logged with the
                        // error.
                        DataTable tb = tbError(dt_inv.Rows[0]["errorCode"].ToString().Trim(), dt_inv.Rows[0]["description"].ToString().Trim(), data, "createInvoice");
                        _row["error_code"] = tb.Rows[0]["code"].ToString();
                        _row["mess_text"] = tb.Rows[0]["MessageText"].ToString();
                        dataRes.Tables[0].Rows.Add(_row);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a reply that has no errorCode field, ends up here as
                // code -200 with the exception message.
                DataRow row = dataRes.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = ex.Message;
                dataRes.Tables[0].Rows.Add(row);
            }
            return dataRes;
        }

        /// <summary>
        /// Turns a service error code into display text and logs the failed call. Returns a table
        /// whose first row has code and MessageText.
        /// </summary>
        public static DataTable tbError(string errorCode, string description, string json_xml, string action)
        {
            DataTable tb = new DataTable();
            string messageText = "messagetext";
            // When M_LAN is "V" the messagetext column is used, and for any other language
            // messagetext2 is used. These two fixed names are the only text ever spliced into the
            // SQL, and the code itself is a parameter.
            if(!JalroTra.StartupBase.M_LAN.Equals("V"))
            messageText = "messagetext2";
            SqlCommand cmd = new SqlCommand("SELECT code," + messageText + " AS MessageText FROM dmsinvoice_err WHERE code = @code");
            cmd.Parameters.Add("@code", SqlDbType.VarChar).Value = errorCode;
            tb = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
            // An unknown code is not dropped: a row with the code and the service's own
            // description is added instead.
            if (tb.Rows.Count == 0)
            {
                DataRow dr = tb.NewRow();
                dr["code"] = errorCode;
                dr["MessageText"] = description;
                tb.Rows.Add(dr);
            }
            // Logging happens for every error, whether or not a translation was found.
            InvoiceFunc.InsertLogHDDT(errorCode, json_xml, action, description);
            return tb;
        }

        /// <summary>
        /// Cancels an issued invoice identified by Master row 0 (so_seri_hddt, so_ct_hddt,
        /// ngay_hd). On success, Tables[1] gets a row whose only value is key = stt_rec.
        /// </summary>
        public static DataSet CancelInvoice(string apiLink, DataSet ds, string username, string pass, string stt_rec)
        {
            DataSet dataRes = new DataSet();
            dataRes = InvoiceFunc.DataResStruct(dataRes);
            try
            {
                string plainTextBytes = string.Format("{0}:{1}", username, pass);
                string supplierTaxCode = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                // Unlike createInvoice, the tax code goes in the form body rather than the URL
                // path.
                apiLink = apiLink + "/InvoiceAPI/InvoiceWS/cancelTransactionInvoice/";
                string Base64Api = CreateRequest.Base64Encode(plainTextBytes);

                string contentType = "application/x-www-form-urlencoded";
                string method = "POST";

                GetFileRequest req = new GetFileRequest();
                string serial = ds.Tables["Master"].Rows[0]["so_seri_hddt"].ToString().Trim();
                // The service expects the full number, which is the serial followed by the local
                // number, for example S1 plus 123 giving S1123.
                req.invoiceNo = string.Format("{0}{1}", serial,ds.Tables["Master"].Rows[0]["so_ct_hddt"].ToString().Trim());
                string ngay_hd = ds.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim();
                req.strIssueDate = ngay_hd;
                req.additionalReferenceDesc = "File thoa thuan";
                // The invoice date is sent both as the issue date and as the reference date.
                req.additionalReferenceDate = ngay_hd;

                // Each value is UrlEncoded, so spaces and symbols in the number, date or fixed
                // description survive the form encoding.
                string data = "supplierTaxCode=" + HttpUtility.UrlEncode(supplierTaxCode) + "&invoiceNo=" + HttpUtility.UrlEncode(req.invoiceNo) + "&strIssueDate=" + HttpUtility.UrlEncode(req.strIssueDate) + "&additionalReferenceDesc=" + HttpUtility.UrlEncode(req.additionalReferenceDesc) + "&additionalReferenceDate=" + HttpUtility.UrlEncode(req.additionalReferenceDate);

                string result = CreateRequest.webRequest(apiLink,data, Base64Api, method, contentType);
                DataTable dt_cancel = JsonStringToDataTable(result);
                if (dt_cancel.Rows.Count > 0)
                {
                    // The success row is the same as in CreateInvoice, but only key is filled.
                    if (dt_cancel.Rows[0]["errorCode"].ToString().Equals("null"))
                    {
                        DataRow row = dataRes.Tables[1].NewRow();
                        row["key"] = stt_rec;
                        dataRes.Tables[1].Rows.Add(row);
                    }
                    else
                    {
                        DataRow _row = dataRes.Tables[0].NewRow();
                        DataTable tb = tbError(dt_cancel.Rows[0]["errorCode"].ToString().Trim(), dt_cancel.Rows[0]["description"].ToString().Trim(), data, "CancelInvoice");
                        _row["error_code"] = tb.Rows[0]["code"].ToString();
                        _row["mess_text"] = tb.Rows[0]["MessageText"].ToString();
                        dataRes.Tables[0].Rows.Add(_row);
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow _row = dataRes.Tables[0].NewRow();
                _row["error_code"] = "-200";
                _row["mess_text"] = ex.Message;
                dataRes.Tables[0].Rows.Add(_row);
            }
            return dataRes;
        }

        /// <summary>
        /// Fetches the PDF representation of an issued invoice and lets the user save and open it.
        /// It always returns an empty string, and every failure is swallowed, so the caller gets no
        /// error signal.
        /// </summary>
        public static string DownloadPDF(string apiLink, string username, string pass, string so_hd, string pattern, string so_seri_hddt, string stt_rec)
        {
            try
            {
                string plainTextBytes = string.Format("{0}:{1}", username, pass);
                string supplierTaxCode = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                apiLink = apiLink + "/InvoiceAPI/InvoiceUtilsWS/getInvoiceRepresentationFile";
                so_hd = string.Format("{0}{1}", so_seri_hddt, so_hd);
                GetFileRequest req = new GetFileRequest();
                req.invoiceNo = so_hd;
                req.pattern = pattern;
                req.fileType = "pdf";
                req.transactionUuid = stt_rec;
                // JsonConvert.ToString quotes and escapes each value, which keeps the hand-built
                // JSON valid when values contain quotes or backslashes.
                string data = @"{
                            ""supplierTaxCode"":" + JsonConvert.ToString(supplierTaxCode) + @",
                            ""invoiceNo"":" + JsonConvert.ToString(req.invoiceNo) + @",
                            ""pattern"":" + JsonConvert.ToString(req.pattern) + @",
                            ""transactionUuid"":" + JsonConvert.ToString(req.transactionUuid) + @",
                            ""fileType"":" + JsonConvert.ToString(req.fileType) + @"
                            }";

                string Base64Api = CreateRequest.Base64Encode(plainTextBytes);
                string contentType = "application/json";
                string result = CreateRequest.webRequest(apiLink, data, Base64Api, "POST", contentType);


                int Start, End;
                // The suggested file name is cut from the raw reply text, between the fileName key
                // and the fileToBytes key. This only works when the two keys are adjacent, in that
                // order and without spaces. Otherwise IndexOf yields -1, and the resulting
                // exception lands in the empty catch.
                Start = result.IndexOf("fileName\":\"", 0) + "fileName\":\"".Length;
                End = result.IndexOf("\",\"fileToBytes", Start);
                string invoiceNo = result.Substring(Start, End - Start);
                // The file bytes come from proper deserialization. Only the name uses the text
                // slice above.
                PDFFileResponse fileResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PDFFileResponse>(result);
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                // Quotes and dots become underscores, and today's short date is appended with its
                // slashes turned into dashes. For example, S1123.pdf becomes "S1123_pdf ("
                // followed by the date and ")". The extension then comes from the dialog filter.
                invoiceNo = invoiceNo.Replace('"', '_').Replace(".", "_");
                invoiceNo = string.Format("{0} ({1})", invoiceNo, DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-"));
                saveFileDialog1.FileName = invoiceNo;
                saveFileDialog1.Filter = "PDF|*.pdf";
                saveFileDialog1.Title = "Save a file";

                // ValidateNames is a dialog setting that is true by default, so the suggested name
                // is cleared only if that setting is off.
                if (!saveFileDialog1.ValidateNames)
                {
                    saveFileDialog1.FileName = "";
                }
                // A cancelled dialog writes nothing and returns normally.
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                    {
                        File.WriteAllBytes(saveFileDialog1.FileName, fileResponse.fileToBytes);

                        if (File.Exists(saveFileDialog1.FileName))
                        {
                            // Opens the saved file with whatever program the system associates
                            // with its extension.
                            System.Diagnostics.Process.Start(saveFileDialog1.FileName);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return "";
        }
        /// <summary>
        /// Requests the converted (exchange) copy of an issued invoice as a PDF, recorded as
        /// converted by nguoi_syvario_doi. Saving and opening, and the silent failure, work as in
        /// DownloadPDF.
        /// </summary>
        public static string ConvertPDF(string apiLink, string username, string pass, string so_hd, string pattern, string so_seri_hddt, string stt_rec, string ngay_hd, string nguoi_syvario_doi)
        {
            try
            {
                string plainTextBytes = string.Format("{0}:{1}", username, pass);
                string supplierTaxCode = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                apiLink = apiLink + "/InvoiceAPI/InvoiceWS/createExchangeInvoiceFile";
                so_hd = string.Format("{0}{1}", so_seri_hddt, so_hd);
                GetFileRequest req = new GetFileRequest();
                req.invoiceNo = so_hd;
                req.pattern = pattern;
                req.strIssueDate = ngay_hd;
                req.fileType = "pdf";
                req.transactionUuid = stt_rec;

                // Tax code, number and user are UrlEncoded, and strIssueDate is appended as it is.
                // All parameters travel in the query string because the request is a GET with an
                // empty body.
                string queryString = "?supplierTaxCode=" + HttpUtility.UrlEncode(supplierTaxCode) + "&invoiceNo=" + HttpUtility.UrlEncode(req.invoiceNo) + "&strIssueDate=" + req.strIssueDate + "&exchangeUser=" + HttpUtility.UrlEncode(nguoi_syvario_doi);
                apiLink = apiLink + queryString;
                string Base64Api = CreateRequest.Base64Encode(plainTextBytes);
                string contentType = "application/x-www-form-urlencoded";
                string data = string.Empty;
                string result = CreateRequest.webRequest(apiLink, data, Base64Api, "GET", contentType);

                int Start, End;
                Start = result.IndexOf("fileName\":\"", 0) + "fileName\":\"".Length;
                End = result.IndexOf("\",\"fileToBytes", Start);
                string invoiceNo = result.Substring(Start, End - Start);
                PDFFileResponse fileResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PDFFileResponse>(result);
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                invoiceNo = invoiceNo.Replace('"', '_').Replace(".", "_");
                invoiceNo = string.Format("{0} ({1})", invoiceNo, DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-"));
                saveFileDialog1.FileName = invoiceNo;
                saveFileDialog1.Filter = "PDF|*.pdf";
                saveFileDialog1.Title = "Save a file";

                if (!saveFileDialog1.ValidateNames)
                {
                    saveFileDialog1.FileName = "";
                }
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                    {
                        File.WriteAllBytes(saveFileDialog1.FileName, fileResponse.fileToBytes);

                        if (File.Exists(saveFileDialog1.FileName))
                        {
                            System.Diagnostics.Process.Start(saveFileDialog1.FileName);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return "";
        }
        /// <summary>
        /// Fetches the invoice file as a zip, using the serial-prefixed number and issue date.
        /// Naming, saving, opening and silent failure work as in DownloadPDF.
        /// </summary>
        public static string DownloadXML(string apiLink, string username, string pass, string so_hd, string ngay_hddt, string stt_rec, string so_seri_hddt)
        {
            try
            {
                string plainTextBytes = string.Format("{0}:{1}", username, pass);
                string supplierTaxCode = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                apiLink = apiLink + "/InvoiceAPI/InvoiceUtilsWS/getInvoiceFile";
                GetFileRequest req = new GetFileRequest();
                req.fileType = "zip";
                so_hd = string.Format("{0}{1}", so_seri_hddt, so_hd);
                req.invoiceNo = so_hd;
                req.strIssueDate = ngay_hddt;

                // These values go into the URL without UrlEncode, so each must already be URL-safe
                // for the request to carry them intact.
                string queryString = "?supplierTaxCode=" + supplierTaxCode + "&invoiceNo=" + req.invoiceNo + "&fileType=" + req.fileType + "&strIssueDate=" + req.strIssueDate;
                apiLink = apiLink + queryString;
                string Base64Api = CreateRequest.Base64Encode(plainTextBytes);
                string contentType = "application/x-www-form-urlencoded";
                string data = string.Empty;
                string result = CreateRequest.webRequest(apiLink, data,Base64Api, "GET", contentType);



                int Start, End;
                Start = result.IndexOf("fileName\":\"", 0) + "fileName\":\"".Length;
                End = result.IndexOf("\",\"fileToBytes", Start);
                string invoiceNo = result.Substring(Start, End - Start);
                // Uses ZipFileResponse where the PDF methods use PDFFileResponse. The dialog
                // filter is zip accordingly.
                ZipFileResponse fileResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ZipFileResponse>(result);
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                invoiceNo = invoiceNo.Replace('"', '_').Replace(".", "_");
                invoiceNo = string.Format("{0} ({1})", invoiceNo, DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-"));
                saveFileDialog1.FileName = invoiceNo;
                saveFileDialog1.Filter = "ZIP|*.zip";
                saveFileDialog1.Title = "Save a file";

                if (!saveFileDialog1.ValidateNames)
                {
                    saveFileDialog1.FileName = "";
                }
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                    {
                        File.WriteAllBytes(saveFileDialog1.FileName, fileResponse.fileToBytes);

                        if (File.Exists(saveFileDialog1.FileName))
                        {
                            System.Diagnostics.Process.Start(saveFileDialog1.FileName);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return "";
        }
        /// <summary>
        /// Looks up an invoice by the transactionUuid it was created with, which here is stt_rec. A
        /// found invoice or a NOTFOUND reply produces a Tables[1] row, and any other error produces
        /// a Tables[0] row.
        /// </summary>
        public static DataSet GetInvbyFkey(string apiLink, string username, string pass, string pattern, string serial, string stt_rec)
        {
            DataSet dataRes = new DataSet();
            dataRes = InvoiceFunc.DataResStruct(dataRes);
            try
            {
                string plainTextBytes = string.Format("{0}:{1}", username, pass);
                string supplierTaxCode = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                apiLink = apiLink + "/InvoiceAPI/InvoiceWS/searchInvoiceByTransactionUuid/";
                string Base64Api = CreateRequest.Base64Encode(plainTextBytes);
                string contentType = "application/x-www-form-urlencoded";

                string method = "POST";

                // The tax code and stt_rec are sent UrlEncoded in a form body.
                string data = "supplierTaxCode=" + HttpUtility.UrlEncode(supplierTaxCode) +
                              "&transactionUuid=" + HttpUtility.UrlEncode(stt_rec);
                string result = CreateRequest.webRequest(apiLink, data, Base64Api, method, contentType);
                DataTable dt_inv = JsonStringToDataTable(result);
                if (dt_inv.Rows.Count > 0)
                {
                    // These columns are added only when missing, so the method also works if
                    // DataResStruct already defines them.
                    if (!dataRes.Tables[1].Columns.Contains("stt_rec")) dataRes.Tables[1].Columns.Add("stt_rec", typeof(string));
                    if (!dataRes.Tables[1].Columns.Contains("tinh_trang_hddt")) dataRes.Tables[1].Columns.Add("tinh_trang_hddt", typeof(string));
                    if (!dataRes.Tables[1].Columns.Contains("mau_hddt")) dataRes.Tables[1].Columns.Add("mau_hddt", typeof(string));
                    if (!dataRes.Tables[1].Columns.Contains("so_seri_hddt")) dataRes.Tables[1].Columns.Add("so_seri_hddt", typeof(string));

                    // "0" stays the status when the reply has no status field, when the status
                    // text matches no case below, or when NOTFOUND is returned.
                    string tinh_trang = "0";
                    if (dt_inv.Rows[0]["errorCode"].ToString().Equals("null"))
                    {
                        DataRow row = dataRes.Tables[1].NewRow();
                        // The number is stored as returned, without the serial stripping that
                        // CreateInvoice applies.
                        row["so_ct_hddt"] = dt_inv.Rows[0]["invoiceNo"].ToString();
                        row["stt_rec"] = stt_rec;
                        row["key"] = stt_rec;
                        row["mau_hddt"] = pattern;
                        row["so_seri_hddt"] = serial;
                        if (dt_inv.Columns.Contains("status"))
                        {
                            // The service's status text is matched exactly after Trim and mapped
                            // to a code: the first four cases give 2, the deletion case gives 9,
                            // the replaced case gives 4, and the two adjusted cases give 3.
                            switch (dt_inv.Rows[0]["status"].ToString().Trim())
                            {
                                case "Hóa đơn gốc":
                                case "Hóa đơn thay thế":
                                case "Hóa đơn điều chỉnh thông tin":
                                case "Hóa đơn điều chỉnh tiền":
                                    tinh_trang = "2";
                                    break;
                                case "Hóa đơn xóa bỏ":
                                    tinh_trang = "9";
                                    break;
                                case "Hóa đơn bị thay thế":
                                    tinh_trang = "4";
                                    break;
                                case "Hóa đơn bị điều chỉnh thông tin":
                                case "Hóa đơn bị điều chỉnh tiền":
                                    tinh_trang = "3";
                                    break;
                            }
                        }
                        
                        row["tinh_trang_hddt"] = tinh_trang;
                        dataRes.Tables[1].Rows.Add(row);
                    }
                    else if (dt_inv.Rows[0]["errorCode"].ToString().Trim().ToUpper().Equals("NOTFOUND"))
                    {
                        // NOTFOUND, compared without regard to case, is treated as an answer
                        // rather than an error: the row carries stt_rec and status 0, with no
                        // number, pattern or serial.
                        DataRow row = dataRes.Tables[1].NewRow();
                        row["stt_rec"] = stt_rec;
                        row["key"] = stt_rec;
                        row["tinh_trang_hddt"] = tinh_trang;
                        dataRes.Tables[1].Rows.Add(row);
                    }
                    else
                    {
                        // Only errors other than NOTFOUND are translated and logged.
                        DataRow _row = dataRes.Tables[0].NewRow();
                        DataTable tb = tbError(dt_inv.Rows[0]["errorCode"].ToString().Trim(), dt_inv.Rows[0]["description"].ToString().Trim(), data, "searchInvoiceByTransactionUuid");
                        _row["error_code"] = tb.Rows[0]["code"].ToString();
                        _row["mess_text"] = tb.Rows[0]["MessageText"].ToString();
                        dataRes.Tables[0].Rows.Add(_row);
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow row = dataRes.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = ex.Message;
                dataRes.Tables[0].Rows.Add(row);
            }

            return dataRes;
        }

        /// <summary>
        /// Asks the service to resend the invoice email for the transaction stt_rec. Returns "OK",
        /// the service's description, the raw reply, or an exception message.
        /// </summary>
        public static string ReEmail(string apiLink, string username, string pass, string stt_rec)
        {
            string res = string.Empty;
            // Unlike the other methods, this one receives an encrypted password and decrypts it
            // first. This happens outside the try, so a decryption failure propagates to the
            // caller.
            pass = InvoiceFunc.Decrypt(pass);
            try
            {
                string plainTextBytes = string.Format("{0}:{1}", username, pass);
                string supplierTaxCode = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                apiLink = apiLink + "/InvoiceAPI/InvoiceUtilsWS/sendHtmlMailProcess/";

                string Base64Api = CreateRequest.Base64Encode(plainTextBytes);

                string contentType = "application/json";
                string method = "POST";

                EmailObject obj = new EmailObject();

                obj.supplierTaxCode = supplierTaxCode;
                obj.lstTransactionUuid = stt_rec;
                // The body is built by serializing EmailObject, so its property names are the JSON
                // keys.
                string data = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(obj);

                res = CreateRequest.webRequest(apiLink, data, Base64Api, method, contentType);

                DataTable dt_cancel = JsonStringToDataTable(res);
                if (dt_cancel.Rows.Count > 0)
                {
                    // Either a null errorCode or a description of exactly SUCCESS counts as
                    // success.
                    if (dt_cancel.Rows[0]["errorCode"].ToString().Equals("null") || dt_cancel.Rows[0]["description"].ToString().Equals("SUCCESS"))
                    {
                        res = "OK";
                    }
                    else
                    {
                        // On failure the service's description is returned as the message.
                        res = dt_cancel.Rows[0]["description"].ToString();
                    }


                }
            }
            catch (Exception ex)
            {
                // Exceptions are returned as text, so the caller cannot tell them apart from a
                // service description by type.
                return ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Sends the same body as CreateInvoice to the draft-preview endpoint and shows the
        /// returned PDF. On success, nothing is added to the result DataSet. Callers see either an
        /// error row or no rows at all.
        /// </summary>
        public static DataSet PreviewInvoice(string apiLink, DataSet ds, string username, string pass, string stt_rec)
        {
            DataSet dataRes = new DataSet();
            dataRes = InvoiceFunc.DataResStruct(dataRes);
            try
            {
                string plainTextBytes = string.Format("{0}:{1}", username, pass);
                string supplierTaxCode = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                // The tax code is in the path, as in createInvoice.
                apiLink = apiLink + "/InvoiceAPI/InvoiceUtilsWS/createInvoiceDraftPreview/" + supplierTaxCode;

                string Base64Api = CreateRequest.Base64Encode(plainTextBytes);

                string contentType = "application/json";
                string method = "POST";
                string serial = ds.Tables["generalInvoiceInfo"].Rows[0]["so_seri_hddt"].ToString().Trim();
                string pattern = ds.Tables["generalInvoiceInfo"].Rows[0]["mau_hddt"].ToString().Trim();
                if (ds.Tables["generalInvoiceInfo"].Columns.Contains("so_ct_dc"))
                {
                    // This is the same in-place serial prefix as in CreateInvoice, so a preview
                    // followed by a create on the same DataSet prefixes so_ct_dc twice.
                    ds.Tables["generalInvoiceInfo"].Rows[0]["so_ct_dc"] = string.Format("{0}{1}", serial, ds.Tables["generalInvoiceInfo"].Rows[0]["so_ct_dc"].ToString().Trim());
                }
                DataSet dt = DataMapping(ds);
                string data = ConvertIntoJson(dt);
                // Applies the same trailing-zero trim as CreateInvoice, and the log file is
                // overwritten the same way.
                data = Regex.Replace(data, @"[.,]0{2,}(?!\d)", "");
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), data);
                string result = CreateRequest.webRequest(apiLink, data, Base64Api, method, contentType);
                DataTable dt_inv = JsonStringToDataTable(result);
                string ngay_hd = ds.Tables["generalInvoiceInfo"].Rows[0]["ngay_hd"].ToString().Trim();
                if (dt_inv.Rows.Count > 0)
                {
                    // On success the reply carries the file, and it is saved and opened exactly as
                    // in DownloadPDF. An exception here becomes a -200 row, not a silent failure.
                    if (dt_inv.Rows[0]["errorCode"].ToString().Equals("null"))
                    {
                        int Start, End;
                        Start = result.IndexOf("fileName\":\"", 0) + "fileName\":\"".Length;
                        End = result.IndexOf("\",\"fileToBytes", Start);
                        string invoiceNo = result.Substring(Start, End - Start);
                        PDFFileResponse fileResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PDFFileResponse>(result);
                        SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                        invoiceNo = invoiceNo.Replace('"', '_').Replace(".", "_");
                        invoiceNo = string.Format("{0} ({1})", invoiceNo, DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-"));
                        saveFileDialog1.FileName = invoiceNo;
                        saveFileDialog1.Filter = "PDF|*.pdf";
                        saveFileDialog1.Title = "Save a file";

                        if (!saveFileDialog1.ValidateNames)
                        {
                            saveFileDialog1.FileName = "";
                        }
                        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                        {
                            if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                            {
                                File.WriteAllBytes(saveFileDialog1.FileName, fileResponse.fileToBytes);

                                if (File.Exists(saveFileDialog1.FileName))
                                {
                                    System.Diagnostics.Process.Start(saveFileDialog1.FileName);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Errors are logged under the preview action name.
                        DataRow _row = dataRes.Tables[0].NewRow();
                        DataTable tb = tbError(dt_inv.Rows[0]["errorCode"].ToString().Trim(), dt_inv.Rows[0]["description"].ToString().Trim(), data, "createInvoiceDraftPreview");
                        _row["error_code"] = tb.Rows[0]["code"].ToString();
                        _row["mess_text"] = tb.Rows[0]["MessageText"].ToString();
                        dataRes.Tables[0].Rows.Add(_row);
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow row = dataRes.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = ex.Message;
                dataRes.Tables[0].Rows.Add(row);
            }
            return dataRes;
        }

        /// <summary>
        /// Serializes the whole table with Newtonsoft as an indented JSON array of row objects,
        /// keeping numeric columns as JSON numbers.
        /// </summary>
        public static string ToJson(DataTable ds)
        {
            string json = JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented);
            return json.ToString();
        }
        /// <summary>
        /// Writes each row as a JSON object in which every value, whatever its column type, becomes
        /// a JSON string. An empty table gives "[]".
        /// </summary>
        public static string ConvertIntoJson(DataTable dt)
        {
            StringBuilder jsonString = new StringBuilder();
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    jsonString.Append("{");
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        var data_type = dt.Columns[j].DataType.ToString();

                        // ToString uses the current culture. For decimals, a comma separator is
                        // turned into a dot, so 12,50 under a comma culture is sent as "12.50".
                        // Other types, such as dates, keep their culture format.
                        string value = dt.Rows[i][j].ToString();
                        if (data_type.Equals("System.Decimal"))
                        {
                            value = value.Replace(',', '.');
                        }
                        // Both the column name and the value go through JsonConvert.ToString, so
                        // they are quoted and escaped.
                        jsonString.Append(JsonConvert.ToString(dt.Columns[j].ColumnName) + ":" + JsonConvert.ToString(value) + (j < dt.Columns.Count - 1 ? "," : ""));
                    }
                    // Several rows are written one after another, separated by commas, with no
                    // enclosing brackets.
                    jsonString.Append(i < dt.Rows.Count - 1 ? "}," : "}");
                }
                return jsonString.ToString();
            }
            else
            {
                return "[]";
            }
        }
        /// <summary>
        /// Builds one JSON object whose keys are the table names, in the DataSet's table order. A
        /// comma goes between entries but not after the last one.
        /// </summary>
        public static string ConvertIntoJson(DataSet ds)
        {
            StringBuilder jsonString = new StringBuilder();
            jsonString.Append("{");
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                jsonString.Append("\"" + ds.Tables[i].TableName + "\":");
                // These four tables are list-valued in the request and are written as arrays with
                // typed values. The other tables are written through the string-valued overload.
                if (ds.Tables[i].TableName.Equals("itemInfo") || ds.Tables[i].TableName.Equals("payments") || ds.Tables[i].TableName.Equals("taxBreakdowns") || ds.Tables[i].TableName.Equals("metadata"))
                {
                    var text = ToJson(ds.Tables[i]);
                    jsonString.Append(text);
                    if (i < ds.Tables.Count - 1)
                        jsonString.Append(",");
                }
                else
                {
                    // For these tables a single row yields a single JSON object.
                    jsonString.Append(ConvertIntoJson(ds.Tables[i]));
                    if (i < ds.Tables.Count - 1)
                        jsonString.Append(",");
                }
            }

            jsonString.Append("}");
            return jsonString.ToString();
        }
        /// <summary>
        /// Reshapes the caller's tables into the service's field names. Each template table's row 0
        /// maps a target column (its column name) to a source column (its cell value). For example,
        /// a template column T with the value c copies source column c and renames it T.
        /// </summary>
        private static DataSet DataMapping(DataSet ds)
        {
            //Load file XML vao Dataset
            string path = Path.GetDirectoryName(Assembly.GetAssembly(typeof(JalroTra.StartupBase)).Location);
            string pathXML = "";
            // An empty type is written back as INVOICES into the shared static, so later calls see
            // that value too.
            if (string.IsNullOrEmpty(EInvoice.Type_HD))
                EInvoice.Type_HD = "INVOICES";

            // INVOICES uses the M_TEMPLATE_FEV file, and any other type uses M_TEMPLATE_ISSUE. If
            // the option is blank, Invoices.xml is used.
            if(EInvoice.Type_HD.Equals("INVOICES"))
                pathXML = JalroTra.StartupBase.SysObj.GetSysVar("M_TEMPLATE_FEV").ToString().Trim();
            else
                pathXML = JalroTra.StartupBase.SysObj.GetSysVar("M_TEMPLATE_ISSUE").ToString().Trim();

            if (pathXML == "")
                pathXML = "Invoices.xml";
            // The template is looked up under Template\Invoice\SInvoice, next to the assembly that
            // defines JalroTra.StartupBase.
            path = Path.Combine(path, Path.Combine("Template\\Invoice\\SInvoice", pathXML));

            DataSet dataNew = new DataSet();

            dataNew.ReadXml(path);
            DataTable generalInvoiceInfo = dataNew.Tables["generalInvoiceInfo"];
            DataTable buyerInfo = dataNew.Tables["buyerInfo"];
            DataTable sellerInfo = dataNew.Tables["sellerInfo"];
            DataTable paymentInfo = dataNew.Tables["payments"];
            DataTable sumerizeInfo = dataNew.Tables["itemInfo"];
            DataTable sumarizeInfo = dataNew.Tables["summarizeInfo"];
            DataTable breakdownInfo = dataNew.Tables["taxBreakdowns"];

            // Only row 0 of each template table is used, and every one of these tables must exist
            // and have a row, or an exception is thrown.
            DataRow generalIR = generalInvoiceInfo.Rows[0];
            DataRow buyerIR = buyerInfo.Rows[0];
            DataRow saleIR = sellerInfo.Rows[0];
            DataRow paymentIR = paymentInfo.Rows[0];
            DataRow sumerizeIR = sumerizeInfo.Rows[0];
            DataRow sumarizeIR = sumarizeInfo.Rows[0];
            DataRow breakdownIR = breakdownInfo.Rows[0];

            //Generate detail for columns = names listed in XML file (generalInvoiceInfo, buyerInfo, sellerInfo, paymentInfo)
            //------------------------------------------[generalInvoiceInfo]

            var listGeneralObjectPd = generalIR.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["generalInvoiceInfo"].Columns.Contains(b)).ToArray();

            var genObjectPd = ds.Tables["generalInvoiceInfo"].DefaultView.ToTable(false, listGeneralObjectPd);
            genObjectPd.TableName = "generalInvoiceInfo";
            string nameGeneral = "";
            // Renames each copied column to its template column name. Template entries whose
            // source column is absent are skipped.
            foreach (DataColumn gIVD in generalInvoiceInfo.Columns)
            {
                nameGeneral = generalIR[gIVD.ColumnName].ToString();
                if (!genObjectPd.Columns.Contains(nameGeneral))
                { }
                else
                    genObjectPd.Columns[nameGeneral].ColumnName = gIVD.ColumnName;
            }
            //------------------------------------------

            //------------------------------------------[buyerInfo]
            var listBuyerObjectPd = buyerIR.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["buyerInfo"].Columns.Contains(b)).ToArray();
            // The buyer, seller, payments, item, summarize and tax breakdown tables repeat the
            // same project-and-rename steps against their own template tables.
            var buyerObjectPd = ds.Tables["buyerInfo"].DefaultView.ToTable(false, listBuyerObjectPd);
            buyerObjectPd.TableName = "buyerInfo";

            foreach (DataColumn gIVD in buyerInfo.Columns)
            {
                nameGeneral = buyerIR[gIVD.ColumnName].ToString();
                if (!buyerObjectPd.Columns.Contains(nameGeneral))
                { }
                else
                    buyerObjectPd.Columns[nameGeneral].ColumnName = gIVD.ColumnName;
            }
            //------------------------------------------

            //------------------------------------------[saleInfo]
            var listSaleObjectPd = saleIR.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["sellerInfo"].Columns.Contains(b)).ToArray();
            var saleObjectPd = ds.Tables["sellerInfo"].DefaultView.ToTable(false, listSaleObjectPd);
            saleObjectPd.TableName = "sellerInfo";

            foreach (DataColumn gIVD in sellerInfo.Columns)
            {
                nameGeneral = saleIR[gIVD.ColumnName].ToString();
                if (!saleObjectPd.Columns.Contains(nameGeneral))
                { }
                else
                    saleObjectPd.Columns[nameGeneral].ColumnName = gIVD.ColumnName;
            }
            //------------------------------------------

            //--------------------------------------[paymentInfo]
            var listPaymentObjectPd = paymentIR.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["payments"].Columns.Contains(b)).ToArray();
            var paymentObjectPd = ds.Tables["payments"].DefaultView.ToTable(false, listPaymentObjectPd);
            paymentObjectPd.TableName = "payments";

            foreach (DataColumn gIVD in paymentInfo.Columns)
            {
                nameGeneral = paymentIR[gIVD.ColumnName].ToString();
                if (!paymentObjectPd.Columns.Contains(nameGeneral))
                { }
                else
                    paymentObjectPd.Columns[nameGeneral].ColumnName = gIVD.ColumnName;
            }
            //------------------------------------------

            //--------------------------------------[sumerizeInfo]
            var listSumerizeObjectPd = sumerizeIR.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["itemInfo"].Columns.Contains(b)).ToArray();
            var sumerizeObjectPd = ds.Tables["itemInfo"].DefaultView.ToTable(false, listSumerizeObjectPd);
            sumerizeObjectPd.TableName = "itemInfo";

            foreach (DataColumn gIVD in sumerizeInfo.Columns)
            {
                nameGeneral = sumerizeIR[gIVD.ColumnName].ToString();
                if (!sumerizeObjectPd.Columns.Contains(nameGeneral))
                { }
                else
                    sumerizeObjectPd.Columns[nameGeneral].ColumnName = gIVD.ColumnName;
            }
            //------------------------------------------
            //------------------------------------------[metadata]
            DataTable metedataObjectPd = new DataTable();
            // Metadata is mapped only for the ISSUE type, and then both the template and the
            // caller's DataSet must have a metadata table.
            if (EInvoice.Type_HD.Equals("ISSUE"))
            {
                DataTable metedataInfo = dataNew.Tables["metadata"];
                var metedataIR = metedataInfo.Rows[0];

                var listMetaObjectPd = metedataIR.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["metadata"].Columns.Contains(b)).ToArray();

                metedataObjectPd = ds.Tables["metadata"].DefaultView.ToTable(false, listMetaObjectPd);
                metedataObjectPd.TableName = "metadata";
                foreach (DataColumn gIVD in metedataInfo.Columns)
                {
                    nameGeneral = metedataIR[gIVD.ColumnName].ToString();
                    if (!metedataObjectPd.Columns.Contains(nameGeneral))
                    { }
                    else
                        metedataObjectPd.Columns[nameGeneral].ColumnName = gIVD.ColumnName;
                }
            }
            //------------------------------------------


            //--------------------------------------[sumarizeInfo]
            var listsumarizeObjectPd = sumarizeIR.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["summarizeInfo"].Columns.Contains(b)).ToArray();
            var sumarizeObjectPd = ds.Tables["summarizeInfo"].DefaultView.ToTable(false, listsumarizeObjectPd);
            sumarizeObjectPd.TableName = "summarizeInfo";

            foreach (DataColumn gIVD in sumarizeInfo.Columns)
            {
                nameGeneral = sumarizeIR[gIVD.ColumnName].ToString();
                if (!sumarizeObjectPd.Columns.Contains(nameGeneral))
                { }
                else
                    sumarizeObjectPd.Columns[nameGeneral].ColumnName = gIVD.ColumnName;
            }
            //------------------------------------------

            //--------------------------------------[breakdownInfo]
            var listbreakdownObjectPd = breakdownIR.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["taxBreakdowns"].Columns.Contains(b)).ToArray();
            var breakdownObjectPd = ds.Tables["taxBreakdowns"].DefaultView.ToTable(false, listbreakdownObjectPd);
            breakdownObjectPd.TableName = "taxBreakdowns";

            foreach (DataColumn gIVD in breakdownInfo.Columns)
            {
                nameGeneral = breakdownIR[gIVD.ColumnName].ToString();
                if (!breakdownObjectPd.Columns.Contains(nameGeneral))
                { }
                else
                    breakdownObjectPd.Columns[nameGeneral].ColumnName = gIVD.ColumnName;
            }

            // The table order here becomes the key order in the JSON request.
            DataSet dataFinal = new DataSet();
            dataFinal.Tables.Add(genObjectPd);
            dataFinal.Tables.Add(buyerObjectPd);
            dataFinal.Tables.Add(saleObjectPd);
            dataFinal.Tables.Add(paymentObjectPd);
            dataFinal.Tables.Add(sumerizeObjectPd);
            dataFinal.Tables.Add(sumarizeObjectPd);
            dataFinal.Tables.Add(breakdownObjectPd);
            // For any type other than ISSUE, no metadata key is sent, even though the ISSUE
            // template was loaded for it.
            if (EInvoice.Type_HD.Equals("ISSUE")) dataFinal.Tables.Add(metedataObjectPd);
            //--------------------------------------

            return dataFinal;
        }
        /// <summary>
        /// Flattens a JSON reply into a string table by plain text splitting, not by real parsing.
        /// Column names come from the first object only, and each value loses its quotes.
        /// </summary>
        public static DataTable JsonStringToDataTable(string jsonString)
        {
            DataTable dt = new DataTable();

            // Brackets are removed and objects are split on "},{". Each piece is then split on
            // commas outside quoted text into name:value pairs.
            string[] jsonStringArray = Regex.Split(jsonString.Replace("[", "").Replace("]", ""), "},{");

            List<string> ColumnsName = new List<string>();
            foreach (string jSA in jsonStringArray)
            {
                // The lookahead splits on a comma only when an even number of quotes follows,
                // meaning the comma is outside quoted text.
                string[] jsonStringData = Regex.Split(jSA.Replace("{", "").Replace("}", ""), @",(?=(?:[^""]*""[^""]*"")*[^""]*$)");

                foreach (string ColumnsNameData in jsonStringData)
                {
                    try
                    {
                        int idx = ColumnsNameData.IndexOf(":");
                        // The name is taken from before the character that precedes the first
                        // colon, and then its quotes are removed. For example, "errorCode":null
                        // gives a colon at index 11, Substring(0, 10) keeps "errorCode with its
                        // opening quote, and the result is errorCode.
                        string ColumnsNameString = ColumnsNameData.Substring(0, idx - 1).Replace("\"", "");
                        if (!ColumnsName.Contains(ColumnsNameString))
                        {
                            ColumnsName.Add(ColumnsNameString);
                        }
                    }
                    catch (Exception)
                    {
                        throw new Exception(string.Format("Error Parsing Column Name : {0}", ColumnsNameData));
                    }
                }
                // The break stops after the first object, so keys that appear only in later
                // objects get no column.
                break;
            }
            foreach (string AddColumnName in ColumnsName)
            {
                dt.Columns.Add(AddColumnName);
            }

            foreach (string jSA in jsonStringArray)
            {
                // The second pass reads every object, including the first, with the same
                // splitting.
                string[] RowData = Regex.Split(jSA.Replace("{", "").Replace("}", ""), @",(?=(?:[^""]*""[^""]*"")*[^""]*$)");
                DataRow nr = dt.NewRow();
                foreach (string rowData in RowData)
                {
                    try
                    {
                        int idx = rowData.IndexOf(":");
                        string RowColumns = rowData.Substring(0, idx - 1).Replace("\"", "");
                        // The value is everything after the first colon, with every quote removed.
                        // An unquoted null therefore becomes the text "null".
                        string RowDataString = rowData.Substring(idx + 1).Replace("\"", "");
                        nr[RowColumns] = RowDataString;
                    }
                    catch (Exception)
                    {
                        // A pair with no colon, or with a key that has no column, throws, and that
                        // pair is skipped. The rest of the row is still filled.
                        continue;
                    }
                }
                // Each object adds one row, even if none of its pairs could be stored.
                dt.Rows.Add(nr);
            }


            return dt;
        }

    }
}
