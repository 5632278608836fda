/*
 * Sends invoice and customer data to a remote invoice web service and turns its text replies into
 * result rows, messages or saved files. The publish, replace and adjust methods share one flow:
 * GenerateInvoicesXML builds an XML payload, the payload is copied to a temp log file, Util.Invoke
 * sends it with credentials, and the reply is split into pattern, serial, key and invoice number.
 * Those results go into a DataSet whose first table takes error rows and whose second takes result
 * rows, and failed replies go through tbError, which maps codes through a database table. The
 * cancel, download and customer-update methods return a message string instead. Both XML builders
 * read a template whose element texts name the source columns, and both use GetFormat for decimal
 * output.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using JalroTra;
using EvreDex.EInvoice;

namespace FA11Einvoice
{
    /// <summary>
    /// Has only static methods and no fields, so calls share no in-memory state; they share only
    /// the system variables and options read through StartupBase.SysObj and the temp log file.
    /// </summary>
    class VNPT_HSM_TT78
    {
        // Hàm phát hành
        public static DataSet ImportAndPublishInv(DataSet data, string proxyServer, string url, string Account, string ACpass, string username, string pass, string pattern, string serial, string key, int type, int convert, string _type_hd)
        {
            #region Tách mẫu khi B2B và cộng dồn mẫu (loại bỏ khi có nhiều BG của 1 account với nhiều BG của nhiều account cho HDB)

            // Reads the pattern suffix from a system variable. A pattern that has no '/' gets it
            // appended, so with a suffix P, "1" becomes "1/P" while "1/P" or "1/X" is sent
            // unchanged.
            string patternConvertPTGT = (StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78")).ToString().Trim();
            // This method appends the suffix whatever option M_TT_AD_HDDT says, while
            // ImportInvWithPattern appends it only when that option is "2".
            pattern = pattern.Contains("/") ? pattern : pattern + "/" + patternConvertPTGT;
            #endregion
            // Type 2 builds the <Invoices><Inv> publish payload. The call sits before the try
            // block, so a template or column error raised here reaches the caller as an exception
            // rather than as an error row.
            string json_xml = GenerateInvoicesXML(data, 2, _type_hd);
            // The same temp file is used by every payload-building method in this class and is
            // overwritten on each call, so it holds only the most recent payload.
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "invoices.log"), json_xml);

            string error_code = string.Empty, mess = string.Empty;
            string service = "PublishService";// Tên web service
            string functionName = "ImportAndPublishInv"; // Tên hàm gọi đến webservice trên server
            DataSet dsRes = new DataSet();
            // DataResStruct supplies the two result tables: table 0 is filled with
            // error_code/mess_text rows, and table 1 with mau_hddt/so_seri_hddt/so_ct_hddt/key
            // rows.
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                // The order of these values is the argument order of the remote function. The key
                // and type parameters are not sent.
                object[] parameters = { Account, ACpass, json_xml, username, pass, pattern, serial, convert };

                object strRes = Util.Invoke(proxyServer, url, service, functionName, parameters); // gửi đến webservice để phát hành hóa đơn

                // A null reply, or one that is only whitespace, skips parsing and is recorded by
                // tbError as the invalid-input error -200.
                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    // The prefix test ignores case, so "err:..." also counts as a failure. Any
                    // other reply is treated as success and must follow the layout parsed below.
                    if (!strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        // Example reply "OK:1/P;AB23-K1_15": the text after the first ':' is
                        // "1/P;AB23-K1_15", giving pattern "1/P", serial "AB23", key "K1" and
                        // invoice number "15". A reply without ':', ';', '-' or '_' throws
                        // IndexOutOfRangeException here, which the catch below turns into a -200
                        // row.
                        var pau = strRes.ToString().Split(':')[1];
                        var pattern_Output = pau.Split(';')[0];
                        var serial_Output = pau.Split(';')[1].Split('-')[0];
                        var key_Output = pau.Split(';')[1].Split('-')[1].Split('_')[0];
                        var invoice_no = pau.Split(';')[1].Split('-')[1].Split('_')[1];

                        DataRow dr = dsRes.Tables[1].NewRow();
                        var new_pattern = pattern_Output.Trim();
                        // When option M_TT_AD_HDDT is "2", the suffix added before sending is
                        // removed again, so the stored pattern is "1" rather than "1/P".
                        if (((StartupBase.SysObj.GetOption("M_TT_AD_HDDT")).ToString().Trim()).Equals("2"))
                        {
                            if (new_pattern.Contains("/"))
                            {
                                new_pattern = new_pattern.Replace("/" + patternConvertPTGT, "");
                            }
                        }

                        dr["mau_hddt"] = new_pattern;
                        dr["so_seri_hddt"] = serial_Output;
                        dr["so_ct_hddt"] = invoice_no; // số chứng từ
                        dr["key"] = key_Output; // Key
                        // Exactly one result row is added on success; the error table stays empty
                        // in that case.
                        dsRes.Tables[1].Rows.Add(dr);
                    }
                    else
                    {
                        // Reached when the reply starts with "ERR". tbError parses the code, logs
                        // the payload and adds one row to table 0.
                        tbError(ref dsRes, strRes, json_xml, functionName);
                    }
                }
                else
                {
                    tbError(ref dsRes, strRes, json_xml, functionName);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try, including parse failures on an unexpected
                // reply, is reported as code -200 with the exception's message.
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }

            return dsRes;
        }
        // Hàm phát hành theo mẫu số
        public static DataSet ImportInvWithPattern(DataSet data, string proxyServer, string url, string Account, string ACpass, string username, string pass, string pattern, string serial, string key, int type, int convert, string _type_hd)
        {
            #region Tách mẫu khi B2B và cộng dồn mẫu (loại bỏ khi có nhiều BG của 1 account với nhiều BG của nhiều account cho HDB)
            // Unlike ImportAndPublishInv, the suffix is only appended when option M_TT_AD_HDDT is
            // "2"; in any other mode the pattern is sent as given.
            string patternConvertPTGT = (StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78")).ToString().Trim();
            if (((StartupBase.SysObj.GetOption("M_TT_AD_HDDT")).ToString().Trim()).Equals("2"))
                pattern = pattern.Contains("/") ? pattern : pattern + "/" + patternConvertPTGT;
            #endregion

            // Uses the same type-2 publish payload as ImportAndPublishInv and overwrites the same
            // temp log file.
            string json_xml = GenerateInvoicesXML(data, 2, _type_hd);
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "invoices.log"), json_xml);
            
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string service = "PublishService"; // Tên web service
            string functionName = "ImportInvByPattern"; // Tên hàm gọi đến webservice trên server

            try
            {
                // The incoming password is decrypted before use here. ImportAndPublishInv passes
                // its password on unchanged.
                pass = InvoiceFunc.Decrypt(pass);
                // In the default mode only six values are sent, with no account pair ahead of the
                // payload.
                object[] parameters = { json_xml, username, pass, pattern, serial, convert };
                if (((StartupBase.SysObj.GetOption("M_TT_AD_HDDT")).ToString().Trim()).Equals("2"))
                {
                    // In mode "2" the call switches to eight values, and every credential is taken
                    // from EInfo (both passwords decrypted) instead of from the method's own
                    // username and pass.
                    parameters = new object[] { EInfo.serviceUser, InvoiceFunc.Decrypt(EInfo.servicePass), json_xml, EInfo.username, InvoiceFunc.Decrypt(EInfo.password), pattern, serial, convert };
                }

                object strRes = Util.Invoke(proxyServer, url, service, functionName, parameters); // gửi đến webservice để phát hành hóa đơn

                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    if (!strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        // This reply carries no invoice number. For example, "OK:1/P;AB23-K1"
                        // gives pattern "1/P", serial "AB23" and key "K1".
                        var pau = strRes.ToString().Split(':')[1];
                        var pattern_Output = pau.Split(';')[0];
                        var serial_Output = pau.Split(';')[1].Split('-')[0];
                        // Everything after the first '-' in the second segment becomes the key, so
                        // a key that itself contains '-' is cut at that point.
                        var key_Output = pau.Split(';')[1].Split('-')[1];

                        DataRow dr = dsRes.Tables[1].NewRow();
                        #region gỡ bỏ pattern phần mở rộng để lưu vào lịch sử HDĐT cho đồng bộ 
                        var new_pattern = pattern_Output.Trim();
                        if (((StartupBase.SysObj.GetOption("M_TT_AD_HDDT")).ToString().Trim()).Equals("2"))
                            if (new_pattern.Contains("/")) new_pattern = new_pattern.Replace("/" + patternConvertPTGT, "");
                        dr["mau_hddt"] = new_pattern;
                        #endregion
                        dr["so_seri_hddt"] = serial_Output;
                        // The number is left empty because this reply has no number part.
                        dr["so_ct_hddt"] = string.Empty; // số chứng từ
                        dr["key"] = key_Output; // Key
                        dsRes.Tables[1].Rows.Add(dr);
                    }
                    else
                    {
                        tbError(ref dsRes, strRes, json_xml, functionName);
                    }
                }
                else
                {
                    tbError(ref dsRes, strRes, json_xml, functionName);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }

            return dsRes;
        }
        // Hàm hủy hóa đơn
        public static string cancelInv(string url, string Account, string ACpass, string username, string pass, string fkey)
        {
            // The result is "OK:1" on success, "ERR:n" followed by a Vietnamese message for the
            // mapped codes, and otherwise an empty string.
            string err = "";
            string service = "BusinessService";
            string functionName = "cancelInv";
            // An empty proxy is passed to Util.Invoke, so this call never uses a proxy server.
            string proxyServer = ""; // Proxy server nếu có (mạng nội bộ) ---> Nếu mạng ngoài không cần sửa

            try
            {
                // The order of these values is the argument order of the remote cancel function.
                // The invoice is identified only by fkey.
                object[] parameters = { Account, ACpass, fkey, username, pass };
                object strRes = Util.Invoke(proxyServer, url, service, functionName, parameters);

                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    // Any reply that starts with "OK", in any letter case and after trimming,
                    // counts as success, whatever follows it.
                    if (strRes.ToString().Trim().ToUpper().IndexOf("OK") == 0) err = "OK:1";
                    else
                        switch (strRes.ToString().Trim())
                        {
                            case "ERR:1":
                                err = "ERR:1 Tài khoản đăng nhập sai hoặc không có quyền";
                                break;
                            case "ERR:2":
                                err = "ERR:2 Không tìm thấy hóa đơn";
                                break;
                            case "ERR:6":
                                err = "ERR:6 Lỗi không xác định";
                                break;
                            case "ERR:7":
                                err = "ERR:7 Không tìm thấy thông tin công ty tương ứng, hoặc lỗi không xác định";
                                break;
                            case "ERR:8":
                                err = "ERR:8 Hóa đơn đã bị điều chỉnh / hủy / hóa đơn mới tạo không thể hủy được";
                                break;
                            case "ERR:9":
                                err = "ERR:9 Hóa đơn đã thanh toán, không cho phép hủy";
                                break;
                            case "ERR:20":
                                err = "ERR:20 Dải hóa đơn hết, User/Account không có quyền với Serial/Pattern và serial không phù hợp";
                                break;
                        }
                }
            }
            catch (Exception ex)
            {

            }

            // Exceptions are swallowed above, so a failed call also returns an empty string.
            return err;
        }

        // Hàm thay thế hóa đơn theo mẫu số
        public static DataSet ReplaceInvoiceAction(DataSet data, string proxyServer, string url, string Account, string ACpass, string username, string pass, string pattern, string serial, string fkey, int type, int convert, string _type_hd, params object[] kh)
        {
            #region Tách mẫu khi B2B và cộng dồn mẫu (loại bỏ khi có nhiều BG của 1 account với nhiều BG của nhiều account cho HDB)

            string patternConvertPTGT = (StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78")).ToString().Trim();
            // Gives the default pattern the same suffix rule as the publish methods; for example
            // "1" becomes "1/P".
            pattern = pattern.Contains("/") ? pattern : pattern + "/" + patternConvertPTGT;

            #endregion
            string fpattern = pattern, fserial = serial;
            // Optional extra arguments name the pattern and serial of the invoice being replaced.
            // When at least two are given, they override the defaults and the pattern gets the
            // suffix rule; with fewer than two, the new invoice's pattern and serial are used.
            if (kh.Length >= 2)
            {
                fpattern = kh[0].ToString().Trim();
                fpattern = fpattern.Contains("/") ? fpattern : fpattern + "/" + patternConvertPTGT;
                fserial = kh[1].ToString().Trim();

            }
            // Type 4 builds a <ReplaceInv> payload whose key is the master row's stt_rec.
            string json_xml = GenerateInvoicesXML(data, 4, _type_hd);
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "invoices.log"), json_xml);

            string error_code = string.Empty, mess = string.Empty;
            string service = "BusinessService";// Tên web service
            string functionName = "ReplaceInvoiceAction"; // Tên hàm gọi đến webservice trên server
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                // fkey identifies the invoice being replaced. The seventh slot is always sent as
                // an empty string, and the last two values are fpattern/fserial, not
                // pattern/serial.
                object[] parameters = { Account, ACpass, json_xml, username, pass, fkey, "", convert, fpattern, fserial };

                object strRes = Util.Invoke(proxyServer, url, service, functionName, parameters); // gửi đến webservice để phát hành hóa đơn

                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    if (!strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        // The replace reply has three ';' parts. For example, "OK:1/P;AB23;K1_15"
                        // gives pattern "1/P", serial "AB23", key "K1" and number "15".
                        var pau = strRes.ToString().Split(':')[1];
                        var pattern_Output = pau.Split(';')[0];
                        var serial_Output = pau.Split(';')[1];
                        var key_Output = pau.Split(';')[2].Split('_')[0];
                        var invoice_no = pau.Split(';')[2].Split('_')[1];

                        DataRow dr = dsRes.Tables[1].NewRow();
                        // The pattern is stored as the service returned it, with no suffix
                        // removal, unlike ImportAndPublishInv.
                        dr["mau_hddt"] = pattern_Output;
                        dr["so_seri_hddt"] = serial_Output;
                        dr["so_ct_hddt"] = invoice_no; // số chứng từ
                        dr["key"] = key_Output; // Key
                        dsRes.Tables[1].Rows.Add(dr);
                    }
                    else
                    {
                        tbError(ref dsRes, strRes, json_xml, functionName);
                    }
                }
                else
                {
                    tbError(ref dsRes, strRes, json_xml, functionName);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }

            return dsRes;
        }
        // Hàm điều chỉnh hóa đơn theo mẫu số
        public static DataSet AdjustInvoiceAction(DataSet data, string proxyServer, string url, string Account, string ACpass, string username, string pass, string pattern, string serial, string fkey, int type, int convert, string _type_hd)
        {
            #region Tách mẫu khi B2B và cộng dồn mẫu (loại bỏ khi có nhiều BG của 1 account với nhiều BG của nhiều account cho HDB)
            string patternConvertPTGT = (StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78")).ToString().Trim();
            // Applies the same suffix rule as the other methods; for example "1" becomes "1/P".
            pattern = pattern.Contains("/") ? pattern : pattern + "/" + patternConvertPTGT;
            #endregion
            // Type 3 builds an <AdjustInv> payload, which also carries the master row's loai_dc
            // value as <Type>.
            string json_xml = GenerateInvoicesXML(data, 3, _type_hd);
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "invoices.log"), json_xml);

            string error_code = string.Empty, mess = string.Empty;
            string service = "BusinessService";// Tên web service
            string functionName = "AdjustInvoiceAction"; // Tên hàm gọi đến webservice trên server
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                // The argument layout is the same as in the replace call, but pattern and serial
                // here are this method's own, already suffixed, values.
                object[] parameters = { Account, ACpass, json_xml, username, pass, fkey, "", convert, pattern, serial };

                object strRes = Util.Invoke(proxyServer, url, service, functionName, parameters); // gửi đến webservice để phát hành hóa đơn

                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    if (!strRes.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        // Parsed the same way as the replace reply: "OK:1/P;AB23;K1_15" gives
                        // pattern "1/P", serial "AB23", key "K1" and number "15".
                        var pau = strRes.ToString().Split(':')[1];
                        var pattern_Output = pau.Split(';')[0];
                        var serial_Output = pau.Split(';')[1];
                        var key_Output = pau.Split(';')[2].Split('_')[0];
                        var invoice_no = pau.Split(';')[2].Split('_')[1];

                        DataRow dr = dsRes.Tables[1].NewRow();
                        dr["mau_hddt"] = pattern_Output;
                        dr["so_seri_hddt"] = serial_Output;
                        dr["so_ct_hddt"] = invoice_no; // số chứng từ
                        dr["key"] = key_Output; // Key
                        dsRes.Tables[1].Rows.Add(dr);
                    }
                    else
                    {
                        tbError(ref dsRes, strRes, json_xml, functionName);
                    }
                }
                else
                {
                    tbError(ref dsRes, strRes, json_xml, functionName);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }

            return dsRes;
        }

        // Hàm tải hóa đơn dưới dạng PDF
        public static string DownloadPDF(string url, string fkey, string userName, string userPass, string file_name, string pattern, string serial, string so_ct_hddt, string convertname)
        {
            #region Tách mẫu khi B2B và cộng dồn mẫu (loại bỏ khi có nhiều BG của 1 account với nhiều BG của nhiều account cho HDB)
            string patternConvertPTGT = (StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78")).ToString().Trim();
            // The suffixed pattern feeds only the local string built below; the remote download
            // calls send just fkey and the credentials.
            pattern = pattern.Contains("/") ? pattern : pattern + "/" + patternConvertPTGT;
            #endregion
            string err = "";

            #region 78 Version

            // An empty or null convertname selects the PDF download. Any other value selects the
            // converted HTML copy handled in the else branch.
            if (String.IsNullOrEmpty(convertname))
            {
                #region convert is ""
                string service = "PortalService";
                string functionName = "downloadInvPDFFkeyNoPay";

                try
                {
                    string stt = string.Format("{0};{1};{2}", pattern, serial, so_ct_hddt);
                    // The invoice is looked up by fkey alone, with the plain user name and
                    // password.
                    object[] parameters = { fkey, userName, userPass };
                    object strRes = Util.Invoke("", url, service, functionName, parameters);

                    if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                    {
                        // Only "ERR:1" and "ERR:6" get a message. Other error replies, a
                        // successful save and an empty reply all return an empty string.
                        if (strRes.ToString().StartsWith("ERR"))
                        {
                            switch (strRes.ToString())
                            {
                                case "ERR:1":
                                    err = "(VNPT) - Tên đăng nhập hoặc mật khẩu không đúng!";
                                    break;
                                case "ERR:6":
                                    err = "(VNPT) - Không tìm thấy hóa đơn!";
                                    break;
                            }
                        }
                        else
                        {
                            // A successful reply is the PDF as Base64 text. Malformed Base64
                            // throws FormatException, which the empty catch swallows, so the
                            // method then returns an empty string.
                            byte[] bytes = Convert.FromBase64String(strRes.ToString());
                            // fkey, not file_name, is passed on as the suggested file name.
                            ShowPdf(bytes, fkey);
                        }
                    }
                    else
                    {

                    }
                }
                catch (Exception ex)
                {

                }
                #endregion
            }
            else
            {
                #region convert is not ""
                string service = "PortalService";
                string functionName = "convertForVerifyFkey";

                object[] parameters = { fkey, userName, userPass };
                // The reply is cast straight to string, so a reply object of any other type throws
                // InvalidCastException here. That exception is outside any try and reaches the
                // caller.
                var strRes = (string)Util.Invoke("", url, service, functionName, parameters);

                if (strRes != null)
                {
                    // Compares the first five characters, upper-cased, against the known codes.
                    // Any reply that does not match one of them is taken to be the HTML document
                    // itself.
                    switch (strRes.Substring(0, 5).ToUpper())
                    {
                        case "ERR:1":
                            err = "(VNPT) - Tên đăng nhập hoặc mật khẩu không đúng!";
                            break;
                        case "ERR:2":
                            err = "(VNPT) - Chuỗi token không chính xác!";
                            break;
                        case "ERR:5":
                            err = "(VNPT) - Có lỗi xảy ra!";
                            break;
                        case "ERR:6":
                            err = "(VNPT) - Không tìm thấy hóa đơn!";
                            break;
                        case "ERR:8":
                            err = "(VNPT) - Hóa đơn đã chuyển đổi!";
                            break;
                        default:
                            try
                            {
                                SaveFileDialog save_file = new SaveFileDialog();
                                var fxl = file_name;
                                // Quotes and dots in the suggested name become '_' so the dialog
                                // does not read part of the name as an extension. For example,
                                // "Inv.01" becomes "Inv_01".
                                fxl = fxl.Replace('"', '_').Replace(".", "_");
                                // Appends today's date in the current culture's short pattern with
                                // '/' turned into '-', giving a name of the form "Inv_01
                                // (dd-MM-yyyy)" when that is the culture's pattern.
                                fxl = fxl + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
                                save_file.FileName = fxl;
                                save_file.Filter = "HTML|*.html";
                                save_file.Title = "Save a file";
                                // If the dialog's ValidateNames setting is off, the suggested name
                                // is cleared and the user must type one.
                                if (!save_file.ValidateNames)
                                {
                                    save_file.FileName = "";
                                }
                                if (save_file.ShowDialog() == DialogResult.OK)
                                {
                                    if (!string.IsNullOrEmpty(save_file.FileName))
                                    {
                                        // The HTML text is written with File.WriteAllText's
                                        // default encoding. Process.Start then opens the file with
                                        // whatever program the system associates with .html.
                                        System.IO.File.WriteAllText(save_file.FileName, strRes);
                                        if(System.IO.File.Exists(save_file.FileName))
                                        {
                                            System.Diagnostics.Process.Start(save_file.FileName);
                                        }
                                    }
                                }
                                // "OK" is returned even when the user cancels the dialog, because
                                // this line runs after the if rather than inside it.
                                err = "OK";
                            }
                            catch (Exception ex)
                            {
                                // A failure while saving or opening the file returns the
                                // exception's message in place of "OK".
                                err = ex.Message;
                            }

                            break;
                    }
                }
                else err = "Dữ liệu đầu vào không hợp lệ!";
                #endregion
            }
            #endregion
                return err;
        }

            // Hàm tải hóa đơn dưới dạng XML
            public static string DownloadXML(string url, string fkey, string userName, string userPass, string file_name, string pattern, string serial, string so_ct_hddt)
        {
            #region Tách mẫu khi B2B và cộng dồn mẫu (loại bỏ khi có nhiều BG của 1 account với nhiều BG của nhiều account cho HDB)
            string patternConvertPTGT = (StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78")).ToString().Trim();
            // The pattern is adjusted the same way as in DownloadPDF, and again it only reaches
            // the local string, not the remote call.
            pattern = pattern.Contains("/") ? pattern : pattern + "/" + patternConvertPTGT;
            #endregion
            string err = "";
            #region 78 Version
            string service = "PortalService";
            // The XML download uses a different remote function from the PDF download but takes
            // the same fkey/user/password arguments.
            string functionName = "downloadInvFkeyNoPay";



            try
            {
                string stt = string.Format("{0};{1};{2}", pattern, serial, so_ct_hddt);
                object[] parameters = { fkey, userName, userPass };
                object strRes = Util.Invoke("", url, service, functionName, parameters);

                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    // As in DownloadPDF, only "ERR:1" and "ERR:6" are mapped; every other outcome,
                    // including a successful save, returns an empty string.
                    if (strRes.ToString().StartsWith("ERR"))
                    {
                        switch (strRes.ToString())
                        {
                            case "ERR:1":
                                err = "(VNPT) - Tên đăng nhập hoặc mật khẩu không đúng!";
                                break;
                            case "ERR:6":
                                err = "(VNPT) - Không tìm thấy hóa đơn!";
                                break;
                        }
                    }
                    else
                    {
                        // The reply is Base64-decoded and handed to ShowXml under the fkey name.
                        // Decode errors are swallowed by the empty catch below.
                        byte[] bytes = Convert.FromBase64String(strRes.ToString());
                        ShowXml(bytes, fkey);
                    }
                }
                else
                {

                }
            }
            catch (Exception ex)
            {

            }
            #endregion
            // Because every exception is swallowed, the caller sees an empty string both for
            // success and for most failures.
            return err;
        }

        // Hàm cập nhật dữ liệu khách hàng
        public static string UpdateCustomer(string url, string username, string pass, DataSet data)
        {
            //muon cap nhat 1 trong cac truong : ten KH, mst, dia chi, so tk, ten nh, sdt, fax, email, MK mail
            //goi ham xml voi xml co cac the: CustomerCode,TaxCode,CustomerName,Address,CustomerAccount,CusBankName,ContactPhone,Fax,Email,EmailPassword
            string err = "";
            // Sends every row of the first table in data as one customer XML batch and maps the
            // numeric reply to an "ERR:n:" message or "OK:1".
            string service = "PublishService";
            string functionName = "UpdateCus";
            string proxyServer = ""; // Proxy server nếu có (mạng nội bộ) ---> Nếu mạng ngoài không cần sửa
            // GenerateCustomersXML sits outside the try, so a missing template or column reaches
            // the caller as an exception. Its output overwrites the same temp log file the invoice
            // methods use.
            string json_xml = GenerateCustomersXML(data);
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "invoices.log"), json_xml);

            try
            {
                // The password is sent as given, without decryption, and the fourth argument is
                // always 0.
                object[] parameters = { json_xml, username, pass, 0 };
                object strRes = Util.Invoke(proxyServer, url, service, functionName, parameters);

                if (strRes != null && !string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    // Only -1, -2, -3 and -5 are treated as failures. Any other non-empty reply,
                    // whatever its content, becomes "OK:1".
                    switch (strRes.ToString().Trim())
                    {
                        case "-1":
                            err = "ERR:1:Tài khoản đăng nhập sai hoặc không có quyền thêm khách hàng";
                            break;
                        case "-2":
                            err = "ERR:2:Không import được khách hàng vào db";
                            break;
                        case "-3":
                            err = "ERR:3:Dữ liệu xml đầu vào không đúng quy định";
                            break;
                        case "-5":
                            err = "ERR:5:Lỗi đang chờ xác nhận phía VNPT";
                            break;
                        default:
                            err = "OK:1";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // A null or blank reply, or a swallowed exception, leaves err empty rather than "OK:1"
            // or an error.
            return err;
        }

        // Tạo chuỗi khởi tạo hóa đơn, điều chỉnh, thay thế
        public static string GenerateInvoicesXML(DataSet dsData, int type, string type_hd)
        {
            //Set function to get path project
            string path = System.IO.Path.GetDirectoryName(typeof(StartupBase).Assembly.Location);
            // The template file name comes from system variable M_TEMPLATE_VNPT on both branches
            // below, so Type_HD only affects the branch taken, not the file chosen.
            string fileName = "";
            // A missing Type_HD is set to "INVOICES" on the shared EInvoice object, so the default
            // persists for later readers of that value.
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";
            if (EInvoice.Type_HD.Equals("INVOICES"))
                fileName = (StartupBase.SysObj.GetSysVar("M_TEMPLATE_VNPT")).ToString().Trim(); //1. syvar M_TEMPLATE_VNPT cho hóa đơn nội địa
            else
                fileName = (StartupBase.SysObj.GetSysVar("M_TEMPLATE_VNPT")).ToString().Trim();
            // The template is loaded from a fixed subfolder next to the assembly containing
            // StartupBase. A missing file throws in ReadXml, and the exception propagates to the
            // caller.
            path = System.IO.Path.Combine(path, System.IO.Path.Combine(@"Template\Invoice\VNPT\HSM_TT78", fileName));
            DataSet dsStruc = new DataSet();
            // The DataSet view of the template supplies the element lists: each template element
            // becomes a table, and each of its child elements becomes a column.
            dsStruc.ReadXml(path);

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // The XmlDocument view of the same file supplies the mapping: the inner text of each
            // child element names the source column in the Master or Detail table.
            xmlDoc.Load(path);

            //Master
            System.Data.DataTable tbMaster = dsData.Tables["Master"];
            //Detail
            System.Data.DataTable tbDetail = dsData.Tables["Detail"];
            //Content XML
            string strXML = string.Empty;
            // The type picks the root wrapper: 2 builds a publish payload, 4 a replace payload and
            // 3 an adjust payload. Type 9, and any value not listed, returns an empty string.
            switch (type)
            {
                case 2:
                    strXML += "<Invoices>";
                    strXML += "<Inv>";
                    // The key comes from the first master row's stt_rec, so the Master table must
                    // have at least one row and that column. Only row 0 of Master is ever read.
                    strXML += "<key>" + tbMaster.Rows[0]["stt_rec"].ToString().Trim() + "</key>";
                    #region Invoice
                    System.Data.DataTable tbInvoice = dsStruc.Tables["Invoice"];
                    strXML += "<Invoice>";
                    // Only the first matching node is used, because both paths of the inner loop
                    // break after one pass.
                    System.Xml.XmlNodeList nInvoice = xmlDoc.SelectNodes("/Invoices/Inv/Invoice");

                    foreach (System.Data.DataColumn col in tbInvoice.Columns)
                    {
                        string value = string.Empty;

                        foreach (System.Xml.XmlNode node in nInvoice)
                        {
                            try
                            {
                                string test = col.ColumnName;
                                // If the template node has no child with this name, the indexer
                                // yields null and the access throws. The catch then leaves value
                                // empty, and the element is still emitted below, but with no
                                // content.
                                value = node[col.ColumnName].InnerText;
                                break;
                            }
                            catch (Exception ex)
                            {
                                break;
                            }
                        }

                        // This is a plain substring test over the whole template text, so it
                        // passes for any column name that appears anywhere in the file. "key" is
                        // skipped because the key element was already written from stt_rec.
                        if (xmlDoc.InnerXml.Contains(col.ColumnName))
                            if (!col.ColumnName.Equals("key"))
                            {
                                string data = string.Empty;
                                // An empty mapping produces an empty element such as
                                // <Field></Field>, never a lookup into the Master row.
                                if (value != string.Empty)
                                {
                                    // value must name a column of Master; if it does not,
                                    // DataRow's indexer throws and no payload is returned.
                                    data = tbMaster.Rows[0][value].ToString().Trim();
                                    // Non-empty strings are wrapped in CDATA so characters such as
                                    // '&' and '<' pass through without escaping. Empty strings
                                    // stay empty, and DBNull, dates and integers are written with
                                    // their plain ToString text.
                                    if (tbMaster.Rows[0][value].GetType() == typeof(string))
                                        data = data.Equals(string.Empty) ? string.Empty : "<![CDATA[" + data + "]]>";
                                    else if (tbMaster.Rows[0][value].GetType() == typeof(decimal))
                                    {
                                        // Zero decimals are written as "0". For example, 0.00m
                                        // yields "0" rather than "0.00".
                                        if (tbMaster.Rows[0][value].ToString().Trim().Equals(string.Empty) || (decimal)tbMaster.Rows[0][value] == 0)
                                        {
                                            data = "0";
                                        }
                                        else
                                        {
                                            // GetFormat drops an all-zero fraction, then the
                                            // character configured as option M_NUM_POINT is turned
                                            // into '.'. For example, 12.00m becomes "12", while
                                            // 12.50m shown as "12,50" becomes "12.50" when that
                                            // option is ','.
                                            var tien = GetFormat((decimal)tbMaster.Rows[0][value]);
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                                        }
                                    }
                                }
                                // Element names are taken directly from the template columns, so
                                // the payload's element names and their order follow the template
                                // file.
                                strXML += string.Format("<{0}>{1}</{0}>", col.ColumnName, data);
                            }
                    }
                    #endregion

                    #region Product
                    strXML += "<Products>";
                    // Product field mappings come from the first Product node in the template, and
                    // the same mapping is applied to every detail row.
                    nInvoice = xmlDoc.SelectNodes("/Invoices/Inv/Invoice/Products/Product");
                    //masterItem Table
                    System.Data.DataTable tbMasterItem = dsStruc.Tables["Product"];

                    // One <Product> element is written per Detail row. With no detail rows the
                    // payload still contains an empty <Products></Products>.
                    int countMasterItem = tbDetail.Rows.Count;

                    for (int j = 0; j < countMasterItem; j++)
                    {
                        strXML += "<Product>";
                        //MasterItem
                        foreach (System.Data.DataColumn col in tbMasterItem.Columns)
                        {
                            string value = string.Empty;

                            foreach (System.Xml.XmlNode node in nInvoice)
                            {
                                try
                                {
                                    string test = col.ColumnName;
                                    value = node[col.ColumnName].InnerText;
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    break;
                                }
                            }
                            string data = string.Empty;
                            // Unlike the invoice fields, product fields have no "key" exclusion,
                            // so a template Product column named key would be written like any
                            // other.
                            if (xmlDoc.InnerXml.Contains(col.ColumnName))
                            {
                                if (value != string.Empty)
                                {
                                    // value must name a column of Detail. Row j is read with the
                                    // same CDATA and decimal rules as the master fields.
                                    data = tbDetail.Rows[j][value].ToString().Trim();
                                    if (tbDetail.Rows[j][value].GetType() == typeof(string))
                                        data = data.Equals(string.Empty) ? string.Empty : "<![CDATA[" + data + "]]>";
                                    else if (tbDetail.Rows[j][value].GetType() == typeof(decimal))
                                    {
                                        if (tbDetail.Rows[j][value].ToString().Trim().Equals(string.Empty) || (decimal)tbDetail.Rows[j][value] == 0)
                                        {
                                            data = "0";
                                        }
                                        else
                                        {
                                            var tien = GetFormat((decimal)tbDetail.Rows[j][value]);
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                                        }
                                    }
                                }
                                strXML += string.Format("<{0}>{1}</{0}>", col.ColumnName, data);
                            }
                        }
                        strXML += "</Product>";
                    }
                    strXML += "</Products>";
                    #endregion

                    // The Products block is closed inside <Invoice>, so products are nested under
                    // the invoice element in the publish payload.
                    strXML += "</Invoice>";
                    strXML += "</Inv>";
                    strXML += "</Invoices>";
                    break;

                case 4:
                    // The replace payload has no <Invoice> wrapper: the key, invoice fields and
                    // Products sit directly under <ReplaceInv>. The field mappings are still read
                    // from the template's /Invoices/Inv/Invoice path.
                    strXML += "<ReplaceInv>";
                    strXML += "<key>" + tbMaster.Rows[0]["stt_rec"].ToString().Trim() + "</key>";
                    #region Invoice
                    // The variables declared in case 2 are reused here; C# switch sections share
                    // one scope, so they are only assigned again, not declared.
                    tbInvoice = dsStruc.Tables["Invoice"];
                    nInvoice = xmlDoc.SelectNodes("/Invoices/Inv/Invoice");

                    foreach (System.Data.DataColumn col in tbInvoice.Columns)
                    {
                        string value = string.Empty;

                        foreach (System.Xml.XmlNode node in nInvoice)
                        {
                            try
                            {
                                string test = col.ColumnName;
                                value = node[col.ColumnName].InnerText;
                                break;
                            }
                            catch (Exception ex)
                            {
                                break;
                            }
                        }

                        if (xmlDoc.InnerXml.Contains(col.ColumnName))
                            if (!col.ColumnName.Equals("key"))
                            {
                                string data = string.Empty;
                                if (value != string.Empty)
                                {
                                    data = tbMaster.Rows[0][value].ToString().Trim();
                                    if (tbMaster.Rows[0][value].GetType() == typeof(string))
                                        data = data.Equals(string.Empty) ? string.Empty : "<![CDATA[" + data + "]]>";
                                    else if (tbMaster.Rows[0][value].GetType() == typeof(decimal))
                                    {
                                        if (tbMaster.Rows[0][value].ToString().Trim().Equals(string.Empty) || (decimal)tbMaster.Rows[0][value] == 0)
                                        {
                                            data = "0";
                                        }
                                        else
                                        {
                                            var tien = GetFormat((decimal)tbMaster.Rows[0][value]);
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                                        }
                                    }
                                }
                                strXML += string.Format("<{0}>{1}</{0}>", col.ColumnName, data);
                            }
                    }
                    #endregion

                    #region Product
                    strXML += "<Products>";
                    nInvoice = xmlDoc.SelectNodes("/Invoices/Inv/Invoice/Products/Product");
                    //masterItem Table
                    tbMasterItem = dsStruc.Tables["Product"];

                    countMasterItem = tbDetail.Rows.Count;

                    for (int j = 0; j < countMasterItem; j++)
                    {
                        strXML += "<Product>";
                        //MasterItem
                        foreach (System.Data.DataColumn col in tbMasterItem.Columns)
                        {
                            string value = string.Empty;

                            foreach (System.Xml.XmlNode node in nInvoice)
                            {
                                try
                                {
                                    string test = col.ColumnName;
                                    value = node[col.ColumnName].InnerText;
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    break;
                                }
                            }
                            string data = string.Empty;
                            if (xmlDoc.InnerXml.Contains(col.ColumnName))
                            {
                                if (value != string.Empty)
                                {
                                    data = tbDetail.Rows[j][value].ToString().Trim();
                                    if (tbDetail.Rows[j][value].GetType() == typeof(string))
                                        data = data.Equals(string.Empty) ? string.Empty : "<![CDATA[" + data + "]]>";
                                    else if (tbDetail.Rows[j][value].GetType() == typeof(decimal))
                                    {
                                        if (tbDetail.Rows[j][value].ToString().Trim().Equals(string.Empty) || (decimal)tbDetail.Rows[j][value] == 0)
                                        {
                                            data = "0";
                                        }
                                        else
                                        {
                                            var tien = GetFormat((decimal)tbDetail.Rows[j][value]);
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                                        }
                                    }
                                }
                                strXML += string.Format("<{0}>{1}</{0}>", col.ColumnName, data);
                            }
                        }
                        strXML += "</Product>";
                    }
                    strXML += "</Products>";
                    #endregion

                    strXML += "</ReplaceInv>";
                    break;

                case 3:
                    // The adjust payload has the same flat layout as the replace payload, and adds
                    // a trailing <Type> element.
                    strXML += "<AdjustInv>";
                    strXML += "<key>" + tbMaster.Rows[0]["stt_rec"].ToString().Trim() + "</key>";

                    tbInvoice = dsStruc.Tables["Invoice"];
                    nInvoice = xmlDoc.SelectNodes("/Invoices/Inv/Invoice");

                    #region Invoice
                    foreach (System.Data.DataColumn col in tbInvoice.Columns)
                    {
                        string value = string.Empty;

                        foreach (System.Xml.XmlNode node in nInvoice)
                        {
                            try
                            {
                                string test = col.ColumnName;
                                value = node[col.ColumnName].InnerText;
                                break;
                            }
                            catch (Exception ex)
                            {
                                break;
                            }
                        }

                        if (xmlDoc.InnerXml.Contains(col.ColumnName))
                            if (!col.ColumnName.Equals("key"))
                            {
                                string data = string.Empty;
                                if (value != string.Empty)
                                {
                                    data = tbMaster.Rows[0][value].ToString().Trim();
                                    if (tbMaster.Rows[0][value].GetType() == typeof(string))
                                        data = data.Equals(string.Empty) ? string.Empty : "<![CDATA[" + data + "]]>";
                                    else if (tbMaster.Rows[0][value].GetType() == typeof(decimal))
                                    {
                                        if (tbMaster.Rows[0][value].ToString().Trim().Equals(string.Empty) || (decimal)tbMaster.Rows[0][value] == 0)
                                        {
                                            data = "0";
                                        }
                                        else
                                        {
                                            var tien = GetFormat((decimal)tbMaster.Rows[0][value]);
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                                        }
                                    }
                                }
                                strXML += string.Format("<{0}>{1}</{0}>", col.ColumnName, data);
                            }
                    }
                    #endregion

                    #region Product
                    strXML += "<Products>";
                    nInvoice = xmlDoc.SelectNodes("/Invoices/Inv/Invoice/Products/Product");
                    //masterItem Table
                    tbMasterItem = dsStruc.Tables["Product"];

                    countMasterItem = tbDetail.Rows.Count;

                    for (int j = 0; j < countMasterItem; j++)
                    {
                        strXML += "<Product>";
                        //MasterItem
                        foreach (System.Data.DataColumn col in tbMasterItem.Columns)
                        {
                            string value = string.Empty;

                            foreach (System.Xml.XmlNode node in nInvoice)
                            {
                                try
                                {
                                    string test = col.ColumnName;
                                    value = node[col.ColumnName].InnerText;
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    break;
                                }
                            }
                            string data = string.Empty;
                            if (xmlDoc.InnerXml.Contains(col.ColumnName))
                            {
                                if (value != string.Empty)
                                {
                                    data = tbDetail.Rows[j][value].ToString().Trim();
                                    if (tbDetail.Rows[j][value].GetType() == typeof(string))
                                        data = data.Equals(string.Empty) ? string.Empty : "<![CDATA[" + data + "]]>";
                                    else if (tbDetail.Rows[j][value].GetType() == typeof(decimal))
                                    {
                                        if (tbDetail.Rows[j][value].ToString().Trim().Equals(string.Empty) || (decimal)tbDetail.Rows[j][value] == 0)
                                        {
                                            data = "0";
                                        }
                                        else
                                        {
                                            var tien = GetFormat((decimal)tbDetail.Rows[j][value]);
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                            data = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                                        }
                                    }
                                }
                                strXML += string.Format("<{0}>{1}</{0}>", col.ColumnName, data);
                            }
                        }
                        strXML += "</Product>";
                    }
                    strXML += "</Products>";
                    #endregion

                    // loai_dc from the first master row is written without CDATA or formatting, so
                    // Master must have this column.
                    strXML += "<Type>" + tbMaster.Rows[0]["loai_dc"].ToString().Trim() + "</Type>";

                    strXML += "</AdjustInv>";
                    break;

                // Type 9 deliberately produces an empty payload, which the caller would then send
                // as-is.
                case 9:
                    break;
            }

            // The result is built by string concatenation, with no XML declaration and no
            // whitespace between elements.
            return strXML;
        }

        // Tạo chuỗi cập nhật thông tin khách hàng
        public static string GenerateCustomersXML(DataSet data)
        {
            //Set function to get path project
            string path = System.IO.Path.GetDirectoryName(typeof(StartupBase).Assembly.Location);
            // The customer template file name is fixed, unlike the invoice template, whose name
            // comes from a system variable.
            string fileName = "Customers.xml";

            path = System.IO.Path.Combine(path, System.IO.Path.Combine(@"Template\Invoice\VNPT\HSM_TT78", fileName));
            DataSet dsStruc = new DataSet();
            dsStruc.ReadXml(path);

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(path);

            // Only the first table of data is read; one <Customer> element is written per row, and
            // zero rows yield "<Customers></Customers>".
            System.Data.DataTable table = data.Tables[0];

            string s = string.Empty;
            s += "<Customers>";
            for (int i = 0; i < table.Rows.Count; i++)
            {
                s += "<Customer>";
                #region Customer
                // The structure table and node list are fetched again on every row, but they come
                // from the same loaded template, so each row uses the same mapping.
                System.Data.DataTable tbInvoice = dsStruc.Tables["Customer"];
                System.Xml.XmlNodeList nInvoice = xmlDoc.SelectNodes("/Customers/Customer");

                foreach (System.Data.DataColumn col in tbInvoice.Columns)
                {
                    string value = string.Empty;

                    foreach (System.Xml.XmlNode node in nInvoice)
                    {
                        try
                        {
                            string test = col.ColumnName;
                            value = node[col.ColumnName].InnerText;
                            break;
                        }
                        catch (Exception ex)
                        {
                            break;
                        }
                    }

                    // The same substring and "key" rules as the invoice fields apply, so a column
                    // named key is never written for a customer.
                    if (xmlDoc.InnerXml.Contains(col.ColumnName))
                        if (!col.ColumnName.Equals("key"))
                        {
                            string content = string.Empty;
                            if (value != string.Empty)
                            {
                                // value must name a column of the first table. Strings get CDATA
                                // and decimals go through GetFormat and the M_NUM_POINT
                                // replacement.
                                content = table.Rows[i][value].ToString().Trim();
                                if (table.Rows[i][value].GetType() == typeof(string))
                                    content = content.Equals(string.Empty) ? string.Empty : "<![CDATA[" + content + "]]>";
                                else if (table.Rows[i][value].GetType() == typeof(decimal))
                                {
                                    if (table.Rows[i][value].ToString().Trim().Equals(string.Empty) || (decimal)table.Rows[i][value] == 0)
                                    {
                                        content = "0";
                                    }
                                    else
                                    {
                                        var tien = GetFormat((decimal)table.Rows[i][value]);
                                        content = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_SEPARATOR")).ToString()), "");
                                        content = tien.Replace(((StartupBase.SysObj.GetOption("M_NUM_POINT")).ToString()), ".");
                                    }
                                }
                            }
                            // An unmapped field still produces an empty element, so every customer
                            // carries the full set of template fields.
                            s += string.Format("<{0}>{1}</{0}>", col.ColumnName, content);
                        }
                }
                #endregion
                s += "</Customer>";
            }
            s += "</Customers>";
            return s;
        }

        // Ham format tien
        static string GetFormat(decimal vac)
        {
            // Relies on the decimal's current-culture text using ',' as the decimal mark. Under a
            // culture that uses '.', no ',' is found and the text is returned unchanged, e.g.
            // "12.50".
            string strOfVac = vac.ToString();
            var stringArray = strOfVac.Split(',');
            if (stringArray.Count() > 1)
            {
                // Compares the value with its away-from-zero rounding, parsed back from text. For
                // example, 12.00m shown as "12,00" rounds to 12, the two are equal, and the else
                // branch returns "12".
                if (vac != decimal.Parse(Math.Round(vac, MidpointRounding.AwayFromZero).ToString()))
                {
                    // Reached only for values with a non-zero fraction. For example, "12,50" has
                    // fraction digits "50".
                    int countAfterDecimalPoint = vac.ToString().Split(',')[1].Length;
                    bool flag = false;
                    char[] arr = vac.ToString().Split(',')[1].ToCharArray();
                    foreach (char c in arr)
                    {
                        // The scan stops at the first non-zero digit. For "50", the first digit
                        // '5' sets flag to false, so the full text "12,50" is returned.
                        if (c == '0') flag = true;
                        else
                        {
                            flag = false;
                            break;
                        }
                    }
                    // When every fraction digit is '0', only the integer part is returned;
                    // otherwise the culture text is kept whole.
                    if (flag) return stringArray[0].ToString();
                    else return vac.ToString();
                }
                else return stringArray[0].ToString();
            }
            else return vac.ToString();
        }
        // Hàm thông báo lỗi
        static void tbError(ref DataSet dsRes, object strRes, string json_xml, string action)
        {
            // Adds exactly one row to table 0 on every call. dsRes is passed by ref, but the
            // method only adds rows and never replaces the DataSet.
            DataRow dr = dsRes.Tables[0].NewRow();
            // A null or blank reply is stored as -200 with a Vietnamese invalid-input message, and
            // no log entry is written.
            if (strRes != null && strRes.ToString().Trim() != string.Empty)
            {
                // A reply without ':' throws IndexOutOfRangeException on the next line; since
                // tbError is called inside the callers' try blocks, that becomes their -200 row.
                string[] kq = strRes.ToString().Split(':');
                var error_code = strRes.ToString().Split(':')[1];
                // Codes of three characters or fewer are kept whole, e.g. "ERR:20" gives "20".
                // Longer text is cut to its first two characters, e.g. "ERR:1234 text" gives "12".
                if (strRes.ToString().Split(':')[1].Length > 3)
                    error_code = strRes.ToString().Split(':')[1].Substring(0, 2).Trim();
                // Looks the code up in table dmloi_hddt through a parameter, so the code text is
                // never spliced into the SQL.
                SqlCommand sql = new SqlCommand("select * from dmloi_hddt where ma_loi = @ma_loi");
                sql.Parameters.AddWithValue("@ma_loi", error_code);
                DataSet dsErr = Sql.ExcuteReader(sql);
                // The log entry with the code, the payload and the raw reply is written whether or
                // not the code is found in the table.
                InvoiceFunc.InsertLogHDDT(error_code, json_xml, action, strRes.ToString());
                if (dsErr.Tables.Count > 0 && dsErr.Tables[0].Rows.Count > 0)
                {
                    dr["error_code"] = dsErr.Tables[0].Rows[0]["ma_loi"].ToString();
                    // The first matching row supplies the message: noi_dung when StartupBase.M_LAN
                    // is "V", and noi_dung2 for any other language. "!" is appended in both cases.
                    dr["mess_text"] = "(VNPT) - " + (((StartupBase.M_LAN).Equals("V") ? dsErr.Tables[0].Rows[0]["noi_dung"] + "!" : dsErr.Tables[0].Rows[0]["noi_dung2"] + "!"));
                }
                else
                {
                    // An unknown code is stored as -100 with the raw reply as the message, so the
                    // service text still reaches the user.
                    dr["error_code"] = "-100";
                    dr["mess_text"] = strRes + "!";
                }
            }
            else
            {
                dr["error_code"] = "-200";
                dr["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
            }
            // The row is added on every path, including the invalid-input case, so the error table
            // is never left empty after this call.
            dsRes.Tables[0].Rows.Add(dr);
        }

        // Hàm lưu XML
        private static void ShowXml(byte[] bytes, string file_name)
        {
            SaveFileDialog save_file = new SaveFileDialog();
            // Builds the suggested name the same way ShowPdf does: quotes and dots become '_', and
            // the date is appended with '-' separators.
            var fxl = file_name.Replace('"', '_').Replace(".", "_");
            fxl = fxl + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            save_file.FileName = fxl;
            save_file.Filter = "XML|*.xml";
            save_file.Title = "Save a file";
            // A cancelled dialog or an empty name skips the save, and the caller is not told
            // either way.
            if (save_file.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(save_file.FileName))
            {
                // Writes the decoded bytes as-is, replacing any existing file, then opens the file
                // with the program associated with .xml.
                System.IO.File.WriteAllBytes(save_file.FileName, bytes);
                if (System.IO.File.Exists(save_file.FileName))
                {
                    System.Diagnostics.Process.Start(save_file.FileName);
                }
            }
        }

        // Hàm mở PDF
        public static void ShowPdf(byte[] bytes, string file_name)
        {
            // Public, unlike ShowXml, so other classes can show PDF bytes through the same
            // save-and-open flow.
            SaveFileDialog save_file = new SaveFileDialog();

            var fxl = file_name;
            fxl = fxl.Replace('"', '_').Replace(".", "_");
            fxl = fxl + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            save_file.FileName = fxl;
            save_file.Filter = "PDF|*.pdf";
            save_file.Title = "Save a file";
            // When the dialog's ValidateNames setting is off, the suggested name is cleared before
            // the dialog opens.
            if (!save_file.ValidateNames)
            {
                save_file.FileName = "";
            }
            if (save_file.ShowDialog() == DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(save_file.FileName))
                {
                    // Overwrites any existing file at the chosen path. Process.Start then opens
                    // the file with the system's PDF handler, and an exception from it propagates
                    // to the caller.
                    System.IO.File.WriteAllBytes(save_file.FileName, bytes);
                    if (System.IO.File.Exists(save_file.FileName))
                    {
                        System.Diagnostics.Process.Start(save_file.FileName);
                    }
                }
            }
        }
    }
}
