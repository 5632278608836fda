/*
 * Sends invoices to a remote e-invoice HTTP API and reports the outcome to callers as DataSets.
 * Create, replace and adjust use DataMapping to rename the caller's Master/Detail columns through
 * an XML template, then GenerateInvoicesXML copies those columns onto request objects by
 * reflection and serializes them to JSON, which webRequest posts. Cancel, query and the two
 * downloads find the server's invoice id in the local database through GetIdInvoice. The invoice
 * operations log in through GetToken before their API call, so no token is kept between calls.
 * Results use the InvoiceFunc.DataResStruct shape, with error rows in Tables[0] and invoice
 * identifiers in Tables[1].
 */
using Newtonsoft.Json;
using JalroTra;
using SysLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using FA11Einvoice;
using Sql = JalroTra.Sql;

namespace EvleRia
{
    /// <summary>
    /// All members are static and the class holds no fields, so calls share no state except the
    /// temp log file and the process-wide certificate callback set by InitiateSSLTrust.
    /// </summary>
    class MInvoice_TT78
    {
        #region Token

        /// <summary>
        /// get token from url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string GetToken(string url, string username, string password)
        {
            // Starts empty so that any failure below gives back "", which every caller here treats
            // as "no token" and turns into an error row.
            string result = "";
            try
            {
                // The base url is joined with a literal slash, so a base url that already ends in
                // "/" yields a double slash in the path.
                string pzUrl = string.Format("{0}/api/Account/Login", url);
                // get token
                LoginInfo login = new LoginInfo();
                login.username = username;
                login.password = password;
                // The unit field is sent as an empty string on every login.
                login.ma_dvcs = "";
                string pzData = JsonConvert.SerializeObject(login);
                string pzContentType = "application/json";
                string pzMethod = "POST";
                // Passing "" as the authorization makes webRequest send the login without an
                // Authorization header.
                string data = webRequest(pzUrl, pzData, "", pzMethod, pzContentType);
                // If the body deserializes to null the token stays "", and a missing token field
                // gives null, which callers also catch with IsNullOrEmpty.
                LoginResult result1 = JsonConvert.DeserializeObject<LoginResult>(data); //Đăng nhập
                if (result1 != null)
                    result = result1.token;
            }
            catch (Exception ex)
            {
                // Every exception, including the WebException that GetResponse throws on a
                // non-success HTTP status, is folded into the empty token.
                result = "";
            }
            return result;
        }

        #endregion Token

        #region INVOICE

        /// <summary>
        /// Returns the DataResStruct set: on failure one row in Tables[0] with error_code and
        /// mess_text, on success one row in Tables[1] carrying the server id, the split symbol, the
        /// number and stt_rec as key.
        /// </summary>
        public static DataSet CreateInvoice(string url, string username, string password, DataSet data, string stt_rec)
        {
            string key = stt_rec;
            // The edit_mode column is only added when it is missing; in that case every master row
            // gets 1, and existing values are left alone.
            if (!data.Tables[0].Columns.Contains("edit_mode"))
            {
                data.Tables[0].Columns.Add("edit_mode", typeof(int));
                foreach (DataRow row0 in data.Tables[0].Rows)
                {
                    row0["edit_mode"] = 1;
                }
            }
            // The empty DataSet is replaced by whatever DataResStruct returns, and the code below
            // relies on it having at least two tables.
            DataSet res = new DataSet();
            res = InvoiceFunc.DataResStruct(res);
            string xmlData = string.Empty;
            try
            {
                //tạo hóa đơn
                string token = GetToken(url, username, password);
                // Without a token no invoice request is made; the single error row uses "-200",
                // the code this class writes for local failures.
                if (string.IsNullOrEmpty(token))
                {
                    DataRow row = res.Tables[0].NewRow();
                    row["error_code"] = "-200";
                    row["mess_text"] = "Có lỗi xảy ra khi lấy token!";
                    res.Tables[0].Rows.Add(row);
                    return res;
                }
                else
                {
                    var pzURL = string.Format("{0}/api/InvoiceApi78/Save", url);
                    // Type 1 mapping uses the template named by the system variable, or
                    // Invoices.xml when that variable is blank.
                    var xml = DataMapping(data, 1);
                    // Type 1 wraps the invoice in MInvData with editmode 1, so the JSON holds a
                    // data array with one invoice whose lines sit under details[0].data.
                    xmlData = GenerateInvoicesXML(xml, 1);//json
                    // The request body is written to invoices.log in the temp folder, overwriting
                    // the previous call's content, so only the last request is kept.
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), xmlData);
                    var pzContentType = "application/json";
                    var pzMethod = "POST";
                    var pzAuthorization = string.Format("{0};{1}", token, EInfo.Unit);
                    // The token travels as the Authorization value; webRequest throws on a
                    // non-success status, which ends in the catch block below.
                    string result = webRequest(pzURL, xmlData, token, pzMethod, pzContentType);
                    InvoiceInfo resStr = JsonConvert.DeserializeObject<InvoiceInfo>(result); //Tạo hóa đơn
                    // Only "00" counts as success. A null code makes Equals throw, and that path
                    // also ends in the catch block's "-200" row with the exception text.
                    if (!resStr.code.Equals("00"))
                    {
                        DataRow row = res.Tables[0].NewRow();
                        row["error_code"] = resStr.code;
                        row["mess_text"] = resStr.message;
                        res.Tables[0].Rows.Add(row);
                    }
                    else
                    {
                        // A success reply with no data adds no row to either table, so the caller
                        // gets two empty tables and no error.
                        if (resStr.data != null)
                        {
                            // The symbol is split after its first character: for khieu "1C23TAA",
                            // mau_hddt gets "1" and so_seri_hddt gets "C23TAA". An empty khieu
                            // makes Substring throw, which lands in the catch block.
                            string khHDon = resStr.data.khieu.Substring(0, 1);
                            string khmHDon = resStr.data.khieu.Substring(1, resStr.data.khieu.Length - 1);
                            // The invoice number from the reply is cast to int before it is stored
                            // in so_ct_hddt.
                            int sHDon = (int)resStr.data.shdon;
                            string maHDDT = resStr.data.id;

                            DataRow r = res.Tables[1].NewRow();
                            r["ma_hddt"] = maHDDT;
                            r["mau_hddt"] = khHDon;
                            r["so_seri_hddt"] = khmHDon;
                            r["so_ct_hddt"] = sHDon;
                            r["key"] = key;
                            res.Tables[1].Rows.Add(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow row = res.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = ex.Message;
                res.Tables[0].Rows.Add(row);
            }
            // After the try, the JSON request is stored in the first result row's xml_inv when
            // JSON was built and a result row exists. A new row's DBNull prints as "", so the
            // value is filled in unless something already set it.
            if (xmlData != string.Empty && res.Tables[1].Rows.Count != 0)
            {
                if (res.Tables[1].Rows[0]["xml_inv"].ToString().Trim() == string.Empty)
                    res.Tables[1].Rows[0]["xml_inv"] = xmlData;
            }
            return res;
        }

        /// <summary>
        /// Sends a cancel request for the invoice whose server id is stored against stt_rec;
        /// success adds one Tables[1] row holding just the key.
        /// </summary>
        public static DataSet CancelInvoice(string url, string username, string password, string stt_rec)
        {
            DataSet res = new DataSet();
            res = InvoiceFunc.DataResStruct(res);
            string key = stt_rec;
            try
            {
                string token = GetToken(url, username, password);
                if (string.IsNullOrEmpty(token))
                {
                    DataRow row = res.Tables[0].NewRow();
                    row["error_code"] = "-200";
                    row["mess_text"] = "Có lỗi xảy ra khi lấy token!";
                    res.Tables[0].Rows.Add(row);
                    return res;
                }
                else
                {
                    var pzURL = string.Format("{0}/api/InvoiceApi78/HuyHoaDon", url);
                    var pzContentType = "application/json";
                    var pzMethod = "POST";
                    var pzAuthorization = string.Format("{0};{1}", token, EInfo.Unit);

                    CancelInvoiceObj cancel = new CancelInvoiceObj();
                    // The server id comes from the database lookup, which can return "" when no
                    // row matches; that value is sent as is.
                    cancel.inv_InvoiceAuth_id = GetIdInvoice(key);
                    // The document date is today's local date in yyyy-MM-dd form, and the note is
                    // sent empty.
                    cancel.ngayvb = DateTime.Now.Date.ToString("yyyy-MM-dd");
                    cancel.ghi_chu = "";

                    // The variable name says xml, but this is the JSON text of the cancel object.
                    string xmlData = JsonConvert.SerializeObject(cancel);
                    string result = webRequest(pzURL, xmlData, token, pzMethod, pzContentType);
                    InvoiceInfo resStr = JsonConvert.DeserializeObject<InvoiceInfo>(result); //Hủy hóa đơn
                    // On a non-"00" code the server's code and message become the error row; a
                    // null code throws and ends in the catch block.
                    if (!resStr.code.Equals("00"))
                    {
                        DataRow row = res.Tables[0].NewRow();
                        row["error_code"] = resStr.code;
                        row["mess_text"] = resStr.message;
                        res.Tables[0].Rows.Add(row);
                    }
                    else
                    {
                        // A successful cancel records only the key, because the cancel reply is
                        // not read for invoice fields.
                        DataRow r = res.Tables[1].NewRow();
                        r["key"] = key;
                        res.Tables[1].Rows.Add(r);
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow row = res.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = ex.Message;
                res.Tables[0].Rows.Add(row);
            }
            return res;
        }

        /// <summary>
        /// Works like CreateInvoice but posts to the replace endpoint and accepts a second form of
        /// success reply.
        /// </summary>
        public static DataSet ReplaceInvoice(string url, string username, string password, DataSet data, string stt_rec)
        {
            string key = stt_rec;
            DataSet res = new DataSet();
            res = InvoiceFunc.DataResStruct(res);
            string xmlData = string.Empty;
            try
            {
                string token = GetToken(url, username, password);
                if (string.IsNullOrEmpty(token))
                {
                    DataRow row = res.Tables[0].NewRow();
                    row["error_code"] = "-200";
                    row["mess_text"] = "Có lỗi xảy ra khi lấy token!";
                    res.Tables[0].Rows.Add(row);
                    return res;
                }
                else
                {
                    var pzURL = string.Format("{0}/api/InvoiceApi78/ThayThe", url);
                    // Replacement uses the same type 1 mapping as creation, so the configured
                    // template applies.
                    var xml = DataMapping(data, 1);
                    // Type 2 builds MInvData2 without setting editmode. The Replace runs on the
                    // whole JSON text, so every occurrence of "stt_rec0" becomes "stt", whether it
                    // is a property name or part of a value.
                    xmlData = GenerateInvoicesXML(xml, 2).Replace("stt_rec0", "stt"); //json
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), xmlData);
                    var pzContentType = "application/json";
                    var pzMethod = "POST";
                    var pzAuthorization = string.Format("{0};{1}", token, EInfo.Unit);
                    string result = webRequest(pzURL, xmlData, token, pzMethod, pzContentType);
                    InvoiceInfo resStr = JsonConvert.DeserializeObject<InvoiceInfo>(result);
                    // Two reply forms count as success: a code of "00", or no code with ok set to
                    // true. A null code with ok false adds no row at all.
                    if (resStr.code != null)
                    {
                        if (!resStr.code.Equals("00"))
                        {
                            DataRow row = res.Tables[0].NewRow();
                            row["error_code"] = resStr.code;
                            row["mess_text"] = resStr.message;
                            res.Tables[0].Rows.Add(row);
                        }
                        else
                        {
                            if (resStr.data != null)
                            {
                                // Same split as CreateInvoice: the first character of khieu goes
                                // to mau_hddt and the rest to so_seri_hddt.
                                string khHDon = resStr.data.khieu.Substring(0, 1);
                                string khmHDon = resStr.data.khieu.Substring(1, resStr.data.khieu.Length - 1);
                                int sHDon = (int)resStr.data.shdon;
                                string maHDDT = resStr.data.id;

                                DataRow r = res.Tables[1].NewRow();
                                r["ma_hddt"] = maHDDT;
                                r["mau_hddt"] = khHDon;
                                r["so_seri_hddt"] = khmHDon;
                                r["so_ct_hddt"] = sHDon;
                                r["key"] = key;
                                res.Tables[1].Rows.Add(r);
                            }
                        }
                    }
                    else if (resStr.ok)
                    {
                        if (resStr.data != null)
                        {
                            string khHDon = resStr.data.khieu.Substring(0, 1);
                            string khmHDon = resStr.data.khieu.Substring(1, resStr.data.khieu.Length - 1);
                            int sHDon = (int)resStr.data.shdon;
                            string maHDDT = resStr.data.id;

                            DataRow r = res.Tables[1].NewRow();
                            r["ma_hddt"] = maHDDT;
                            r["mau_hddt"] = khHDon;
                            r["so_seri_hddt"] = khmHDon;
                            r["so_ct_hddt"] = sHDon;
                            r["key"] = key;
                            res.Tables[1].Rows.Add(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow row = res.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = ex.Message;
                res.Tables[0].Rows.Add(row);
            }
            // As in CreateInvoice, the sent JSON is kept in xml_inv of the first result row when
            // that field is blank.
            if (xmlData != string.Empty && res.Tables[1].Rows.Count != 0)
            {
                if (res.Tables[1].Rows[0]["xml_inv"].ToString().Trim() == string.Empty)
                    res.Tables[1].Rows[0]["xml_inv"] = xmlData;
            }
            return res;
        }

        /// <summary>
        /// Same flow as ReplaceInvoice, posting to the adjust endpoint with the adjustment template
        /// and the type 3 JSON form.
        /// </summary>
        public static DataSet AdjustInvoice(string url, string username, string password, DataSet data, string stt_rec)
        {
            string key = stt_rec;
            DataSet res = new DataSet();
            res = InvoiceFunc.DataResStruct(res);
            string xmlData = string.Empty;
            try
            {
                string token = GetToken(url, username, password);
                if (string.IsNullOrEmpty(token))
                {
                    DataRow row = res.Tables[0].NewRow();
                    row["error_code"] = "-200";
                    row["mess_text"] = "Có lỗi xảy ra khi lấy token!";
                    res.Tables[0].Rows.Add(row);
                    return res;
                }
                else
                {
                    var pzURL = string.Format("{0}/api/InvoiceApi78/DieuChinh", url);
                    // Type 2 mapping forces the AdjustInvoices_TT78.xml template, whatever the
                    // system variable holds.
                    var xml = DataMapping(data, 2);
                    // Type 3 serializes a bare Datum3 whose data array holds the lines directly,
                    // with no outer wrapper, and then applies the same stt_rec0 text replacement.
                    xmlData = GenerateInvoicesXML(xml, 3).Replace("stt_rec0", "stt"); //json
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), xmlData);
                    var pzContentType = "application/json";
                    var pzMethod = "POST";
                    var pzAuthorization = string.Format("{0};{1}", token, EInfo.Unit);
                    string result = webRequest(pzURL, xmlData, token, pzMethod, pzContentType);
                    InvoiceInfo resStr = JsonConvert.DeserializeObject<InvoiceInfo>(result);
                    // Success checks match ReplaceInvoice: either code "00" or a null code with ok
                    // true.
                    if (resStr.code != null)
                    {
                        if (!resStr.code.Equals("00"))
                        {
                            DataRow row = res.Tables[0].NewRow();
                            row["error_code"] = resStr.code;
                            row["mess_text"] = resStr.message;
                            res.Tables[0].Rows.Add(row);
                        }
                        else
                        {
                            if (resStr.data != null)
                            {
                                string khHDon = resStr.data.khieu.Substring(0, 1);
                                string khmHDon = resStr.data.khieu.Substring(1, resStr.data.khieu.Length - 1);
                                int sHDon = (int)resStr.data.shdon;
                                string maHDDT = resStr.data.id;

                                DataRow r = res.Tables[1].NewRow();
                                r["ma_hddt"] = maHDDT;
                                r["mau_hddt"] = khHDon;
                                r["so_seri_hddt"] = khmHDon;
                                r["so_ct_hddt"] = sHDon;
                                r["key"] = key;
                                res.Tables[1].Rows.Add(r);
                            }
                        }
                    }
                    else if (resStr.ok)
                    {
                        if (resStr.data != null)
                        {
                            string khHDon = resStr.data.khieu.Substring(0, 1);
                            string khmHDon = resStr.data.khieu.Substring(1, resStr.data.khieu.Length - 1);
                            int sHDon = (int)resStr.data.shdon;
                            string maHDDT = resStr.data.id;

                            DataRow r = res.Tables[1].NewRow();
                            r["ma_hddt"] = maHDDT;
                            r["mau_hddt"] = khHDon;
                            r["so_seri_hddt"] = khmHDon;
                            r["so_ct_hddt"] = sHDon;
                            r["key"] = key;
                            res.Tables[1].Rows.Add(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow row = res.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = ex.Message;
                res.Tables[0].Rows.Add(row);
            }
            if (xmlData != string.Empty && res.Tables[1].Rows.Count != 0)
            {
                if (res.Tables[1].Rows[0]["xml_inv"].ToString().Trim() == string.Empty)
                    res.Tables[1].Rows[0]["xml_inv"] = xmlData;
            }
            return res;
        }

        /// <summary>
        /// Looks up the invoice status on the server and maps it to a local tinh_trang_hddt value
        /// stored with the symbol, number and id in Tables[1].
        /// </summary>
        public static DataSet GetInvoice(string url, string username, string password, string stt_rec)
        {
            string key = stt_rec;
            // The database lookup runs before the try, so a SQL error or a stt_rec shorter than
            // four characters throws straight to the caller.
            string inv_id = GetIdInvoice(key);
            DataSet res = new DataSet();
            res = InvoiceFunc.DataResStruct(res);
            // These columns are added only if DataResStruct did not already create them, because
            // the status reply fills more fields than the other operations.
            if (!res.Tables[1].Columns.Contains("stt_rec")) res.Tables[1].Columns.Add("stt_rec");
            if (!res.Tables[1].Columns.Contains("tinh_trang_hddt")) res.Tables[1].Columns.Add("tinh_trang_hddt");
            if (!res.Tables[1].Columns.Contains("mau_hddt")) res.Tables[1].Columns.Add("mau_hddt");
            if (!res.Tables[1].Columns.Contains("so_seri_hddt")) res.Tables[1].Columns.Add("so_seri_hddt");
            if (!res.Tables[1].Columns.Contains("so_ct_hddt")) res.Tables[1].Columns.Add("so_ct_hddt");
            // An unknown invoice id ends the call here with a "-200" row, before any login or HTTP
            // request.
            if (string.IsNullOrEmpty(inv_id))
            {
                DataRow row = res.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = "Không tìm thấy id hoá đơn!";
                res.Tables[0].Rows.Add(row);
                return res;
            }
            try
            {
                string token = GetToken(url, username, password);
                if (string.IsNullOrEmpty(token))
                {
                    DataRow row = res.Tables[0].NewRow();
                    row["error_code"] = "-200";
                    row["mess_text"] = "Có lỗi xảy ra khi lấy token!";
                    res.Tables[0].Rows.Add(row);
                    return res;
                }
                else
                {
                    // The id goes into the query string exactly as read from the database.
                    string pzURL = string.Format("{0}/api/InvoiceApi78/GetInfoInvoice?id={1}", url, inv_id);
                    // Nothing is posted, so the log file is emptied to keep it from showing an
                    // older request.
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), "");
                    var pzContentType = "application/json";
                    var pzMethod = "GET";
                    var pzAuthorization = string.Format("{0};{1}", token, EInfo.Unit);
                    // An empty body makes webRequest skip writing the request stream, as a GET
                    // needs.
                    string result = webRequest(pzURL, "", token, pzMethod, pzContentType);
                    InvoiceInfo resStr = JsonConvert.DeserializeObject<InvoiceInfo>(result); //Tra cứu hóa đơn
                    if (!resStr.code.Equals("00"))
                    {
                        DataRow row = res.Tables[0].NewRow();
                        row["error_code"] = resStr.code;
                        row["mess_text"] = resStr.message;
                        res.Tables[0].Rows.Add(row);
                    }
                    else
                    {
                        Data trangThai = resStr.data;
                        if (trangThai != null)
                        {
                            // The symbol is split the same way as in CreateInvoice: the first
                            // character, then the remainder.
                            string khHDon = trangThai.khieu.Substring(0, 1);
                            string khmHDon = trangThai.khieu.Substring(1, trangThai.khieu.Length - 1);
                            int sHDon = (int)trangThai.shdon;
                            string maHDDT = trangThai.id;
                            int tinhTrang = trangThai.is_tthdon;

                            DataRow r = res.Tables[1].NewRow();
                            r["stt_rec"] = stt_rec;
                            r["ma_hddt"] = maHDDT;
                            r["mau_hddt"] = khHDon;
                            r["so_seri_hddt"] = khmHDon;
                            r["so_ct_hddt"] = sHDon;
                            r["key"] = key;
                            int tthd = 0;
                            // Server status to local code: 0, 2 and 3 give 2; 1 gives 9; 4 and 5
                            // give 1; 6 gives 4; 7 gives 3; any other value leaves 0. For example,
                            // is_tthdon 7 stores tinh_trang_hddt 3.
                            switch (tinhTrang)
                            {
                                case 0: //Hóa đơn mới nhận
                                    tthd = 2; break;
                                case 1: //Hóa đơn chờ pđs
                                    tthd = 9; break;
                                case 2: //Hóa đơn đã kí điện tử, gửi trả về pđs
                                    tthd = 2; break;
                                case 3: //Hóa đơn đã được pđs cấp mã
                                    tthd = 2; break;
                                case 4: //Hóa đơn pđs không cấp mã
                                    tthd = 1; break;
                                case 5: //hóa đơn đã gửi pđs pheieru bản gửi pđs
                                    tthd = 1; break;
                                case 6: //hóa đơn bị loại bỏ
                                    tthd = 4; break;
                                case 7: //Hoá đơn bị thay thế
                                    tthd = 3; break;
                                default: break;
                            }
                            r["tinh_trang_hddt"] = tthd;
                            res.Tables[1].Rows.Add(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow row = res.Tables[0].NewRow();
                row["error_code"] = "-200";
                row["mess_text"] = ex.Message;
                res.Tables[0].Rows.Add(row);
            }
            return res;
        }

        /// <summary>
        /// Fetches the printable invoice and hands the bytes to ShowPdf. It returns "" on success,
        /// on a cancelled dialog and when no token is found, and the exception message otherwise.
        /// </summary>
        public static string DownloadInvoice(string url, string username, string password, string stt_rec)
        {
            string result = string.Empty;
            string key = stt_rec;
            // This lookup sits outside the try, so its exceptions reach the caller, and an empty
            // id is still put in the print request.
            string inv_id = GetIdInvoice(key);
            try
            {
                string token = GetToken(url, username, password);
                if (string.IsNullOrEmpty(token))
                {
                    // No token returns "", as a saved or a cancelled PDF does.
                    return result;
                }
                else
                {
                    var pzURL = string.Format("{0}/api/InvoiceApi78/PrintInvoice?id={1}", url, inv_id);
                    var pzContentType = "application/json";
                    var pzMethod = "GET";
                    var pzAuthorization = string.Format("{0};{1}", token, EInfo.Unit);
                    // webRequest2 returns the raw response stream, so the body is read as bytes
                    // here and not as text.
                    Stream repsonse = (Stream)webRequest2(pzURL, "", token, pzMethod, pzContentType);
                    var binary = ReadFully(repsonse);
                    // ShowPdf opens a save dialog on the calling thread and then opens the saved
                    // file.
                    ShowPdf(binary, key);
                }
            }
            catch (Exception ex)
            {
                // The caller can tell failure from success only by a non-empty result string.
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Fetches the invoice XML as a base64 field inside a JSON reply, decodes it, and lets the
        /// user save and open it. It returns "" on success or cancel, and otherwise the server
        /// message or the exception text.
        /// </summary>
        public static string DownloadXML(string url, string username, string password, string stt_rec)
        {
            string result = string.Empty;
            string key = stt_rec;
            // As in DownloadInvoice, this lookup runs outside the try.
            string inv_id = GetIdInvoice(key);
            try
            {
                string token = GetToken(url, username, password);
                if (string.IsNullOrEmpty(token))
                {
                    return result;
                }
                else
                {
                    var pzURL = string.Format("{0}/api/InvoiceApi78/ExportXml?id={1}", url, inv_id);
                    var pzContentType = "application/json";
                    var pzMethod = "GET";
                    var pzAuthorization = string.Format("{0};{1}", token, EInfo.Unit);
                    string repsonse = webRequest(pzURL, "", token, pzMethod, pzContentType); //Tải hóa đơn
                    XMLInvoice _result = JsonConvert.DeserializeObject<XMLInvoice>(repsonse);
                    // A non-"00" code returns the server message without showing the dialog; a
                    // null code throws and is returned as the exception text.
                    if (!_result.code.Equals("00"))
                    {
                        result = _result.message.ToString();
                        return result;
                    }
                    // The payload sits at data.data and must be valid base64, or FromBase64String
                    // throws a FormatException whose message is returned.
                    string dataStr = _result.data.data.ToString();
                    var binary = Convert.FromBase64String(dataStr);
                    SaveFileDialog sfd = new SaveFileDialog();
                    // The suggested name is the key with quotes and dots turned into underscores,
                    // followed by today's date in the culture's short pattern inside parentheses,
                    // with slashes turned into dashes; "A.1" becomes "A_1 (" plus the date plus
                    // ")".
                    string name = key;
                    name = name.Replace('"', '_').Replace(".", "_");
                    name += " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
                    sfd.FileName = name;
                    sfd.Filter = "XML|*.xml";
                    sfd.Title = "Save a file";

                    // ValidateNames is the dialog's own option, not a check of this name, so the
                    // name is cleared only when that option is off.
                    if (!sfd.ValidateNames)
                    {
                        sfd.FileName = "";
                    }
                    // The dialog is modal and needs a thread set up for WinForms dialogs; if the
                    // user cancels, nothing is written and the result stays "".
                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (!string.IsNullOrEmpty(sfd.FileName))
                        {
                            File.WriteAllBytes(sfd.FileName, binary);
                            if (File.Exists(sfd.FileName))
                            {
                                // Process.Start opens the saved file with whatever program the
                                // system links to its extension.
                                Process.Start(sfd.FileName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Copies a stream to a byte array in 16 KB chunks until Read returns 0; it leaves the
        /// input stream open, so closing it is the caller's job.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        #endregion INVOICE
        
        #region FUNC

        /// <summary>
        /// Show Pdf
        /// </summary>
        /// <param name="bytes"></param>
        public static void ShowPdf(byte[] bytes, string file_name)
        {
            // Uses the same naming, dialog and open-after-save steps as DownloadXML, with a PDF
            // filter.
            SaveFileDialog sfd = new SaveFileDialog();
            string fileName = file_name;
            fileName = fileName.Replace('"', '_').Replace(".", "_");
            fileName += " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            sfd.FileName = fileName;
            sfd.Filter = "PDF|*.pdf";
            sfd.Title = "Save a file";

            // The name is cleared only when the dialog's ValidateNames option is off.
            if (!sfd.ValidateNames)
            {
                sfd.FileName = "";
            }
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(sfd.FileName))
                {
                    // The file is opened only when it exists after writing, using the program the
                    // system links to .pdf.
                    File.WriteAllBytes(sfd.FileName, bytes);
                    if (File.Exists(sfd.FileName))
                    {
                        Process.Start(sfd.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the server invoice id stored for a local record. It returns "" when the procedure
        /// returns no rows, and only the first row is used.
        /// </summary>
        private static string GetIdInvoice(string stt_rec)
        {
            string res = "";
            DataSet ds = new DataSet();
            SqlCommand cm = new SqlCommand();
            // The values go in as SQL parameters to the stored procedure, not as text joined into
            // the command.
            cm.CommandText = "EXEC GetMaHDDT @ma_ct, @stt_rec";
            // ma_ct is the three characters after the first one of stt_rec; for "AHDA000000001" it
            // is "HDA". A stt_rec shorter than four characters makes Substring throw.
            cm.Parameters.Add("@ma_ct", SqlDbType.Char).Value = stt_rec.Substring(1, 3);
            cm.Parameters.Add("@stt_rec", SqlDbType.Char).Value = stt_rec;
            ds = Sql.ExcuteReader(cm);
            // The id is trimmed, since a Char parameter and fixed-width columns can return
            // padding.
            if (ds.Tables[0].Rows.Count > 0)
                res = ds.Tables[0].Rows[0]["ma_hddt"].ToString().Trim();
            return res;
        }

        #endregion

        #region MAPPING FORM RM

        /// <summary>
        /// Renames the caller's Master and Detail columns to API field names using a template whose
        /// first row holds source column names under target column headers. It returns a new
        /// DataSet with master first and detail second, which GenerateInvoicesXML reads by
        /// position.
        /// </summary>
        private static DataSet DataMapping(DataSet ds, int type)
        {
            // Templates are looked up under the folder that holds the StartupBase assembly, not
            // the current directory.
            string fileDir = Path.GetDirectoryName(typeof(StartupBase).Assembly.Location);
            // get template file name
            string tem = StartupBase.SysObj.GetSysVar("M_TEMPLATE_FEV").ToString().Trim();
            // A blank system variable falls back to Invoices.xml.
            if (tem == "")
                tem = "Invoices.xml";
            // Type 2 always uses the adjustment template, ignoring the configured name.
            if (type == 2) tem = "AdjustInvoices_TT78.xml";
            // The template sits in a fixed subfolder under Template\Invoice, and a missing file
            // makes ReadXml throw to the caller.
            fileDir = Path.Combine(fileDir, Path.Combine(@"Template\Invoice\M-Invoice2", tem));
            //Mapping
            DataSet pt = new DataSet();
            // The template must give Master and Detail tables with at least one row each, or the
            // row lookups below throw.
            pt.ReadXml(fileDir);
            DataTable ptMT = pt.Tables["Master"];
            DataTable ptDT = pt.Tables["Detail"];
            // A Key target mapped from source "key" is added to the detail template, so a detail
            // column named key is kept and renamed to Key.
            if (!ptDT.Columns.Contains("Key"))
                ptDT.Columns.Add("Key", typeof(string));

            ptDT.Rows[0]["Key"] = "key";
            // AcceptChanges only clears row state here; the lookups below read current values and
            // work either way.
            ptDT.AcceptChanges();
            DataRow rM = ptMT.Rows[0];
            DataRow rD = ptDT.Rows[0];

            // stt_rec is copied into stt_rec_gc so that a template can map a second target field
            // from the same value. This step, and the AcceptChanges after it, change the caller's
            // DataSet.
            if (!ds.Tables["Master"].Columns.Contains("stt_rec_gc"))
                ds.Tables["Master"].Columns.Add("stt_rec_gc", typeof(string));
            int countMT = ds.Tables["Master"].Rows.Count;
            for (int i = 0; i < countMT; i++)
                ds.Tables["Master"].Rows[i]["stt_rec_gc"] = ds.Tables["Master"].Rows[i]["stt_rec"];
            ds.Tables["Master"].AcceptChanges();

            // Only template source names that exist in the caller's table are kept, and ToTable
            // copies them into a new table in template order, so unknown names are dropped
            // quietly.
            string[] columnNames = rM.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["Master"].Columns.Contains(b)).ToArray();
            DataTable masters = ds.Tables["Master"].DefaultView.ToTable(false, columnNames);
            masters.TableName = "master";
            string columnName = "";
            // Each template column header is a target name, and its first-row value names the
            // source; for example, header Key with value stt_rec renames column stt_rec to Key.
            foreach (DataColumn c in ptMT.Columns)
            {
                columnName = rM[c.ColumnName].ToString();
                if (!masters.Columns.Contains(columnName)) continue;
                masters.Columns[columnName].ColumnName = c.ColumnName;
            }
            columnNames = rD.ItemArray.Select(x => x.ToString()).Where(b => ds.Tables["Detail"].Columns.Contains(b)).ToArray();
            DataTable details = ds.Tables["Detail"].DefaultView.ToTable(false, columnNames);
            details.TableName = "detail";

            foreach (DataColumn c in ptDT.Columns)
            {
                columnName = rD[c.ColumnName].ToString();
                if (!details.Columns.Contains(columnName)) continue;
                details.Columns[columnName].ColumnName = c.ColumnName;
            }

            // IsPromotion is rebuilt as an int column by copying into a temporary column, dropping
            // the old one and renaming. A value that cannot convert to int makes the assignment
            // throw.
            if (details.Columns.Contains("IsPromotion"))
            {
                details.Columns.Add("kmtmp1111111111111111111", typeof(int));
                foreach (DataRow r in details.Rows)
                {
                    r["kmtmp1111111111111111111"] = r["IsPromotion"];
                }
                details.Columns.Remove("IsPromotion");
                details.Columns["kmtmp1111111111111111111"].ColumnName = "IsPromotion";
            }

            // The master table must end up with a Key column, or this indexer throws. Keys are
            // left-padded with dots to 13 characters, so "12345" becomes "........12345" and
            // longer keys stay as they are.
            foreach (DataRow r in masters.Rows)
            {
                r["Key"] = r["Key"].ToString().PadLeft(13, '.');
            }
            // The tables made by ToTable belong to no DataSet yet, so they can be added here;
            // their order sets Tables[0] and Tables[1].
            DataSet dataset = new DataSet
            {
                Tables =
                {
                    masters,
                    details
                }
            };
            return dataset;
        }

        #endregion

        #region DATA COMMON

        /// <summary>
        /// Turns the mapped master and detail tables into request JSON. Type 1 gives the create
        /// body, type 2 the replace body and type 3 the adjust body; any other type returns "". The
        /// master fields always come from the first master row.
        /// </summary>
        public static string GenerateInvoicesXML(DataSet dsData, int type)
        {
            string result = "";
            if (type == 1)
            {
                DataTable dt = dsData.Tables[0];
                DataTable dt2 = dsData.Tables[1];
                // Decimal columns are normalized in place: each value is printed and parsed again
                // with the current culture, and anything unparsable, DBNull included, becomes 0.
                foreach (DataRow r in dt2.Rows)
                {
                    foreach (DataColumn c in dt2.Columns)
                    {
                        string type1 = c.DataType.ToString();
                        string colName = c.ColumnName;
                        if (type1.Equals("System.Decimal"))
                        {
                            decimal c1 = 0;
                            decimal.TryParse(r[colName].ToString(), out c1);
                            r[colName] = c1;
                        }
                    }
                }
                // Key and editmode are removed from the master so that no Datum property with the
                // same name picks them up; editmode is set directly below for type 1.
                if (dt.Columns.Contains("Key"))
                {
                    dt.Columns.Remove("Key");
                    dt.AcceptChanges();
                }
                if (dt.Columns.Contains("editmode"))
                {
                    dt.Columns.Remove("editmode");
                    dt.AcceptChanges();
                }
                MInvData mInvData = new MInvData();
                mInvData.editmode = 1;
                List<Datum> Data = new List<Datum>();
                Datum datum = new Datum();
                // Every public Datum property with a matching master column name takes that
                // column's value from row 0; extra master rows are ignored and unmatched
                // properties keep their defaults.
                foreach (PropertyInfo p in datum.GetType().GetProperties())
                {
                    string name = p.Name;
                    if (dt.Columns.Contains(name))
                    {
                        object val = dt.Rows[0][name];
                        Debug.WriteLine(name);
                        try
                        {
                            // A raw value that does not fit the property type makes SetValue
                            // throw, and the retry stores the value's text instead; if the
                            // property is not a string, the retry throws too and ends the method.
                            datum.GetType().GetProperty(name).SetValue(datum, val);
                        }
                        catch (Exception ex)
                        {
                            datum.GetType().GetProperty(name).SetValue(datum, val.ToString());
                        }
                    }
                }
                List<Detail> Detail = new List<Detail>();
                List<Datum1> datum1 = new List<Datum1>();
                // Each detail row becomes one Datum1, with its properties filled by the same name
                // matching.
                foreach (DataRow r in dt2.Rows)
                {
                    Datum1 datum11 = new Datum1();
                    foreach (PropertyInfo p in datum11.GetType().GetProperties())
                    {
                        string name = p.Name;
                        if (dt2.Columns.Contains(name))
                        {
                            object val = r[name];
                            string propType = p.PropertyType.Name;
                            decimal d = 0;
                            bool b = false;
                            // For decimal properties a parsed value is prepared in advance, so the
                            // fallback can store a number instead of text.
                            if (propType.Equals("Decimal"))
                            {
                                b = true;
                                decimal.TryParse(val.ToString(), out d);
                            }
                            Debug.WriteLine(name);
                            try
                            {
                                // Type 1 tries the raw value first and uses the parsed decimal
                                // only when the raw assignment throws.
                                datum11.GetType().GetProperty(name).SetValue(datum11, val);
                            }
                            catch (Exception ex)
                            {
                                if(b)
                                    datum11.GetType().GetProperty(name).SetValue(datum11, d);
                                else
                                    datum11.GetType().GetProperty(name).SetValue(datum11, val.ToString());
                            }
                        }
                    }
                    datum1.Add(datum11);
                }
                // All lines go into one Detail whose data array holds them, so the JSON nests as
                // data[0].details[0].data[n].
                Detail detailr = new Detail();
                detailr.data = datum1.ToArray();
                Detail.Add(detailr);
                datum.details = Detail.ToArray();
                Data.Add(datum);
                mInvData.data = Data.ToArray();
                result = JsonConvert.SerializeObject(mInvData, Formatting.Indented);
            }
            // Type 2 repeats type 1 with MInvData2 and no editmode, and its line fallback only
            // ever tries a string.
            if (type == 2)
            {
                DataTable dt = dsData.Tables[0];
                DataTable dt2 = dsData.Tables[1];
                foreach (DataRow r in dt2.Rows)
                {
                    foreach (DataColumn c in dt2.Columns)
                    {
                        string type1 = c.DataType.ToString();
                        string colName = c.ColumnName;
                        if (type1.Equals("System.Decimal"))
                        {
                            decimal c1 = 0;
                            decimal.TryParse(r[colName].ToString(), out c1);
                            r[colName] = c1;
                        }
                    }
                }
                if (dt.Columns.Contains("Key"))
                {
                    dt.Columns.Remove("Key");
                    dt.AcceptChanges();
                }
                if (dt.Columns.Contains("editmode"))
                {
                    dt.Columns.Remove("editmode");
                    dt.AcceptChanges();
                }
                // MInvData2 is left with no editmode value set.
                MInvData2 mInvData = new MInvData2();
                List<Datum> Data = new List<Datum>();
                Datum datum = new Datum();
                foreach (PropertyInfo p in datum.GetType().GetProperties())
                {
                    string name = p.Name;
                    if (dt.Columns.Contains(name))
                    {
                        object val = dt.Rows[0][name];
                        Debug.WriteLine(name);
                        try
                        {
                            datum.GetType().GetProperty(name).SetValue(datum, val);
                        }
                        catch (Exception ex)
                        {
                            datum.GetType().GetProperty(name).SetValue(datum, val.ToString());
                        }
                    }
                }
                List<Detail> Detail = new List<Detail>();
                List<Datum1> datum1 = new List<Datum1>();
                foreach (DataRow r in dt2.Rows)
                {
                    Datum1 datum11 = new Datum1();
                    foreach (PropertyInfo p in datum11.GetType().GetProperties())
                    {
                        string name = p.Name;
                        if (dt2.Columns.Contains(name))
                        {
                            object val = r[name];
                            Debug.WriteLine(name);
                            try
                            {
                                datum11.GetType().GetProperty(name).SetValue(datum11, val);
                            }
                            catch (Exception ex)
                            {
                                datum11.GetType().GetProperty(name).SetValue(datum11, val.ToString());
                            }
                        }
                    }
                    datum1.Add(datum11);
                }
                Detail detailr = new Detail();
                detailr.data = datum1.ToArray();
                Detail.Add(detailr);
                datum.details = Detail.ToArray();
                Data.Add(datum);
                mInvData.data = Data.ToArray();
                result = JsonConvert.SerializeObject(mInvData, Formatting.Indented);
            }
            // Type 3 has no wrapper objects: master fields and lines share one Datum3.
            if (type == 3)
            {
                DataTable dt = dsData.Tables[0];
                DataTable dt2 = dsData.Tables[1];
                foreach (DataRow r in dt2.Rows)
                {
                    foreach (DataColumn c in dt2.Columns)
                    {
                        string type1 = c.DataType.ToString();
                        string colName = c.ColumnName;
                        if (type1.Equals("System.Decimal"))
                        {
                            decimal c1 = 0;
                            decimal.TryParse(r[colName].ToString(), out c1);
                            r[colName] = c1;
                        }
                    }
                }
                if (dt.Columns.Contains("Key"))
                {
                    dt.Columns.Remove("Key");
                    dt.AcceptChanges();
                }
                if (dt.Columns.Contains("editmode"))
                {
                    dt.Columns.Remove("editmode");
                    dt.AcceptChanges();
                }
                MInvData3 mInvData = new MInvData3();
                Datum3 datum = new Datum3();
                foreach (PropertyInfo p in datum.GetType().GetProperties())
                {
                    string name = p.Name;
                    if (dt.Columns.Contains(name))
                    {
                        object val = dt.Rows[0][name];
                        Debug.WriteLine(name);
                        try
                        {
                            datum.GetType().GetProperty(name).SetValue(datum, val);
                        }
                        catch (Exception ex)
                        {
                            datum.GetType().GetProperty(name).SetValue(datum, val.ToString());
                        }
                    }
                }
                List<Datum1> datum1 = new List<Datum1>();
                foreach (DataRow r in dt2.Rows)
                {
                    Datum1 datum11 = new Datum1();
                    foreach (PropertyInfo p in datum11.GetType().GetProperties())
                    {
                        string name = p.Name;
                        if (dt2.Columns.Contains(name))
                        {
                            object val = r[name];
                            string propType = p.PropertyType.Name;
                            decimal d = 0;
                            bool b = false;
                            if (propType.Equals("Decimal"))
                            {
                                b = true;
                                decimal.TryParse(val.ToString(), out d);
                            }
                            Debug.WriteLine(name);
                            try
                            {
                                // Here decimal properties get the parsed value on the first try,
                                // so a decimal column whose value was already normalized above
                                // does not depend on the fallback.
                                datum11.GetType().GetProperty(name).SetValue(datum11, b ? d : val);
                            }
                            catch (Exception ex)
                            {
                                if(b)
                                    datum11.GetType().GetProperty(name).SetValue(datum11, d);
                                else
                                    datum11.GetType().GetProperty(name).SetValue(datum11, val.ToString());
                            }
                        }
                    }
                    datum1.Add(datum11);
                }
                datum.data = datum1.ToArray();
                // The bare Datum3 is the whole body, with its data array holding the lines.
                result = JsonConvert.SerializeObject(datum, Formatting.Indented);
            }
            return result;
        }

        #endregion

        #region Handle Json
        
        /// <summary>
        /// jsonContent = "application/json";
        /// </summary>
        /// <param name="pzUrl"></param>
        /// <param name="pzData"></param>
        /// <param name="pzAuthorization"></param>
        /// <param name="pzMethod"></param>
        /// <param name="pzContentType"></param>
        /// <returns></returns>
        public static string webRequest(string pzUrl, string pzData, string pzAuthorization, string pzMethod,string pzContentType)
        {
            // Sends one HTTP request and returns the whole response body as text; a non-success
            // status makes GetResponse throw a WebException for the caller to handle.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(pzUrl);
            request.ContentType = pzContentType;
            request.Method = pzMethod;
            // The token is sent after the word "Bear" and a space; empty tokens send no header, as
            // on login.
            if (!string.IsNullOrEmpty(pzAuthorization))
                request.Headers.Add("Authorization", "Bear " + pzAuthorization);
            // An empty WebProxy has no address, so the request connects directly and ignores the
            // system proxy settings.
            request.Proxy = new WebProxy();

            // A body is written only when data is non-empty, so GET callers pass "" and no request
            // stream is opened.
            if (!string.IsNullOrEmpty(pzData))
            {
                // StreamWriter encodes as UTF-8 by default, and disposing it closes the request
                // stream, which has to happen before GetResponse.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string json = pzData;
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            // The certificate callback is set on every call, before the response is requested.
            InitiateSSLTrust();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            string reponse = string.Empty;
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                // The body is decoded with StreamReader's default encoding detection, which falls
                // back to UTF-8.
                reponse = sr.ReadToEnd();
            }
            return reponse;
        }

        /// <summary>
        /// Builds the request exactly as webRequest does, but returns the response stream unread,
        /// so binary bodies such as the PDF are not decoded as text.
        /// </summary>
        public static object webRequest2(string pzUrl, string pzData, string pzAuthorization, string pzMethod, string pzContentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(pzUrl);
            request.ContentType = pzContentType;
            request.Method = pzMethod;
            if (!string.IsNullOrEmpty(pzAuthorization))
                request.Headers.Add("Authorization", "Bear " + pzAuthorization);
            request.Proxy = new WebProxy();

            if (!string.IsNullOrEmpty(pzData))
            {
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string json = pzData;
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            InitiateSSLTrust();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream());
            // The caller gets the underlying response stream and must read it; ReadFully does so
            // for DownloadInvoice.
            return sr.BaseStream;
        }

        /// <summary>
        /// Sets the process-wide certificate callback, which affects every HTTPS request the
        /// process makes through ServicePointManager, not only the calls in this class.
        /// </summary>
        public static void InitiateSSLTrust()
        {
            try
            {
                // The callback accepts a server certificate only when there are no SSL policy
                // errors, and any exception raised while setting it is ignored.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    new System.Net.Security.RemoteCertificateValidationCallback(
                        (sender, certificate, chain, sslPolicyErrors) =>
                        { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; }
                    );
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
