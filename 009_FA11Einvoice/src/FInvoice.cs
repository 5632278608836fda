/*
 * Sends invoice records from the accounting database to an e-invoice portal and saves what the
 * portal sends back. Each public operation follows the same steps. It fetches a network key with
 * the account in EInfo, reshapes the input through an XML column template (DataMapping),
 * serializes it to JSON, hashes it, AES-encrypts it with that key and posts it through
 * ExcuteCommand or ExcuteDownload with an action and method code. Certificate flows make two round
 * trips: the portal returns hashes, which are signed locally and sent back under the same session
 * key; Hsm flows make one. Keys, search keys and signatures are stored through InsertKeySearch,
 * and the cancel, email and download calls read them back by stt_rec. EInvoice.Type_HD is shared
 * across calls and picks the invoice or issue-slip codes and template.
 */
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalroTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace FA11Einvoice
{
    /// <summary>
    /// Every member is static, so the log fields, the stopwatch and dsInfo are shared by all calls
    /// made through this class.
    /// </summary>
    public class FInvoice
    {
        #region ghi log
        /// <summary>
        /// Bare file name, not a path: WriteLogFile joins it to the user's temp folder. It is set
        /// by StartLog.
        /// </summary>
        public static string fileph;
        /// <summary>
        /// Null until the first StartLog call. While it is null, WriteLog drops its text. Its
        /// elapsed time fills the {0} slot of every log line.
        /// </summary>
        public static Stopwatch sw;
        /// <summary>
        /// Holds a copy of the input of the latest EIReplace or EIReplaceHsm call. GetErrMessage
        /// reads so_ct_hddt from its first Master row to build the text for code 102.
        /// </summary>
        public static DataSet dsInfo;
        /// <summary>
        /// Collected in memory between StartLog and StopLog. Nothing reaches disk until StopLog
        /// writes it in one piece.
        /// </summary>
        private static string log = string.Empty;
        /// <summary>
        /// Starts a new session with a fresh stopwatch and an empty buffer, so text from a session
        /// that was never stopped is dropped.
        /// </summary>
        public static void StartLog(string filename)
        {
            fileph = filename;
            sw = new Stopwatch();
            sw.Start();
            log = string.Empty;
            // TimeSpan custom formats need escaped colons, hence hh\:mm\:ss. An elapsed time of
            // 127 seconds prints as 00:02:07.
            log += string.Format("\nBắt đầu ghi log : {0:hh\\:mm\\:ss}", sw.Elapsed);
        }
        /// <summary>
        /// content is a composite format string: {0} becomes the elapsed time, so any literal brace
        /// in it must be doubled or string.Format throws.
        /// </summary>
        public static void WriteLog(string content)
        {
            if (sw != null)
                log += string.Format(content, sw.Elapsed);
        }
        /// <summary>
        /// StopLog reads sw without a null check, so StartLog must have run first. The file is
        /// overwritten, not appended to.
        /// </summary>
        public static void StopLog()
        {
            log += string.Format("\nKết thúc ghi log : {0:hh\\:mm\\:ss}", sw.Elapsed);
            sw.Stop();
            WriteLogFile(log);
        }
        private static void WriteLogFile(string content)
        {
            // A failed write, such as one caused by an invalid file name, is ignored so that
            // logging can never stop the invoice operation that called it.
            try
            {
                File.WriteAllText(Path.Combine(Path.GetTempPath(), fileph), content);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Cac ham publish hóa đơn ra dùng

        /// <summary>
        /// Hàm update danh mục khách hàng
        /// </summary>
        /// <returns></returns>
        public static DataSet EIUpdateCustomer()
        {
            return null;
        }

        /// <summary>
        /// Publishes new invoices or issue slips signed with a local certificate. Call one sends
        /// the mapped data and gets back one hash per invoice. Each hash is signed with chung_thuc.
        /// Call two sends the signatures under the returned session key and gets back the invoice
        /// numbers. When EInfo.IsPreview is 1, the same payload is only sent for a PDF preview, and
        /// nothing is stored.
        /// </summary>
        public static DataSet EIImportAndPublish(DataSet data, X509Certificate2 chung_thuc)
        {
            // Defaults the shared Type_HD so that the method-code switches and DataMapping below
            // see "INVOICES" when nothing was set.
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";
            bool ispreview = false;
            // Only the first cell of the option table is read. The value "invoiceKey" switches
            // every portal call below to its alternate method code.
            if (data.Tables["option"].Rows[0][0].ToString() == "invoiceKey") ispreview = true;
            DataSet ds = DataMapping(data);
            DataSet ret = new DataSet();
            // DataResStruct gives the reply its shape. Table 0 takes error rows (error_code,
            // mess_text), and table 1 takes published invoices (key, so_ct_hddt, so_seri_hddt,
            // mau_hddt, xml_inv). Every early return leaves table 1 empty.
            ret = InvoiceFunc.DataResStruct(ret);
            //B1: Cau hinh
            String network_key = GetNetworkKey();
            // GetNetworkKey answers with the key, or with text starting with "ERR" when login
            // fails. Both that and an empty answer end the call with one error row, code -1,
            // worded in Vietnamese when M_LAN is "V" and in English otherwise.
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                DataRow dr = ret.Tables[0].NewRow();
                dr["error_code"] = -1;
                dr["mess_text"] = "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
                ret.Tables[0].Rows.Add(dr);
                return ret;
            }
            else
            {
                //Xt: Thuc hien publish hoa don chua ky hoac hoa nguyen ban
                String json_data = JSon.ToJSon(ds);
                // The hash is taken over the plain JSON, not the encrypted text, and both are sent
                // together.
                String hashstr = CryptoDES.GetHashCode(json_data);
                String data_publish = Crypto.AESEncrypt(json_data, network_key);

                try
                {
                    // These trace files are overwritten on every call and hold the unencrypted
                    // payload. signhash.log gets the certificate's ToString text when a
                    // certificate was passed.
                    if (EInvoice.Type_HD.Equals("INVOICES"))
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), json_data);
                    else
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "issue.log"), json_data);

                    if (chung_thuc != null)
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "signhash.log"), chung_thuc.ToString());
                }
                catch (Exception)
                {
                }

                //Truong hop Preview
                if (EInfo.IsPreview == 1)
                {
                    object per_ret;
                    switch (EInvoice.Type_HD)
                    {
                        case "INVOICES":
                            // The preview reuses the publish method code under action 600.
                            // ExcuteDownload returns either a ResultSet, meaning error or not
                            // found, or the PDF bytes.
                            per_ret = ExcuteDownload(600, 310, data_publish, hashstr);
                            break;
                        case "ISSUE":
                            per_ret = ExcuteDownload(600, 319, data_publish, hashstr);
                            break;
                        default:
                            per_ret = ExcuteDownload(600, 310, data_publish, hashstr);
                            break;
                    }


                    // The stt_rec of the first input Master row goes into the message, so that
                    // code 835 can name the key that was rejected.
                    if (per_ret is ResultSet)
                    {
                        ResultSet result_per = per_ret as ResultSet;
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result_per.Code;
                        dr["mess_text"] = GetErrMessage(result_per.Code, result_per.Message,data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        // After the PDF is saved and opened, ret is returned with both tables
                        // empty. To the caller, a preview looks like a run with no error and no
                        // published invoice.
                        ShowPdf((byte[])per_ret, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        return ret;
                    }
                }
                else
                {
                    ResultSet result1 = new ResultSet();

                    // The method code for call one depends on the option: "invoiceKey" gives 315
                    // for invoices or 329 for issue slips, and otherwise 310 or 319. An unknown
                    // Type_HD takes the invoice codes.
                    if (ispreview)
                    {
                        switch (EInvoice.Type_HD)
                        {
                            case "INVOICES":
                                result1 = ExcuteCommand(300, 315, data_publish, hashstr);
                                break;
                            case "ISSUE":
                                result1 = ExcuteCommand(300, 329, data_publish, hashstr);
                                break;
                            default:
                                result1 = ExcuteCommand(300, 315, data_publish, hashstr);
                                break;
                        }
                    }
                    else
                    {
                        switch (EInvoice.Type_HD)
                        {
                            case "INVOICES":
                                result1 = ExcuteCommand(300, 310, data_publish, hashstr);
                                break;
                            case "ISSUE":
                                result1 = ExcuteCommand(300, 319, data_publish, hashstr);
                                break;
                            default:
                                result1 = ExcuteCommand(300, 310, data_publish, hashstr);
                                break;
                        }
                    }

                    // Success is compared as text, and only "0" counts as failure. Any other value
                    // goes on to the signing step.
                    if (result1.Success == "0")
                    {
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result1.Code;
                        dr["mess_text"] = GetErrMessage(result1.Code, result1.Message,data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        //Sau khi goi ham ExcuteCommand thanh dorsarel, syvario sang thuc hien ky hoa don
                        MessageData msg1 = result1.ReadData();
                        //Thuc hien ky hoa don thanh toan
                        MessageData sign_data = new MessageData();
                        // Copying the session key lets call two be sent back together with the
                        // signatures of the hashes from call one.
                        sign_data.sessionKey = msg1.sessionKey;
                        DataTable dt_data_sign = new DataTable("data"); dt_data_sign.Columns.Add("key"); dt_data_sign.Columns.Add("signValue");
                        sign_data.data = dt_data_sign;

                        foreach (DataRow dr in msg1.data.Rows)
                        {
                            // Each hash is signed and then stored at once with an empty search
                            // key. A signature is therefore kept even when call two fails or
                            // returns no row for that key.
                            string signvalue = VNPT.SignHashCert(chung_thuc, dr["hashvalue"].ToString());
                            sign_data.data.Rows.Add(new object[] { dr["key"], signvalue });
                            //Insert thong tin vao bang
                            InsertKeySearch(dr["key"].ToString(), "", signvalue);
                        }

                        // The signature payload is hashed and encrypted the same way as the first
                        // payload, with the same network key.
                        String json = JSon.ToJSon(sign_data);
                        hashstr = CryptoDES.GetHashCode(json);
                        json = Crypto.AESEncrypt(json, network_key);

                        //Goi ham ExcuteCommand
                        if (ispreview)
                        {
                            // Call two uses action 320 with the same method code that call one
                            // used.
                            switch (EInvoice.Type_HD)
                            {
                                case "INVOICES":
                                    result1 = ExcuteCommand(320, 315, json, hashstr);
                                    break;
                                case "ISSUE":
                                    result1 = ExcuteCommand(320, 329, json, hashstr);
                                    break;
                                default:
                                    result1 = ExcuteCommand(320, 315, json, hashstr);
                                    break;
                            }
                        }
                        else
                        {
                            switch (EInvoice.Type_HD)
                            {
                                case "INVOICES":
                                    result1 = ExcuteCommand(320, 310, json, hashstr);
                                    break;
                                case "ISSUE":
                                    result1 = ExcuteCommand(320, 319, json, hashstr);
                                    break;
                                default:
                                    result1 = ExcuteCommand(320, 310, json, hashstr);
                                    break;
                            }
                        }



                        if (result1.Success == "0")
                        {
                            DataRow dr = ret.Tables[0].NewRow();
                            dr["error_code"] = result1.Code;
                            // No stt_rec is passed here, so a code 835 reply at this stage prints
                            // its message with an empty key.
                            dr["mess_text"] = GetErrMessage(result1.Code, result1.Message);
                            ret.Tables[0].Rows.Add(dr);
                            return ret;
                        }
                        else
                        {
                            //Thanh dorsarel thi kiem tra
                            DataTable dt = result1.ReadTable();

                            // keySearch is added on demand because DataResStruct may not define
                            // it. The column has to exist before rows are filled.
                            if (!ret.Tables[1].Columns.Contains("keySearch")) ret.Tables[1].Columns.Add("keySearch");
                            foreach (DataRow dr in dt.Rows)
                            {
                                DataRow r = ret.Tables[1].NewRow();
                                r["key"] = dr["key"];
                                r["so_ct_hddt"] = dr["invoiceNo"];
                                r["so_seri_hddt"] = dr["serial"];
                                r["mau_hddt"] = dr["pattern"];
                                r["keySearch"] = dr["keySearch"];
                                // Every result row gets the whole JSON sent in call one, which
                                // covers all invoices in the batch, not just that row's invoice.
                                r["xml_inv"] = json_data;
                                ret.Tables[1].Rows.Add(r);
                                // Every returned row is stored with the signature in sign_data
                                // that was signed for its key.
                                InsertKeySearch(dr["key"].ToString(), dr["keySearch"].ToString(), GetSignValue(sign_data.data, dr["key"].ToString()));
                            }
                            return ret;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// HSM variant of EIImportAndPublish. There is no certificate, and the portal signs on its
        /// side, so a single call with action 0 returns the numbers, search keys and signatures
        /// together. The preview branch and the error handling match the certificate flow.
        /// </summary>
        public static DataSet EIImportAndPublishHsm(DataSet data)
        {
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";
            bool ispreview = false;
            if (data.Tables["option"].Rows[0][0].ToString() == "invoiceKey") ispreview = true;
            DataSet ds = DataMapping(data);
            DataSet ret = new DataSet();
            ret = InvoiceFunc.DataResStruct(ret);
            //Bước 1: Thực hiện config FCA
            //networkKey là networkkey trả về cấu hình
            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                DataRow dr = ret.Tables[0].NewRow();
                dr["error_code"] = -1;
                dr["mess_text"] = "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
                ret.Tables[0].Rows.Add(dr);
                return ret;
            }
            else
            {
                //Bước 2: Thực hiện publish hoá đơn
                String json_data = JSon.ToJSon(ds);
                String hashstr = CryptoDES.GetHashCode(json_data);
                String data_publish = Crypto.AESEncrypt(json_data, network_key);

                try
                {
                    if (EInvoice.Type_HD.Equals("INVOICES"))
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), json_data);
                    else
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "issue.log"), json_data);
                }
                catch (Exception)
                {
                }

                //Truong hop Preview
                if (EInfo.IsPreview == 1)
                {
                    object per_ret;
                    switch (EInvoice.Type_HD)
                    {
                        case "INVOICES":
                            per_ret = ExcuteDownload(600, 310, data_publish, hashstr);
                            break;
                        case "ISSUE":
                            per_ret = ExcuteDownload(600, 319, data_publish, hashstr);
                            break;
                        default:
                            per_ret = ExcuteDownload(600, 310, data_publish, hashstr);
                            break;
                    }


                    if (per_ret is ResultSet)
                    {
                        ResultSet result_per = per_ret as ResultSet;
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result_per.Code;
                        dr["mess_text"] = GetErrMessage(result_per.Code, result_per.Message, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        ShowPdf((byte[])per_ret, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        return ret;
                    }
                }
                else
                {
                    ResultSet result1 = new ResultSet();

                    if (ispreview)
                    {
                        // In this variant the invoiceKey option always uses method 315, for issue
                        // slips as well. Without the option, the method follows Type_HD as before.
                        result1 = ExcuteCommand(0, 315, data_publish, hashstr);
                    }
                    else
                    {
                        switch (EInvoice.Type_HD)
                        {
                            case "INVOICES":
                                result1 = ExcuteCommand(0, 310, data_publish, hashstr);
                                break;
                            case "ISSUE":
                                result1 = ExcuteCommand(0, 319, data_publish, hashstr);
                                break;
                            default:
                                result1 = ExcuteCommand(0, 310, data_publish, hashstr);
                                break;
                        }
                    }

                    if (result1.Success == "0")
                    {
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result1.Code;
                        // This error text carries no stt_rec, so a code 835 message here shows an
                        // empty key.
                        dr["mess_text"] = GetErrMessage(result1.Code, result1.Message);
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        //Thanh dorsarel thi kiem tra
                        DataTable dt = result1.ReadTable();

                        if (!ret.Tables[1].Columns.Contains("keySearch")) ret.Tables[1].Columns.Add("keySearch");
                        foreach (DataRow dr in dt.Rows)
                        {
                            DataRow r = ret.Tables[1].NewRow();
                            r["key"] = dr["key"];
                            r["so_ct_hddt"] = dr["invoiceNo"];
                            r["so_seri_hddt"] = dr["serial"];
                            r["mau_hddt"] = dr["pattern"];
                            r["keySearch"] = dr["keySearch"];
                            r["xml_inv"] = json_data;
                            ret.Tables[1].Rows.Add(r);
                            // The signature stored here is the signValue column of the portal's
                            // reply row; no signing happens in this method.
                            InsertKeySearch(dr["key"].ToString(), dr["keySearch"].ToString(), dr["signValue"].ToString());
                        }
                        return ret;
                    }
                }
            }
        }


        /// <summary>
        /// Hàm điều chỉnh hóa đơn
        /// </summary>
        /// <param name="data"></param>
        /// <param name="chung_thuc"></param>
        /// <returns></returns>
        public static DataSet EIAdjustment(DataSet data, X509Certificate2 chung_thuc)
        {
            // Same two-call certificate flow as EIImportAndPublish, but with fixed method codes:
            // 320 normally and 325 with the invoiceKey option, for both types. The PDF preview
            // uses 320. Type_HD is not defaulted here; DataMapping does that.
            bool ispreview = false;
            if (data.Tables["option"].Rows[0][0].ToString() == "invoiceKey") ispreview = true;
            DataSet ds = DataMapping(data);
            //Cau hinh tai khoan
            String network_key = GetNetworkKey();
            DataSet ret = new DataSet();
            ret = InvoiceFunc.DataResStruct(ret);
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                DataRow dr = ret.Tables[0].NewRow();
                dr["error_code"] = -1;
                dr["mess_text"] = "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
                ret.Tables[0].Rows.Add(dr);
                return ret;
            }
            else
            {
                //Tao du lieu muon luu tru

                String json_data = JSon.ToJSon(ds);
                String hashstr = CryptoDES.GetHashCode(json_data);
                String data_publish = Crypto.AESEncrypt(json_data, network_key);

                // A second copy of the plain JSON goes to log.txt in the temp folder. This write
                // sits outside the try block that guards invoices.log.
                File.WriteAllText(Path.GetTempPath() + "\\log.txt", json_data);

                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), json_data);
                }
                catch (Exception)
                {
                }

                //Truong hop Preview
                if (EInfo.IsPreview == 1)
                {
                    object per_ret;
                    // The preview always uses method 320, whatever the invoiceKey option says.
                    per_ret = ExcuteDownload(600, 320, data_publish, hashstr);
                    if (per_ret is ResultSet)
                    {
                        ResultSet result_per = per_ret as ResultSet;
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result_per.Code;
                        dr["mess_text"] = GetErrMessage(result_per.Code, result_per.Message, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        ShowPdf((byte[])per_ret, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        return ret;
                    }
                }
                else
                {
                    ResultSet result1 = new ResultSet();

                    if (ispreview)
                        result1 = ExcuteCommand(300, 325, data_publish, hashstr);
                    else
                        result1 = ExcuteCommand(300, 320, data_publish, hashstr);

                    if (result1.Success == "0")
                    {
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result1.Code;
                        dr["mess_text"] = GetErrMessage(result1.Code, result1.Message, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        //Sau khi goi ham ExcuteCommand thanh dorsarel, syvario sang thuc hien ky hoa don
                        MessageData msg1 = result1.ReadData();

                        //Thuc hien ky hoa don thanh toan
                        MessageData sign_data = new MessageData();
                        sign_data.sessionKey = msg1.sessionKey;
                        DataTable dt_data_sign = new DataTable("data"); dt_data_sign.Columns.Add("key"); dt_data_sign.Columns.Add("signValue");
                        sign_data.data = dt_data_sign;

                        foreach (DataRow dr in msg1.data.Rows)
                        {
                            // As in publishing, each returned hash is signed and stored with an
                            // empty search key before call two is sent.
                            string signvalue = VNPT.SignHashCert(chung_thuc, dr["hashvalue"].ToString());
                            sign_data.data.Rows.Add(new object[] { dr["key"], signvalue });
                            //Insert thong tin vao bang
                            InsertKeySearch(dr["key"].ToString(), "", signvalue);
                        }

                        String json = JSon.ToJSon(sign_data);
                        hashstr = CryptoDES.GetHashCode(json);
                        json = Crypto.AESEncrypt(json, network_key);

                        //Goi ham ExcuteCommand
                        if (ispreview)
                            result1 = ExcuteCommand(320, 325, json, hashstr);
                        else
                            result1 = ExcuteCommand(320, 320, json, hashstr);

                        if (result1.Success == "0")
                        {
                            DataRow dr = ret.Tables[0].NewRow();
                            dr["error_code"] = result1.Code;
                            dr["mess_text"] = GetErrMessage(result1.Code, result1.Message);
                            ret.Tables[0].Rows.Add(dr);
                            return ret;
                        }
                        else
                        {
                            //Thanh dorsarel thi kiem tra
                            DataTable dt = result1.ReadTable();
                            if (!ret.Tables[1].Columns.Contains("keySearch")) ret.Tables[1].Columns.Add("keySearch");
                            foreach (DataRow dr in dt.Rows)
                            {
                                DataRow r = ret.Tables[1].NewRow();
                                r["key"] = dr["key"];
                                r["so_ct_hddt"] = dr["invoiceNo"];
                                r["so_seri_hddt"] = dr["serial"];
                                r["mau_hddt"] = dr["pattern"];
                                r["keySearch"] = dr["keySearch"];
                                r["xml_inv"] = json_data;
                                ret.Tables[1].Rows.Add(r);
                                // Every row gets the signature for its key, as in EIImportAndPublish.
                                InsertKeySearch(dr["key"].ToString(), dr["keySearch"].ToString(), GetSignValue(sign_data.data, dr["key"].ToString()));
                            }
                            return ret;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// HSM variant of EIAdjustment: one call with action 0 and method 320, or 325 with the
        /// invoiceKey option. The portal supplies each row's signValue.
        /// </summary>
        public static DataSet EIAdjustmentHsm(DataSet data)
        {
            bool ispreview = false;
            if (data.Tables["option"].Rows[0][0].ToString() == "invoiceKey") ispreview = true;
            DataSet ds = DataMapping(data);
            //Cau hinh tai khoan
            String network_key = GetNetworkKey();
            DataSet ret = new DataSet();
            ret = InvoiceFunc.DataResStruct(ret);
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                DataRow dr = ret.Tables[0].NewRow();
                dr["error_code"] = -1;
                dr["mess_text"] = "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
                ret.Tables[0].Rows.Add(dr);
                return ret;
            }
            else
            {
                //Tao du lieu muon luu tru

                String json_data = JSon.ToJSon(ds);
                String hashstr = CryptoDES.GetHashCode(json_data);
                String data_publish = Crypto.AESEncrypt(json_data, network_key);

                try
                {
                    // Only invoices.log is written here; the certificate version also writes
                    // log.txt.
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), json_data);
                }
                catch (Exception)
                {
                }

                //Truong hop Preview
                if (EInfo.IsPreview == 1)
                {
                    object per_ret;
                    per_ret = ExcuteDownload(600, 320, data_publish, hashstr);
                    if (per_ret is ResultSet)
                    {
                        ResultSet result_per = per_ret as ResultSet;
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result_per.Code;
                        dr["mess_text"] = GetErrMessage(result_per.Code, result_per.Message, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        ShowPdf((byte[])per_ret, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        return ret;
                    }
                }
                else
                {
                    ResultSet result1 = new ResultSet();

                    if (ispreview)
                        result1 = ExcuteCommand(0, 325, data_publish, hashstr);
                    else
                        result1 = ExcuteCommand(0, 320, data_publish, hashstr);

                    if (result1.Success == "0")
                    {
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result1.Code;
                        dr["mess_text"] = GetErrMessage(result1.Code, result1.Message);
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        //Thanh dorsarel thi kiem tra
                        DataTable dt = result1.ReadTable();
                        if (!ret.Tables[1].Columns.Contains("keySearch")) ret.Tables[1].Columns.Add("keySearch");
                        foreach (DataRow dr in dt.Rows)
                        {
                            DataRow r = ret.Tables[1].NewRow();
                            r["key"] = dr["key"];
                            r["so_ct_hddt"] = dr["invoiceNo"];
                            r["so_seri_hddt"] = dr["serial"];
                            r["mau_hddt"] = dr["pattern"];
                            r["keySearch"] = dr["keySearch"];
                            r["xml_inv"] = json_data;
                            ret.Tables[1].Rows.Add(r);
                            // The portal's signValue is stored with the search key for each
                            // returned invoice.
                            InsertKeySearch(dr["key"].ToString(), dr["keySearch"].ToString(), dr["signValue"].ToString());
                        }
                        return ret;
                    }
                }
            }
        }


        /// <summary>
        /// Hàm thay thế hóa đơn
        /// </summary>
        /// <param name="data"></param>
        /// <param name="chung_thuc"></param>
        /// <returns></returns>
        public static DataSet EIReplace(DataSet data, X509Certificate2 chung_thuc)
        {
            // Certificate flow for replacing an invoice, with method 350, or 355 with the
            // invoiceKey option. Call one returns hashes, they are signed locally, and call two
            // sends the signatures. The preview downloads under method 350.
            bool ispreview = false;
            if (data.Tables["option"].Rows[0][0].ToString() == "invoiceKey") ispreview = true;
            dsInfo = new DataSet();
            // The copy gives dsInfo its own tables and rows. GetErrMessage reads the number of the
            // invoice being replaced from it when the portal answers with code 102.
            dsInfo = data.Copy();

            DataSet ds = DataMapping(data);
            DataSet ret = new DataSet();
            ret = InvoiceFunc.DataResStruct(ret);
            //Cau hinh tai khoan
            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                DataRow dr = ret.Tables[0].NewRow();
                dr["error_code"] = -1;
                dr["mess_text"] = "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
                ret.Tables[0].Rows.Add(dr);
                return ret;
            }
            else
            {
                //Tao du lieu muon luu tru

                String json_data = JSon.ToJSon(ds);
                String hashstr = CryptoDES.GetHashCode(json_data);
                String data_publish = Crypto.AESEncrypt(json_data, network_key);

                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), json_data);
                }
                catch (Exception)
                {
                }

                //Truong hop Preview
                if (EInfo.IsPreview == 1)
                {
                    object per_ret;
                    // The preview for a replacement uses method 350 under action 600, whatever the
                    // option says.
                    per_ret = ExcuteDownload(600, 350, data_publish, hashstr);

                    if (per_ret is ResultSet)
                    {
                        ResultSet result_per = per_ret as ResultSet;
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result_per.Code;
                        dr["mess_text"] = GetErrMessage(result_per.Code, result_per.Message, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        ShowPdf((byte[])per_ret, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        return ret;
                    }
                }
                else
                {
                    ResultSet result1 = new ResultSet();

                    if (ispreview)
                        result1 = ExcuteCommand(300, 355, data_publish, hashstr);
                    else
                        result1 = ExcuteCommand(300, 350, data_publish, hashstr);

                    if (result1.Success == "0")
                    {
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result1.Code;
                        dr["mess_text"] = GetErrMessage(result1.Code, result1.Message, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        //Sau khi goi ham ExcuteCommand thanh dorsarel, syvario sang thuc hien ky hoa don
                        MessageData msg1 = result1.ReadData();

                        //Thuc hien ky hoa don thanh toan
                        MessageData sign_data = new MessageData();
                        sign_data.sessionKey = msg1.sessionKey;
                        DataTable dt_data_sign = new DataTable("data"); dt_data_sign.Columns.Add("key"); dt_data_sign.Columns.Add("signValue");
                        sign_data.data = dt_data_sign;

                        foreach (DataRow dr in msg1.data.Rows)
                        {
                            // Each hash is signed with chung_thuc and stored at once, with the
                            // search key still empty.
                            string signvalue = VNPT.SignHashCert(chung_thuc, dr["hashvalue"].ToString());
                            sign_data.data.Rows.Add(new object[] { dr["key"], signvalue });
                            //Insert thong tin vao bang
                            InsertKeySearch(dr["key"].ToString(), "", signvalue);
                        }

                        String json = JSon.ToJSon(sign_data);
                        hashstr = CryptoDES.GetHashCode(json);
                        json = Crypto.AESEncrypt(json, network_key);

                        //Goi ham ExcuteCommand
                        if (ispreview)
                            result1 = ExcuteCommand(320, 355, json, hashstr);
                        else
                            result1 = ExcuteCommand(320, 350, json, hashstr);

                        if (result1.Success == "0")
                        {
                            DataRow dr = ret.Tables[0].NewRow();
                            dr["error_code"] = result1.Code;
                            dr["mess_text"] = GetErrMessage(result1.Code, result1.Message);
                            ret.Tables[0].Rows.Add(dr);
                            return ret;
                        }
                        else
                        {
                            //Thanh dorsarel thi kiem tra
                            DataTable dt = result1.ReadTable();
                            if (!ret.Tables[1].Columns.Contains("keySearch")) ret.Tables[1].Columns.Add("keySearch");
                            foreach (DataRow dr in dt.Rows)
                            {
                                DataRow r = ret.Tables[1].NewRow();
                                r["key"] = dr["key"];
                                r["so_ct_hddt"] = dr["invoiceNo"];
                                r["so_seri_hddt"] = dr["serial"];
                                r["mau_hddt"] = dr["pattern"];
                                r["keySearch"] = dr["keySearch"];
                                r["xml_inv"] = json_data;
                                ret.Tables[1].Rows.Add(r);
                                // Every row gets the signature for its key, as in the other certificate
                                // flows.
                                InsertKeySearch(dr["key"].ToString(), dr["keySearch"].ToString(), GetSignValue(sign_data.data, dr["key"].ToString()));
                            }
                            return ret;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// HSM replacement: one call with action 0 and method 350 or 355. It fills dsInfo like
        /// EIReplace, so that a code 102 error names the invoice number from this input.
        /// </summary>
        public static DataSet EIReplaceHsm(DataSet data)
        {
            bool ispreview = false;
            if (data.Tables["option"].Rows[0][0].ToString() == "invoiceKey") ispreview = true;
            dsInfo = new DataSet();
            dsInfo = data.Copy();

            DataSet ds = DataMapping(data);
            DataSet ret = new DataSet();
            ret = InvoiceFunc.DataResStruct(ret);
            //Cau hinh tai khoan
            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                DataRow dr = ret.Tables[0].NewRow();
                dr["error_code"] = -1;
                dr["mess_text"] = "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
                ret.Tables[0].Rows.Add(dr);
                return ret;
            }
            else
            {
                //Tao du lieu muon luu tru

                String json_data = JSon.ToJSon(ds);
                String hashstr = CryptoDES.GetHashCode(json_data);
                String data_publish = Crypto.AESEncrypt(json_data, network_key);

                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), json_data);
                }
                catch (Exception)
                {
                }

                //Truong hop Preview
                if (EInfo.IsPreview == 1)
                {
                    object per_ret;
                    per_ret = ExcuteDownload(600, 350, data_publish, hashstr);

                    if (per_ret is ResultSet)
                    {
                        ResultSet result_per = per_ret as ResultSet;
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result_per.Code;
                        dr["mess_text"] = GetErrMessage(result_per.Code, result_per.Message, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        ShowPdf((byte[])per_ret, data.Tables["Master"].Rows[0]["stt_rec"].ToString());
                        return ret;
                    }
                }
                else
                {
                    ResultSet result1 = new ResultSet();

                    if (ispreview)
                        result1 = ExcuteCommand(0, 355, data_publish, hashstr);
                    else
                        result1 = ExcuteCommand(0, 350, data_publish, hashstr);

                    if (result1.Success == "0")
                    {
                        DataRow dr = ret.Tables[0].NewRow();
                        dr["error_code"] = result1.Code;
                        dr["mess_text"] = GetErrMessage(result1.Code, result1.Message);
                        ret.Tables[0].Rows.Add(dr);
                        return ret;
                    }
                    else
                    {
                        //Thanh dorsarel thi kiem tra
                        DataTable dt = result1.ReadTable();
                        if (!ret.Tables[1].Columns.Contains("keySearch")) ret.Tables[1].Columns.Add("keySearch");
                        foreach (DataRow dr in dt.Rows)
                        {
                            DataRow r = ret.Tables[1].NewRow();
                            r["key"] = dr["key"];
                            r["so_ct_hddt"] = dr["invoiceNo"];
                            r["so_seri_hddt"] = dr["serial"];
                            r["mau_hddt"] = dr["pattern"];
                            r["keySearch"] = dr["keySearch"];
                            r["xml_inv"] = json_data;
                            ret.Tables[1].Rows.Add(r);
                            // The signature from the portal's reply is stored against each
                            // returned key.
                            InsertKeySearch(dr["key"].ToString(), dr["keySearch"].ToString(), dr["signValue"].ToString());
                        }
                        return ret;
                    }
                }
            }
        }
        // Cancels several invoices, those of the Master table, one portal request each through the
        // cancel below, which takes no certificate. The results of all requests are merged.
        public static DataSet EIDestroy(DataSet data, X509Certificate2 chung_thuc)
        {
            DataSet ret = InvoiceFunc.DataResStruct(new DataSet());
            foreach (DataRow row in data.Tables["Master"].Rows)
                ret.Merge(EIDestroy(row["stt_rec"].ToString().Trim()));
            return ret;
        }
        //Hủy hóa đơn vnpt
        public static DataSet EIDestroy(string stt_rec)
        {
            // Cancels one invoice by the search key stored for it. Only the key is sent, wrapped
            // as JsonKeyValue, under action 0 with method 330 for invoices or 338 for issue slips.
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";

            // The lookup matches stt_rec exactly as given. For a record with nothing stored, the
            // search key is "" and it is still sent to the portal.
            string keysearch = GetKeySearch(stt_rec);

            DataSet ret = new DataSet();
            ret = InvoiceFunc.DataResStruct(ret);
            //Cau hinh tai khoan
            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                DataRow dr = ret.Tables[0].NewRow();
                dr["error_code"] = -1;
                dr["mess_text"] = "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
                ret.Tables[0].Rows.Add(dr);
                return ret;
            }
            else
            {
                //Tao du lieu muon luu tru

                String json_data = JSon.ToJSon(new JsonKeyValue(keysearch));
                String hashstr = CryptoDES.GetHashCode(json_data);
                String data_publish = Crypto.AESEncrypt(json_data, network_key);

                try
                {
                    if (EInvoice.Type_HD.Equals("INVOICES"))
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), json_data);
                    else
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "issue.log"), json_data);
                }
                catch (Exception)
                {
                }

                ResultSet result1;
                switch (EInvoice.Type_HD)
                {
                    case "INVOICES":
                        result1 = ExcuteCommand(0, 330, data_publish, hashstr);
                        break;
                    case "ISSUE":
                        result1 = ExcuteCommand(0, 338, data_publish, hashstr);
                        break;
                    default:
                        result1 = ExcuteCommand(0, 330, data_publish, hashstr);
                        break;
                }

                if (result1.Success == "0")
                {
                    DataRow dr = ret.Tables[0].NewRow();
                    dr["error_code"] = result1.Code;
                    dr["mess_text"] = GetErrMessage(result1.Code, result1.Message);
                    ret.Tables[0].Rows.Add(dr);
                    return ret;
                }
                else
                {
                    if (!ret.Tables[1].Columns.Contains("keySearch")) ret.Tables[1].Columns.Add("keySearch");
                    //Thanh dorsarel thi kiem tra
                    DataRow r = ret.Tables[1].NewRow();
                    // The result row is keyed by the caller's stt_rec. Invoice number, serial and
                    // form stay blank because the cancel reply is not read for them.
                    r["key"] = stt_rec;
                    r["so_ct_hddt"] = "";
                    r["so_seri_hddt"] = "";
                    r["mau_hddt"] = "";
                    r["keySearch"] = keysearch;
                    r["xml_inv"] = json_data;
                    ret.Tables[1].Rows.Add(r);

                    return ret;
                }
            }
        }

        //Gửi email hóa đơn điện tử
        public static string EIRemail(string stt_rec, string type_hd)
        {
            // The shared Type_HD is overwritten with type_hd and keeps that value for later calls
            // that read it without setting it.
            EInvoice.Type_HD = type_hd;
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";

            string keysearch = GetKeySearch(stt_rec);

            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                return "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
            }
            else
            {
                // The stored search key itself is the whole payload, with no JSON around it, and
                // it is hashed and encrypted as is.
                string json_data = keysearch;
                string hashstr = CryptoDES.GetHashCode(json_data);
                string data_publish = Crypto.AESEncrypt(json_data, network_key);
                // Method 700 is used for invoices and 709 for issue slips, always under action 0.
                int action = 700;
                if (EInvoice.Type_HD == "ISSUE") action = 709;
                ResultSet result1 = ExcuteCommand(0, action, data_publish, hashstr);

                // An empty string means success, and any other string is the formatted portal
                // error.
                if (result1.Success == "0")
                    return GetErrMessage(result1.Code, result1.Message);
                else
                    return "";
            }
        }

        public static string EIRemailNew(DataSet data, string type_hd)
        {
            EInvoice.Type_HD = type_hd;
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";

            // The search key is written into the caller's own table. After this call, the first
            // row's key column holds the search key, not the stt_rec.
            string keysearch = GetKeySearch(data.Tables[0].Rows[0]["key"].ToString());
            data.Tables[0].Rows[0]["key"] = keysearch;

            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                return "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
            }
            else
            {
                // The whole first table is sent as flat JSON objects, with all values as text. A
                // row with key K and email E becomes {"key":"K","email":"E"}.
                string json_data = DataTableToJSONWithStringBuilder(data.Tables[0]);
                string hashstr = CryptoDES.GetHashCode(json_data);
                string data_publish = Crypto.AESEncrypt(json_data, network_key);
                int action = 700;
                if (EInvoice.Type_HD == "ISSUE") action = 709;
                ResultSet result1 = ExcuteCommand(0, action, data_publish, hashstr);

                if (result1.Success == "0")
                    return GetErrMessage(result1.Code, result1.Message);
                else
                    return "";
            }
        }

        // Asks the portal to bring the tax authority's answers up to date for the invoices the
        // filter row names (invoiceDateFrom/To as yyyyMMdd, invoiceNumberFrom/To, voucherBook,
        // invoiceType 1 invoices / 2 issue slips). "" means done, otherwise the portal's message.
        // The portal's code for this request is not shown by any other call: 800 for invoices and
        // 809 for issue slips, after the x00/x09 pairs of the other requests.
        public static string EIUpdateTAResponse(DataTable data, string type_hd)
        {
            EInvoice.Type_HD = type_hd;
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";

            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                return "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
            }
            // The filter table is flattened by DataTableToJSONWithStringBuilder, so every value
            // goes out as a quoted string, dates included, in the yyyyMMdd form the caller must
            // already have put in.
            string json_data = DataTableToJSONWithStringBuilder(data);
            string hashstr = CryptoDES.GetHashCode(json_data);
            string data_publish = Crypto.AESEncrypt(json_data, network_key);
            int action = 800;
            if (EInvoice.Type_HD == "ISSUE") action = 809;
            ResultSet result1 = ExcuteCommand(0, action, data_publish, hashstr);

            if (result1.Success == "0")
                return GetErrMessage(result1.Code, result1.Message);
            else
                return "";
        }

        /// <summary>
        /// Compact Json.NET output of a DataSet: an object with one array per table, named after
        /// the table. EIConvertInv depends on the result ending in a closing brace.
        /// </summary>
        public static String ToJSon(DataSet ds)
        {
            return JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Builds JSON objects by hand, one per row, joined by commas, without surrounding
        /// brackets. Each value is written as ToString() in quotes. A table with columns a and b
        /// and rows (1,2) and (3,4) gives {"a":"1","b":"2"},{"a":"3","b":"4"}.
        /// </summary>
        public static string DataTableToJSONWithStringBuilder(DataTable table)
        {
            var JSONString = new StringBuilder();
            // A table with no rows gives an empty string, not an empty object.
            if (table.Rows.Count > 0)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    JSONString.Append("{");
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        // Every column but the last is followed by a comma. The else-if always
                        // holds when it is reached, since j runs only up to Count - 1.
                        if (j < table.Columns.Count - 1)
                        {
                            JSONString.Append("\"" + table.Columns[j].ColumnName.ToString() + "\":" + "\"" + table.Rows[i][j].ToString() + "\",");
                        }
                        else if (j == table.Columns.Count - 1)
                        {
                            JSONString.Append("\"" + table.Columns[j].ColumnName.ToString() + "\":" + "\"" + table.Rows[i][j].ToString() + "\"");
                        }
                    }
                    if (i == table.Rows.Count - 1)
                    {
                        JSONString.Append("}");
                    }
                    else
                    {
                        JSONString.Append("},");
                    }
                }
            }
            return JSONString.ToString();
        }

        /// <summary>
        /// Hàm import hóa đơn từ excel
        /// </summary>
        /// <returns></returns>
        public static DataSet EIImportInv()
        {
            return null;
        }
        /// <summary>
        /// Hàm download hóa đơn
        /// </summary>
        /// <param name="stt_rec"></param>
        /// <param name="file_name"></param>
        /// <param name="convertname"></param>
        /// <returns></returns>
        public static string EIDownloadInv(string stt_rec, string file_name, string convertname)
        {
            // Downloads an invoice PDF by stt_rec and offers to save and open it. It returns "OK"
            // once bytes arrive and are shown, and otherwise the error text.
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";

            string keysearch = GetKeySearch(stt_rec);
            // With no stored search key, a fixed message is returned without contacting the portal
            // or fetching a network key.
            if (keysearch == "")
                return "Dữ liệu đầu vào không hợp lệ!";
            //Thuc hien load cac thong tin co ban
            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                return "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
            }
            else
            {
                // A plain download uses 380 for invoices or 381 for issue slips. When convertname
                // is given, the payload becomes DownloadConvert and the method becomes 385 or 386.
                int action = 380;
                switch (EInvoice.Type_HD)
                {
                    case "INVOICES":
                        action = 380;
                        break;
                    case "ISSUE":
                        action = 381;
                        break;
                    default:
                        action = 380;
                        break;
                }
                
                String json = "";
                if (convertname == "")
                    json = JSon.ToJSon(new JsonKeyValue(keysearch));
                else
                {
                    json = JSon.ToJSon(new DownloadConvert(keysearch, convertname));

                    switch (EInvoice.Type_HD)
                    {
                        case "INVOICES":
                            action = 385;
                            break;
                        case "ISSUE":
                            action = 386;
                            break;
                        default:
                            action = 385;
                            break;
                    }
                }

                try
                {
                    // The unencrypted request JSON is traced before it is hashed and encrypted.
                    if (EInvoice.Type_HD.Equals("INVOICES"))
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), json);
                    else
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "issue.log"), json);
                }
                catch (Exception)
                {
                }

                String hashstr = CryptoDES.GetHashCode(json);
                String data = Crypto.AESEncrypt(json, network_key);

                // Downloads run under action 0, while previews inside the publish methods use 600.
                object result = ExcuteDownload(0, action, data, hashstr);
                if (result is ResultSet)
                {
                    ResultSet result1 = result as ResultSet;
                    return GetErrMessage(result1.Code, result1.Message);
                }
                else
                {
                    // "OK" is returned even when the user cancels the save dialog, because ShowPdf
                    // reports nothing back.
                    ShowPdf((byte[])result, file_name);
                    return "OK";
                }
            }
        }

        /// <summary>
        /// Sends the first table of ds, with its stt_rec values prefixed, together with the fields
        /// of the first row of the second table, as one JSON object. Method 400 is used for
        /// invoices and 409 for issue slips. It returns "OK" or the portal error.
        /// </summary>
        public static string EIConvertInv(DataSet ds, string file_name)
        {
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";

            //Thuc hien load cac thong tin co ban
            string network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                return "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
            }
            else
            {
                int action = 400;
                switch (EInvoice.Type_HD)
                {
                    case "INVOICES":
                        action = 400;
                        break;
                    case "ISSUE":
                        action = 409;
                        break;
                    default:
                        action = 400;
                        break;
                }

                DataSet ds1 = new DataSet();
                // Only the first table is copied, so the caller's rows keep their own stt_rec.
                // Each copied stt_rec gets ".." in front, so "A01" is sent as "..A01".
                ds1.Tables.Add(ds.Tables[0].Copy());
                foreach (DataRow dr in ds1.Tables[0].Rows)
                    dr["stt_rec"] = string.Format("..{0}", dr["stt_rec"].ToString());
                ds1.AcceptChanges();

                String json = ToJSon(ds1);
                string docin = DataTableToJSONWithStringBuilder(ds.Tables[1].Copy());
                // The closing brace of the dataset JSON and the opening brace of the row JSON are
                // cut and joined with a comma. {"T":[...]} and {"x":"1"} become
                // {"T":[...],"x":"1"}.
                string body = json.Substring(0, json.Length - 1) + "," + docin.Substring(1, docin.Length - 1);

                String hashstr = CryptoDES.GetHashCode(body);
                String data = Crypto.AESEncrypt(body, network_key);

                ResultSet result = ExcuteCommand(0, action, data, hashstr);
                if (result.Success == "0")
                {
                    return GetErrMessage(result.Code, result.Message);
                }
                else
                    return "OK";
            }
        }

        /// <summary>
        /// Lưu trữ hóa đơn dưới dạng PDF
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static void ShowPdf(byte[] bytes, string file_name)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            string hd = file_name;
            // Double quotes and dots in the name become underscores, and today's date is appended
            // in the current culture's short pattern with slashes turned into dashes. "HD.01"
            // becomes "HD_01 (d-M-yyyy)" under a d/M/yyyy culture.
            hd = hd.Replace('"', '_').Replace( ".", "_");
            hd = hd + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/","-") + ")";
            saveFileDialog1.FileName = hd;
            saveFileDialog1.Filter = "PDF|*.pdf";
            saveFileDialog1.Title = "Save a file";
            // ValidateNames is true on a new SaveFileDialog, so the suggested name is cleared only
            // when validation has been turned off.
            if (!saveFileDialog1.ValidateNames)
            {
                saveFileDialog1.FileName = "";
            }
            // SaveFileDialog.ShowDialog needs a thread in the single-threaded apartment. On
            // cancel, the bytes are discarded and no file is written.
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                {
                    File.WriteAllBytes(saveFileDialog1.FileName, bytes);

                    if (File.Exists(saveFileDialog1.FileName))
                    {
                        // The saved PDF is opened with whatever program the system has registered
                        // for the file type.
                        System.Diagnostics.Process.Start(saveFileDialog1.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Hàm import danh sách hóa đơn
        /// </summary>
        /// <returns></returns>
        public static DataSet EIDownloadListInv()
        {
            return null;
        }

        /// <summary>
        /// Hàm update thông tin chứng từ theo danh sách truyển vào
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DataSet EIGetListInv(DataTable data)
        {
            // Asks the portal, one record at a time, for the state of each row in data (stt_rec,
            // ngay_ct). It fills table 1 with status, form, serial and number, and stores any
            // search key and signature returned. One network key serves all the records.
            DataSet ret = new DataSet();
            ret = InvoiceFunc.DataResStruct(ret);
            //Cau hinh tai khoan
            String network_key = GetNetworkKey();
            if (network_key == "" || network_key.StartsWith("ERR"))
            {
                DataRow dr = ret.Tables[0].NewRow();
                dr["error_code"] = -1;
                dr["mess_text"] = "(HDDT) - " + (StartupBase.M_LAN.Equals("V") ? "Vui lòng kiểm tra lại khai báo tài khoản hóa đơn điện tử!" : "Please check your account connect electric invoice!");
                ret.Tables[0].Rows.Add(dr);
                return ret;
            }
            else
            {
                if (!ret.Tables[1].Columns.Contains("keySearch")) ret.Tables[1].Columns.Add("keySearch");
                if (!ret.Tables[1].Columns.Contains("stt_rec")) ret.Tables[1].Columns.Add("stt_rec");
                if (!ret.Tables[1].Columns.Contains("tinh_trang_hddt")) ret.Tables[1].Columns.Add("tinh_trang_hddt");
                if (!ret.Tables[1].Columns.Contains("mau_hddt")) ret.Tables[1].Columns.Add("mau_hddt");
                if (!ret.Tables[1].Columns.Contains("so_seri_hddt")) ret.Tables[1].Columns.Add("so_seri_hddt");
                if (!ret.Tables[1].Columns.Contains("so_ct_hddt")) ret.Tables[1].Columns.Add("so_ct_hddt");
                foreach (DataRow r in data.Rows)
                {
                    // Ids are padded on the left with dots to 13 characters, the same form
                    // DataMapping gives to master keys. "A01" gets ten dots in front; ids of 13 or
                    // more characters are unchanged.
                    String stt_rec = r["stt_rec"].ToString().PadLeft(13, '.');
                    // The cast needs ngay_ct to hold a DateTime, so a DBNull or text value throws.
                    // The result is six digits: the year, then the month padded to two digits.
                    String yearmonth = ((DateTime)(r["ngay_ct"])).ToString("yyyyMM");
                    //Tra ve du lieu so sanh ky hieu
                    String json_data = JSon.ToJSon(new JsonInvItem(stt_rec, yearmonth));
                    String hashstr = CryptoDES.GetHashCode(json_data);
                    String data_publish = Crypto.AESEncrypt(json_data, network_key);
                    // Type_HD is not defaulted here. A null value falls to the default case of the
                    // string switch and uses the invoice code 370; issue slips use 379.
                    int action = 370;
                    switch (EInvoice.Type_HD)
                    {
                        case "INVOICES":
                            action = 370;
                            break;
                        case "ISSUE":
                            action = 379;
                            break;
                        default:
                            action = 370;
                            break;
                    }

                    ResultSet result1 = ExcuteCommand(0, action, data_publish, hashstr);
                    if (result1.Success == "0")
                    {
                        // Code 888 is not treated as an error. The record gets status "0" with
                        // blank numbers and the loop moves to the next record.
                        if (result1.Code == "888")
                        {
                            DataRow dr2 = ret.Tables[1].NewRow();
                            dr2["stt_rec"] = stt_rec.TrimStart('.');
                            dr2["tinh_trang_hddt"] = "0";
                            dr2["mau_hddt"] = "";
                            dr2["so_seri_hddt"] = "";
                            dr2["so_ct_hddt"] = "";
                            ret.Tables[1].Rows.Add(dr2);

                            continue;
                        }
                        else
                        {

                            // Any other failure stops the loop. Its error row is returned,
                            // together with the result rows already added for the records before
                            // it.
                            DataRow dr = ret.Tables[0].NewRow();
                            dr["error_code"] = result1.Code;
                            dr["mess_text"] = GetErrMessage(result1.Code, result1.Message);
                            ret.Tables[0].Rows.Add(dr);
                            return ret;
                        }
                    }

                    MessageData msg1 = result1.ReadData();
                    //Thanh dorsarel thi kiem tra
                    DataRow dr1 = ret.Tables[1].NewRow();

                    // Only the first row of the reply's data table is read for each record.
                    DataRow dta = msg1.data.Rows[0];
                    dr1["stt_rec"] = stt_rec.TrimStart('.');
                    dr1["tinh_trang_hddt"] = dta["typeVoucher"];
                    dr1["mau_hddt"] = dta["pattern"];
                    dr1["so_seri_hddt"] = dta["serial"];
                    dr1["so_ct_hddt"] = dta["invoiceNo"];
                    ret.Tables[1].Rows.Add(dr1);

                    String keysearch = dta["keySearch"].ToString();
                    //Cap nhat khoa sau khi mo hinh chung thu dien tu
                    if (keysearch != "")
                        InsertKeySearch(stt_rec, keysearch, dta["signValue"].ToString());
                }

                return ret;
            }
        }

        /// <summary>
        /// Adds the portal call to the log between timestamps when a log session is open. Any
        /// exception is turned into a ResultSet with Success "0", Code "-1" and the exception
        /// message, so callers only ever test Success.
        /// </summary>
        private static ResultSet ExcuteCommand(int action, int method, string data, string hash)
        {
            string response = "";
            try
            {
                WriteLog("\nTruyền lên portal: {0:hh\\:mm\\:ss}");
                response = FastProxy.ExcuteCommand(action, method, EInfo.username, EInfo.Unit, data, hash, EInfo.urlPortalService);
                WriteLog("\t Kết thúc: {0:hh\\:mm\\:ss}");
            }
            catch (Exception ex)
            {
                ResultSet error = new ResultSet();
                error.Add("Success", "0");
                error.Add("Code", "-1");
                error.Add("Message", ex.Message);
                return error;
            }
            // A normal reply is parsed by JSon.ToResultSet; the text is not checked for JSON
            // first, as ExcuteDownload checks it.
            return JSon.ToResultSet(response);
        }

        /// <summary>
        /// Reads the reply in three ways. Empty text becomes a "not found" ResultSet with code 0.
        /// Text starting with "{" is parsed as an error ResultSet. Anything else is decoded from
        /// Base64 into file bytes, and Convert throws FormatException on text that is not Base64.
        /// </summary>
        public static object ExcuteDownload(int action, int method, string data, string hash, string username, string unit, string urlportal)
        {
            // Unlike ExcuteCommand, there is no try block here, so an exception from the proxy
            // reaches the caller.
            string response = FastProxy.ExcuteCommand(action, method, username, unit, data, hash, urlportal);
            if (response == "")
            {
                ResultSet result = new ResultSet();
                result.Add("Success", "0");
                result.Add("Code", "0");
                result.Add("Message", "Không tìm thấy hóa đơn!");
                return result;
            }
            else if (response.StartsWith("{"))
            {
                ResultSet result = JSon.ToResultSet(response);
                return result;
            }
            else
            {
                byte[] bytes = Convert.FromBase64String(response);
                return bytes;
            }
        }

        public static object ExcuteDownload(int action, int method, string data, string hash)
        {
            // Fills in the account name, unit and portal address from EInfo.
            return ExcuteDownload(action, method, data, hash, EInfo.username, EInfo.Unit, EInfo.urlPortalService);
        }

        private static string GetNetworkKey()
        {
            // The login uses the EInfo credentials on every call; no key is kept between
            // operations.
            string username = EInfo.username;
            string password = EInfo.password;
            string network_key = FastProxy.getNetworkKey(username, password, EInfo.urlPortalService);
            return network_key;
        }

        private static DataSet DataMapping(DataSet ds)
        {
            // Templates are looked up under the folder of the assembly that contains StartupBase,
            // not under the working directory.
            string path = Path.GetDirectoryName(typeof(StartupBase).Assembly.Location);
            string template = "";
            if (string.IsNullOrEmpty(EInvoice.Type_HD)) EInvoice.Type_HD = "INVOICES";
            if (EInvoice.Type_HD.Equals("INVOICES"))
                template = StartupBase.SysObj.GetSysVar("M_TEMPLATE_FEV").ToString().Trim();
            else
                template = StartupBase.SysObj.GetSysVar("M_TEMPLATE_ISSUE").ToString().Trim();
            // Issue slips switch to a _TT68 template when option M_TT_AD_HDDT is "2": the text up
            // to the first dot is kept, so "Issue.xml" becomes "Issue_TT68.xml".
            if (!EInvoice.Type_HD.Equals("INVOICES"))
            {
                if (StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                    template = string.Format("{0}_TT68.xml", template.Split(new char[] { '.' })[0]);
            }
            if (template == "") template = "Invoices.xml";
            // The final path is <assembly folder>\Template\Invoice\FAST\<template>, with
            // "Invoices.xml" when the system variable is blank.
            path = Path.Combine(path, Path.Combine("Template\\Invoice\\FAST", template));

            //Doc file mau anh xa cot
            DataSet dsTemplate = new DataSet();
            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTDs prohibited and no resolver, a template containing a DTD makes XmlReader
            // throw, and no external resource is loaded while reading.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                dsTemplate.ReadXml(reader);
            }
            // The first row of the template's Master and Detail tables maps each template column,
            // the portal field, to the name of a source column held as its value.
            DataTable master = dsTemplate.Tables["Master"];
            DataTable detail = dsTemplate.Tables["Detail"];
            // A Key column mapped to source "key" is added to the detail template, so the input
            // detail's key column is always carried over under the name Key.
            if (!detail.Columns.Contains("Key")) detail.Columns.Add("Key", typeof(string));
            detail.Rows[0]["Key"] = "key";
            detail.AcceptChanges();
            DataRow masterMap = master.Rows[0];
            DataRow detailMap = detail.Rows[0];

            // Source names that the input lacks are dropped. If the template maps Buyer to ten_kh
            // and the input has ten_kh, that column is copied and then renamed Buyer. Portal
            // fields without a matching source are simply absent.
            string[] columns = masterMap.ItemArray.Select(x => x.ToString()).Where(x => ds.Tables["Master"].Columns.Contains(x)).ToArray();
            // ToTable with distinct false copies every row, keeping only the selected columns in
            // the order the template lists them.
            DataTable dtMaster = ds.Tables["Master"].DefaultView.ToTable(false, columns);
            dtMaster.TableName = "master";
            string source = "";
            foreach (DataColumn col in master.Columns)
            {
                source = masterMap[col.ColumnName].ToString();
                if (dtMaster.Columns.Contains(source))
                    dtMaster.Columns[source].ColumnName = col.ColumnName;
            }

            columns = detailMap.ItemArray.Select(x => x.ToString()).Where(x => ds.Tables["Detail"].Columns.Contains(x)).ToArray();
            DataTable dtDetail = ds.Tables["Detail"].DefaultView.ToTable(false, columns);
            dtDetail.TableName = "detail";
            foreach (DataColumn col in detail.Columns)
            {
                source = detailMap[col.ColumnName].ToString();
                if (dtDetail.Columns.Contains(source))
                    dtDetail.Columns[source].ColumnName = col.ColumnName;
            }

            // IsPromotion is rebuilt as an int column by copying into a temporary column, dropping
            // the original and renaming. Its values must convert to int, and the column moves to
            // the last position.
            if (dtDetail.Columns.Contains("IsPromotion"))
            {
                dtDetail.Columns.Add("kmtmp1111111111111111111", typeof(int));
                foreach (DataRow dr in dtDetail.Rows)
                    dr["kmtmp1111111111111111111"] = dr["IsPromotion"];
                dtDetail.Columns.Remove("IsPromotion");
                dtDetail.Columns["kmtmp1111111111111111111"].ColumnName = "IsPromotion";
            }

            // Master keys are padded on the left with dots to 13 characters. The template must map
            // some source column to Key, or this line throws.
            foreach (DataRow dr in dtMaster.Rows)
                dr["Key"] = dr["Key"].ToString().PadLeft(13, '.');

            // The mapped set always holds three tables in this order: the copied option table,
            // master, then detail. JSon.ToJSon serializes them as they are.
            DataSet ret = new DataSet();
            ret.Tables.Add(ds.Tables["option"].Copy());
            ret.Tables.Add(dtMaster);
            ret.Tables.Add(dtDetail);
            return ret;
        }

        public static void InsertKeySearch(string stt_rec, string keysearch, string signvalue)
        {
            // Stored ids never carry the padding, so "..........A01" is saved as "A01". The stored
            // procedure receives the search key, which may be empty, and the signature.
            stt_rec = stt_rec.TrimStart(new char[] { '.' });
            SqlCommand sqlCommand = new SqlCommand("EXEC hddt_dmisk_InsertOrUpdate @stt_rec, @keysearch, @signvalue, @user_id");
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            sqlCommand.Parameters.Add("@keysearch", SqlDbType.NVarChar).Value = keysearch;
            sqlCommand.Parameters.Add("@signvalue", SqlDbType.VarChar).Value = signvalue;
            // The user id is taken from the first row of the logged-in user's info table.
            sqlCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
        }
        public static string GetKeySearch(string stt_rec)
        {
            // The id is matched exactly, with no dot trimming. Callers must pass the unpadded id,
            // as EIDestroy, EIRemail and EIDownloadInv do with stt_rec.
            SqlCommand sqlQuery = new SqlCommand("SELECT keysearch FROM dmisk WHERE stt_rec = @stt_rec");
            sqlQuery.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            object oObject = StartupBase.SysObj.ExcuteScalar(sqlQuery);
            // No row and a NULL column both give "", which callers treat as having no search key.
            if (oObject == null || oObject == DBNull.Value)
                return "";
            else
                return oObject.ToString();
        }

        private static string GetSignValue(DataTable signs, string key)
        {
            // Keys are compared with their leading dots removed, so a padded portal key finds the
            // signature stored under either form.
            foreach (DataRow s in signs.Rows)
                if (s["key"].ToString().TrimStart('.') == key.TrimStart('.'))
                    return s["signValue"].ToString();
            // When no key matches, the first signature is returned. The table must therefore hold
            // at least one row.
            return signs.Rows[0]["signValue"].ToString();
        }
        #endregion


        //Tính mã quản số của hóa đơn

        public static string GetQs(string ma_qs)
        {
            // Resolves the e-invoice book code for a voucher book in three steps. First, a dmqs
            // row flagged from_dmqs = 1 gives its ma_qs_hddt. Otherwise the dmqs_einvoice mapping
            // is used. Otherwise ma_qs is returned unchanged, so an unmapped "QS1" stays "QS1".
            string ret = string.Empty;
            string query = "SELECT * FROM dmqs WHERE ma_qs = @ma_qs AND ISNULL(from_dmqs,0) = 1";
            SqlCommand sqlDmqs = new SqlCommand(query);
            sqlDmqs.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs ?? "";
            DataSet ds = StartupBase.SysObj.ExcuteReader(sqlDmqs);

            if (ds.Tables[0].Rows.Count > 0)
            {
                ret = ds.Tables[0].Rows[0]["ma_qs_hddt"].ToString().Trim();
            }
            else
            {
                SqlCommand sqlQuery = new SqlCommand("SELECT ma_qs_hddt FROM dmqs_einvoice WHERE ma_qs = @ma_qs");
                sqlQuery.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
                DataSet datmqs = StartupBase.SysObj.ExcuteReader(sqlQuery);
                if (datmqs.Tables[0].Rows.Count > 0)
                    ret = datmqs.Tables[0].Rows[0][0].ToString();
                else
                    ret = ma_qs;

                if (ret == null) return "";
            }

            return ret.ToString().Trim();
        }

        // Element 0 is true when the book carries its own form (mau_hd) and serial (so_seri),
        // returned as elements 2 and 3; otherwise element 1 is the e-invoice book code of GetQs.
        public static object[] GetQsEx(string ma_qs)
        {
            // Only books flagged from_dmqs 0 (or null) with a non-blank form qualify here, the
            // opposite flag from the first query in GetQs.
            SqlCommand cmd = new SqlCommand("SELECT mau_hd, so_seri FROM dmqs WHERE ma_qs = @ma_qs AND ISNULL(from_dmqs,0) = 0 AND ISNULL(mau_hd,'') <> ''");
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs ?? "";
            DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0)
                return new object[] { true, "", dt.Rows[0]["mau_hd"].ToString().Trim(), dt.Rows[0]["so_seri"].ToString().Trim() };
            return new object[] { false, GetQs(ma_qs), "", "" };
        }

        public static string GetErrMessage(string code, string msg)
        {
            return GetErrMessage(code, msg, "");
        }

        public static string GetErrMessage(string code, string msg, string stt_rec)
        {
            // Codes are handled in order. 835 gives a key-already-used message in Vietnamese
            // naming stt_rec, whatever the language. 102 gives a replacement-process message
            // naming so_ct_hddt from dsInfo. All other codes are formatted below.
            msg = msg.Trim();
            if (code == "835") return string.Format("Key {0} của hóa đơn đã sử dụng!", stt_rec);
            else if (code == "102") return "(FEI): " + code + " - " + (StartupBase.M_LAN.Equals("V") ? string.Format("Quy trình thay thế của hóa đơn số {0} không hợp lệ!",dsInfo.Tables["Master"].Rows[0]["so_ct_hddt"].ToString().Trim()) : string.Format("The replacement process of invoice number {0} is invalid!",dsInfo.Tables["Master"].Rows[0]["so_ct_hddt"].ToString().Trim()));
            else
            {
                // A local text replaces the portal's message only when the message is blank or the
                // code is 3000. Otherwise the portal's own words are kept.
                if (msg == "" || code.Equals("3000"))
                {
                    string fieldName = "messagetext";
                    if (!StartupBase.M_LAN.Equals("V")) fieldName = "messagetext2";
                    // Only one of two fixed column names is joined into the SQL, messagetext or
                    // messagetext2 by language; the code itself goes in as a parameter.
                    SqlCommand sqlQuery = new SqlCommand("SELECT " + fieldName + " FROM dmferr WHERE code = @code");
                    sqlQuery.Parameters.Add("@code", SqlDbType.VarChar).Value = code;
                    object oMsg = StartupBase.SysObj.ExcuteScalar(sqlQuery);
                    // With no dmferr row, the blank message stays blank, so code "5" with an empty
                    // message gives "(FEI): 5 - ".
                    if (oMsg != null)
                    {
                        msg = oMsg.ToString().Trim();
                    }
                }
                string msg1 = "(FEI): " + code + " - " + msg;
                return msg1;
            }
        }
    }
}
