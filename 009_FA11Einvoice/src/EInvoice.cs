/*
 * Routes electronic-invoice operations (customer update, publish, adjust, cancel, convert,
 * download, list and lookup) to a partner handler chosen by the integer Partner code, and returns
 * either a result DataSet or a result string. Each public method follows the same order: build the
 * result structure with InvoiceFunc.DataResStruct, check and decrypt the passwords with a
 * CheckPass overload, stop early if that added an error row, then switch on Partner inside a try
 * whose catch turns any exception into a -10 error row or message. Errors go in table 0 as
 * error_code and mess_text. Successes go in table 1 as key and xml_inv. The static Type_HD is
 * written by several entry points and read later by CheckDup, so the order of calls affects which
 * invoice type the duplicate check uses.
 */
using EvreDex.EInvoice.Util;
using FastEInvoiceService;
using FastEInvoiceFunc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalroTra;
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;

namespace FA11Einvoice
{
    public class EInvoice
    {
        /// <summary>
        /// Invoice-type code shared by every caller in the process. The last method that assigns it
        /// wins, and CheckDup reads whatever value is current when it runs.
        /// </summary>
        public static string Type_HD = "";

        /// <summary>
        /// Pushes customer data to the partner. Only partner 1 without a token makes a remote call
        /// here. Partner 3 and partner 5 replace the whole result with their handler's DataSet.
        /// Partner 2 and the partner 1 token path report "OK" without contacting anything. Partner
        /// 4, partner 6 and unknown codes return the empty result structure.
        /// </summary>
        public static DataSet EIUpdateCustomer(int Partner, string proxyServer, string url1, string url2, string url3, string Account, string ACpass, string username, string pass, DataSet data, int convertType, string language, bool IsToken, string urlFastService, string CustomerID, string networkKey)
        {
            DataSet _dsResult = new DataSet();
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            var xmlValue = string.Empty;
            // Partner 4 skips password handling. Partner 1 without a token uses the networkKey
            // overload, which only checks that the values decrypt and leaves ACpass and pass
            // encrypted for the remote service. Every other partner gets the ref overload, which
            // replaces both with their decrypted text.
            if (!Partner.Equals(4))
                if(Partner.Equals(1) && !IsToken)
                    _dsResult = CheckPass(_dsResult, ACpass, pass, networkKey);
                else
                    _dsResult = CheckPass(_dsResult, ref ACpass, ref pass);
            // Any error row added by CheckPass ends the call before a partner is contacted.
            if (_dsResult.Tables[0].Rows.Count > 0)                
                return _dsResult;
            try
            {
                switch (Partner)
                {
                    case 1://VNPT
                        // With a token, nothing is sent, and a single "OK" row with key 0 is
                        // recorded as success.
                        if (IsToken)
                        {
                            DataRow _drow = _dsResult.Tables[1].NewRow();
                            _drow["key"] = 0;
                            _drow["xml_inv"] = "OK";
                            _dsResult.Tables[1].Rows.Add(_drow);
                        }
                        else
                        {
                            string strResult = string.Empty;
                            try {
                                // The reply is a colon-separated string. A failure here is
                                // recorded as an error row, and strResult stays empty.
                                strResult = (string)FastEInvoiceService.FastEInvoiceCall.EIUpdateCustomer(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, url1, data, convertType, language, "");
                            }
                            catch (Exception ex)
                            {
                                DataRow _drow = _dsResult.Tables[0].NewRow();
                                _drow["error_code"] = -10;
                                _drow["mess_text"] = ex.Message;
                                _dsResult.Tables[0].Rows.Add(_drow);
                            }
                            // Success is decided by the first colon-separated segment, compared in
                            // upper case. For a reply "ok:done" the segment is "OK", so a success
                            // row is added. Otherwise the third segment becomes the message: for
                            // "ERR:5:Not found" mess_text is "Not found".
                            if(strResult.Split(new string[] { ":" }, StringSplitOptions.None)[0].ToUpper().Equals("OK"))
                            {
                                DataRow _drow = _dsResult.Tables[1].NewRow();
                                _drow["key"] = 0;
                                _drow["xml_inv"] = "OK";
                                _dsResult.Tables[1].Rows.Add(_drow);
                            }
                            else
                            {
                                DataRow _drow = _dsResult.Tables[0].NewRow();
                                _drow["error_code"] = -10;
                                _drow["mess_text"] = strResult.Split(new string[] { ":" }, StringSplitOptions.None)[2];
                                _dsResult.Tables[0].Rows.Add(_drow);
                            }
                        }
                            
                        break;
                    // Partner 2 records success without any call.
                    case 2://ThaiSon
                        {
                            DataRow _drow = _dsResult.Tables[1].NewRow();
                            _drow["key"] = 0;
                            _drow["xml_inv"] = "OK";
                            _dsResult.Tables[1].Rows.Add(_drow);
                        }
                        break;
                    case 3://Minvoice
                        _dsResult = MInvoice.UpdateCustomer(proxyServer, url1, Account, ACpass, data.Tables[0]);
                        break;
                    // The handler's return value is not used, so the caller gets the empty result
                    // structure.
                    case 4://FPT
                        FInvoice.EIUpdateCustomer();
                        break;
                    case 5://Minvoice2
                        _dsResult = MInvoice2.UpdateCustomer(proxyServer, url1, Account, ACpass, data.Tables[0]);
                        break;
                    case 6://ĐDAP
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any partner branch become one -10 row carrying the exception
                // message, so callers only ever see the DataSet and not a thrown error.
                DataRow _drow = _dsResult.Tables[0].NewRow();
                _drow["error_code"] = -10;
                _drow["mess_text"] = ex.Message;
                _dsResult.Tables[0].Rows.Add(_drow);
            }
            return _dsResult;
        }
        /// <summary>
        /// Publishes the invoice held in the first row of data's first table. Both the invoice type
        /// and the record key ("stt_rec") come from that row's context. Partner 1 without a token
        /// first checks for a duplicate key and only calls the remote service when none is found.
        /// The other partners publish generated XML directly or send the DataSet to the partner 4
        /// handler.
        /// </summary>
        public static DataSet EIImportAndPublish(int Partner, string proxyServer, string url, string url2, string url3, string Account, string ACpass, string username, string pass, string pattern, string serial,
           X509Certificate2 chung_thuc, DataSet data, int type, int convert, bool IsToken, string urlFastService, string CustomerID, string networkKey, string language, string _type_hd)
        {
            DataSet _dsResult = new DataSet();
            // The invoice type is stored in the shared static before anything else, so CheckDup
            // below sees it. An empty or null value falls back to "INVOICES".
            Type_HD = _type_hd;
            if(string.IsNullOrEmpty(Type_HD)) //Loại hóa đơn mặc định = INVOICES
                Type_HD = "INVOICES";
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            var xmlValue = string.Empty;
            // This runs outside the try, so data with no rows, or without an "stt_rec" column,
            // throws to the caller instead of producing an error row. The key is used untrimmed
            // here.
            var key = data.Tables[0].Rows[0]["stt_rec"].ToString();
            if (!Partner.Equals(4))
                if (Partner.Equals(1) && !IsToken)
                    _dsResult = CheckPass(_dsResult, ACpass, pass, networkKey);
                else
                    _dsResult = CheckPass(_dsResult, ref ACpass, ref pass);
            if (_dsResult.Tables[0].Rows.Count > 0)                
                return _dsResult;
            // When the source row has an invoice-number column, it is blanked on the caller's own
            // DataSet before XML generation and the partner call.
            if (data.Tables[0].Columns.Contains("so_ct_hddt")) data.Tables[0].Rows[0]["so_ct_hddt"] = string.Empty;
            // Partners 2 and 6 also receive the account and its decrypted password through static
            // fields of their handler classes, set before each call.
            switch (Partner)
            {
                case 2://ThaiSon
                    ThaiSon.Password = ACpass;
                    ThaiSon.UserName = Account;
                    break;
                case 6://ĐÁ
                    ThaiSon2.Password = ACpass;
                    ThaiSon2.UserName = Account;
                    break;
            }
            try
            {
                // No XML is generated for partner 4 or for partner 1 without a token, because
                // those paths send the DataSet itself. xmlValue then stays empty. The condition
                // groups as Partner == 4 || (Partner == 1 && !IsToken).
                if (Partner == 4 || Partner == 1 && IsToken == false) { }
                else xmlValue = InvoiceFunc.GenerateInvoicesXML(Partner, data, true, type, _type_hd);

                switch (Partner)
                {
                    case 1://VNPT
                        if (IsToken)
                            _dsResult = VNPT.PublishInvWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, serial, chung_thuc, xmlValue, key, type, convert);
                        else
                        {
                            // Looks up the key on the partner portal at url3. Error rows from the
                            // lookup are returned as they are, and any row in table 1 means an
                            // invoice with this key already exists.
                            DataSet _dsAPI = CheckDup(Partner, Account, ACpass, username, pass, key, proxyServer, url3, pattern, serial);
                            if (_dsAPI.Tables[0].Rows.Count > 0)
                                _dsResult = _dsAPI;
                            else
                            {
                                // A found invoice becomes a -10 error naming the key, so the same
                                // record is never published twice.
                                if (_dsAPI.Tables[1].Rows.Count > 0)
                                {
                                    DataRow _dr1 = _dsResult.Tables[0].NewRow();
                                    _dr1["error_code"] = -10;
                                    _dr1["mess_text"] = "Key " + key + " của hóa đơn đã sử dụng!";
                                    _dsResult.Tables[0].Rows.Add(_dr1);
                                }
                                else
                                {
                                    // Receives the still-encrypted passwords, since the networkKey
                                    // CheckPass overload leaves them unchanged.
                                    _dsResult = FastEInvoiceService.FastEInvoiceCall.EIImportAndPublish(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, username, pass, url, data, pattern, serial, convert, language, "");
                                }
                            }
                        }
                        break;
                    case 2://ThaiSon
                        _dsResult = ThaiSon.XuatHoaDonDienTu(url, Account, ACpass, xmlValue, key);
                        break;
                    case 3://Minvoice
                        _dsResult = MInvoice.AddIssuingInvoices(proxyServer, url, Account, ACpass, xmlValue, username, pass, string.Empty, pattern, serial, key);
                        break;
                    case 4://FPT
                        // With a token the selected certificate is passed for signing. Otherwise
                        // the handler's HSM variant is used.
                        if (IsToken)
                            _dsResult = FInvoice.EIImportAndPublish(data, chung_thuc);
                        else
                            _dsResult = FInvoice.EIImportAndPublishHsm(data);
                        break;
                    case 5://Minvoice2
                        _dsResult = MInvoice2.CreateInvoice(proxyServer, url, xmlValue, Account, ACpass, pattern, serial, key);
                        break;
                    case 6://ĐAP
                        _dsResult = ThaiSon2.XuatHoaDonDienTu(url, Account, ACpass, xmlValue, key);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow _drow = _dsResult.Tables[0].NewRow();
                _drow["error_code"] = -10;
                _drow["mess_text"] = ex.Message;
                _dsResult.Tables[0].Rows.Add(_drow);
            }
            // Runs after success or failure alike, with the generated XML, which is empty when
            // generation was skipped or threw.
            InvoiceFunc.GetXml(xmlValue, ref _dsResult);
            return _dsResult;
        }
        /// <summary>
        /// Only partner 4 produces output. Every other code returns an empty string. A password
        /// error or an exception returns its message text in place of a result, so the string alone
        /// carries both outcomes.
        /// </summary>
        public static string EIConvertInv(int Partner, string proxyServer, string url1, string url2, string url3, DataSet ds, string Account, string ACpass, string userName, string userPass,
            string file_name, string ma_hd, string _type_hd)
        {
            string resultstring = string.Empty;
            Type_HD = _type_hd;
            DataSet _dsResult = new DataSet();
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            // Every partner except 4 uses the ref overload here, including partner 1, because
            // there is no token or network-key path in this method.
            if (!Partner.Equals(4))
            {
                _dsResult = CheckPass(_dsResult, ref ACpass, ref userPass);
            }
            // Only the first error row's message is returned.
            if (_dsResult.Tables[0].Rows.Count > 0)
                return _dsResult.Tables[0].Rows[0]["mess_text"].ToString().Trim();
            try
            {
                switch (Partner)
                {
                    case 1://VNPT
                        break;
                    case 2://ThaiSon
                        break;
                    case 3://Minvoice
                        break;
                    case 4://FPT
                        resultstring = FInvoice.EIConvertInv(ds, file_name);
                        break;
                    case 6://ĐÁ
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                resultstring = ex.Message.Trim();
            }
            return resultstring;
        }
        /// <summary>
        /// Sends an adjustment for the invoice in the first row of data. It follows the same
        /// sequence as EIImportAndPublish. It does not set Type_HD, so the duplicate check on the
        /// partner 1 non-token path uses the type left by the most recent call that set it.
        /// </summary>
        public static DataSet EIAdjustment(int Partner, string proxyServer, string url, string url2, string url3, string Account, string ACpass, string username, string pass, string pattern, string serial, string invNo,
            X509Certificate2 chung_thuc, DataSet data, int type, int convert, bool IsToken, string urlFastService, string CustomerID, string networkKey, string language, string fkey)
        {
            DataSet _dsResult = new DataSet();
            var xmlValue = string.Empty;
            // Unlike the publish path, the key is trimmed here. Like there, a missing row throws
            // before the try.
            var key = data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            if (!Partner.Equals(4))
                if (Partner.Equals(1) && !IsToken)
                    _dsResult = CheckPass(_dsResult, ACpass, pass, networkKey);
                else
                    _dsResult = CheckPass(_dsResult, ref ACpass, ref pass);
            if (_dsResult.Tables[0].Rows.Count > 0)                
                return _dsResult;
            switch (Partner)
            {
                case 2://ThaiSon
                    ThaiSon.Password = ACpass;
                    ThaiSon.UserName = Account;
                    break;
                case 6://ĐÁ
                    ThaiSon2.Password = ACpass;
                    ThaiSon2.UserName = Account;
                    break;
            }
            try
            {
                // XML is built with an empty invoice-type argument, not with Type_HD.
                if (Partner == 4 || Partner == 1 && IsToken == false) { }
                else xmlValue = InvoiceFunc.GenerateInvoicesXML(Partner, data, true, type, "");

                switch (Partner)
                {
                    case 1://VNPT
                        if (IsToken)
                            _dsResult = VNPT.AdjustReplaceInvWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, serial, invNo, chung_thuc, xmlValue, type, convert, key);
                        else
                        {
                            // The duplicate check is made with the adjustment's own key. Finding
                            // an invoice with that key blocks the adjustment with the same "key
                            // already used" error.
                            DataSet _dsAPI = CheckDup(Partner, Account, ACpass, username, pass, key, proxyServer, url3, pattern, serial);
                            if (_dsAPI.Tables[0].Rows.Count > 0)
                                _dsResult = _dsAPI;
                            else
                            {
                                if (_dsAPI.Tables[1].Rows.Count > 0)
                                {
                                    DataRow _dr1 = _dsResult.Tables[0].NewRow();
                                    _dr1["error_code"] = -10;
                                    _dr1["mess_text"] = "Key " + key + " của hóa đơn đã sử dụng!";
                                    _dsResult.Tables[0].Rows.Add(_dr1);
                                }
                                else
                                {
                                    // The remote adjustment targets url2 and identifies the
                                    // original invoice by fkey, while url is only used by the
                                    // other partners.
                                    _dsResult = FastEInvoiceService.FastEInvoiceCall.EIAdjustment(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, username, pass, url2, data, fkey, pattern, serial, convert, language, "");
                                }
                            }
                        }
                        break;
                    case 2://ThaiSon
                        _dsResult = ThaiSon.DieuChinhHoaDon(url, Account, ACpass, xmlValue, key);
                        break;
                    case 3://Minvoice
                        _dsResult = MInvoice.UpdateIssuingInvoices(proxyServer, url, Account, ACpass, xmlValue, username, pass, string.Empty, type, pattern, serial, invNo, key);
                        break;
                    case 4://FPT
                        if (IsToken)
                            _dsResult = FInvoice.EIAdjustment(data, chung_thuc);
                        else
                            _dsResult = FInvoice.EIAdjustmentHsm(data);
                        break;
                    case 5://Minvoice2
                        _dsResult = MInvoice2.AdjustInvoice(proxyServer, url, xmlValue, Account, ACpass, pattern, serial, invNo, type, key);
                        break;
                    case 6://ĐÁ
                        _dsResult = ThaiSon2.DieuChinhHoaDon(url, Account, ACpass, xmlValue, key);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow _drow = _dsResult.Tables[0].NewRow();
                _drow["error_code"] = -10;
                _drow["mess_text"] = ex.Message;
                _dsResult.Tables[0].Rows.Add(_drow);
            }
            InvoiceFunc.GetXml(xmlValue, ref _dsResult);
            return _dsResult;
        }
        /// <summary>
        /// Cancels an invoice. Partner 1 without a token sends only fkey to the remote service at
        /// url2 and turns its text reply into a success or error row. Partner 4 cancels by fkey
        /// alone. The other partners send generated XML or the DataSet. Unlike publish and adjust,
        /// this method does not hand the XML to InvoiceFunc.GetXml.
        /// </summary>
        public static DataSet EIDestroy(int Partner, string proxyServer, string url, string url2, string url3, string Account, string ACpass, string username, string pass, DataSet Data, int type, bool IsToken, string urlFastService, string CustomerID, string networkKey, string language, string fkey, string _type_hd)
        {
            DataSet _dsResult = new DataSet();
            Type_HD = _type_hd;
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            if (!Partner.Equals(4))
                if (Partner.Equals(1) && !IsToken)
                    _dsResult = CheckPass(_dsResult, ACpass, pass, networkKey);
                else
                    _dsResult = CheckPass(_dsResult, ref ACpass, ref pass);
            if (_dsResult.Tables[0].Rows.Count > 0)                
                return _dsResult;
            switch (Partner)
            {
                case 2://ThaiSon
                    ThaiSon.Password = ACpass;
                    ThaiSon.UserName = Account;
                    break;
                case 6://ĐÁ
                    ThaiSon2.Password = ACpass;
                    ThaiSon2.UserName = Account;
                    break;
            }
            var xmlValue = string.Empty;
            // Read after the credential check, so a password error returns before this row access.
            // The read is still outside the try, so an empty table throws to the caller.
            var key = Data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            try
            {
                if (Partner == 4 || Partner == 1 && IsToken == false) { }
                else xmlValue = InvoiceFunc.GenerateInvoicesXML(Partner, Data, true, type, "");
                switch (Partner)
                {
                    case 1://VNPT
                        if (IsToken)
                            _dsResult = VNPT.CancelInvoiceWithToken(proxyServer, url, Account, ACpass, username, pass, Data);
                        else
                        {
                            var _strResult = FastEInvoiceService.FastEInvoiceCall.EIDestroy(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, username, pass, url2, fkey, language);
                            // A reply counts as a successful cancel only when the text before the
                            // first colon is "OK", in any case.
                            if (_strResult.Split(new string[] { ":" }, StringSplitOptions.None)[0].Trim().ToUpper().Equals("OK"))
                            {
                                DataRow _dr1 = _dsResult.Tables[1].NewRow();
                                _dr1["key"] = 0;
                                _dr1["xml_inv"] = "OK";
                                _dsResult.Tables[1].Rows.Add(_dr1);
                            }
                            else
                            {
                                DataRow _dr1 = _dsResult.Tables[0].NewRow();
                                _dr1["error_code"] = -10;
                                _dr1["mess_text"] = _strResult.Trim();
                                _dsResult.Tables[0].Rows.Add(_dr1);
                            }
                        }
                        break;
                    case 2://ThaiSon
                        _dsResult = ThaiSon.HuyHoaDon(url, Account, ACpass, xmlValue, key);
                        break;
                    case 3://Minvoice
                        _dsResult = MInvoice.DeleteInvoices(proxyServer, url, Account, ACpass, username, pass, Data);
                        break;
                    case 4://FPT
                        _dsResult = FInvoice.EIDestroy(fkey);
                        break;
                    case 5://Minvoice2
                        // Pattern and serial come from the first row's "mau_hddt" and
                        // "so_seri_hddt" columns, so Data must carry both for this partner.
                        var pattern = string.Empty;
                        var serial = string.Empty;
                        var invNo = string.Empty;
                        pattern = Data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
                        serial = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                        _dsResult = MInvoice2.CancelInvoice(proxyServer, url, Data, Account, ACpass, pattern, serial, key);
                        break;
                    case 6://ĐÁ
                        _dsResult = ThaiSon2.HuyHoaDon(url, Account, ACpass, xmlValue, key);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow _drow = _dsResult.Tables[0].NewRow();
                _drow["error_code"] = -10;
                _drow["mess_text"] = ex.Message;
                _dsResult.Tables[0].Rows.Add(_drow);
            }
            return _dsResult;
        }
        /// <summary>
        /// Returns the handler's download result as a string. Partner 5 is not handled, so for code
        /// 5 the result is empty. Password errors and exceptions come back as their message text.
        /// </summary>
        public static string EIDownloadInv(int Partner, string proxyServer, string url1, string url2, string url3, string fkey, string Account, string ACpass, string userName, string userPass, string file_name, string ma_hd, string convertname, string _type_hd)
        {
            string resultstring = string.Empty;
            Type_HD = _type_hd;
            DataSet _dsResult = new DataSet();
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            if (!Partner.Equals(4))
            {
                _dsResult = CheckPass(_dsResult, ref ACpass, ref userPass);
            }
            if (_dsResult.Tables[0].Rows.Count > 0)
                return _dsResult.Tables[0].Rows[0]["mess_text"].ToString().Trim();
            try
            {
                switch (Partner)
                {
                    case 1://VNPT
                        // Partner 1 downloads from url3 using fkey, while partners 2, 3 and 6 use
                        // url1.
                        resultstring = VNPT.DownloadInvPDFFkeyNoPay(proxyServer, url3, fkey, Account, ACpass, file_name);
                        break;
                    case 2://ThaiSon
                        resultstring = ThaiSon.DownHoaDon(url1, ma_hd);
                        break;
                    case 3://Minvoice
                        resultstring = MInvoice.DownloadInvoices(proxyServer, url1, Account, ACpass, fkey, userName, userPass, file_name);
                        break;
                    case 4://FPT
                        resultstring = FInvoice.EIDownloadInv(fkey, file_name, convertname);
                        break;
                    case 6://ĐÁ
                        // This variant has no DataSet to pass, so the handler receives null.
                        resultstring = ThaiSon2.DownHoaDon(url1, ma_hd, null);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                resultstring = ex.Message.Trim();
            }
            return resultstring;
        }
        /// <summary>
        /// Same dispatch as EIDownloadInv, with two differences: partner 5 is supported by reading
        /// identifiers from Data, and partner 6 receives Data instead of null.
        /// </summary>
        public static string EIDownloadInv2(int Partner, string proxyServer, string url1, string url2, string url3, string fkey, string Account, string ACpass, string userName, string userPass, string file_name, string ma_hd, string convertname, string _type_hd, DataSet Data)
        {
            string resultstring = string.Empty;
            Type_HD = _type_hd;
            DataSet _dsResult = new DataSet();
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            if (!Partner.Equals(4))
            {
                _dsResult = CheckPass(_dsResult, ref ACpass, ref userPass);
            }
            if (_dsResult.Tables[0].Rows.Count > 0)
                return _dsResult.Tables[0].Rows[0]["mess_text"].ToString().Trim();
            try
            {
                switch (Partner)
                {
                    case 1://VNPT
                        resultstring = VNPT.DownloadInvPDFFkeyNoPay(proxyServer, url3, fkey, Account, ACpass, file_name);
                        break;
                    case 2://ThaiSon
                        resultstring = ThaiSon.DownHoaDon(url1, ma_hd);
                        break;
                    case 3://Minvoice
                        resultstring = MInvoice.DownloadInvoices(proxyServer, url1, Account, ACpass, fkey, userName, userPass, file_name);
                        break;
                    case 4://FPT
                        resultstring = FInvoice.EIDownloadInv(fkey, file_name, convertname);
                        break;
                    // The first row of Data must contain "mau_hddt", "so_seri_hddt", "so_ct_hddt"
                    // and "stt_rec". Each is trimmed before the call.
                    case 5://Minvoice2
                        var _pattern = string.Empty;
                        var _serial = string.Empty;
                        var _invNo = string.Empty;
                        var key = string.Empty;
                        _pattern = Data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
                        _serial = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                        _invNo = Data.Tables[0].Rows[0]["so_ct_hddt"].ToString().Trim();
                        key = Data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
                        resultstring = MInvoice2.DownloadPdfBase64(proxyServer, url1, fkey, Account, ACpass, _pattern, _serial, file_name, _invNo, key);
                        break;
                    case 6://ĐÁ
                        resultstring = ThaiSon2.DownHoaDon(url1, ma_hd, Data);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                resultstring = ex.Message.Trim();
            }
            return resultstring;
        }
        /// <summary>
        /// Downloads several invoices at once. Only partners 1 and 4 return data. Partners 2, 3, 5,
        /// 6 and unknown codes return the empty structure.
        /// </summary>
        public static DataSet EIDownloadListInv(int Partner, string proxyServer, string url1, string url2, string url3, string Listfkey, string Account, string ACpass, string userName, string userPass, string ListInvNo, string ma_hd)
        {
            DataSet _dsReturn = new DataSet();
            _dsReturn = InvoiceFunc.DataResStruct(_dsReturn);
            // Unlike the other entry points, the password check runs for partner 4 too.
            _dsReturn = CheckPass(_dsReturn, ref ACpass, ref userPass);
            if (_dsReturn.Tables[0].Rows.Count > 0)
                return _dsReturn;
            try
            {
                switch (Partner)
                {
                    case 1://VNPT
                        _dsReturn = VNPT.DownloadListInv(proxyServer, url3, Listfkey, Account, ACpass, ListInvNo);
                        break;
                    case 2://ThaiSon
                    // Partners 2 and 6 share this empty case.
                    case 6://ĐÁ
                        break;
                    case 3://Minvoice
                        break;
                    case 4://FPT
                        _dsReturn = FInvoice.EIDownloadListInv();
                        break;
                    case 5://Minvoice2
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow _drow = _dsReturn.Tables[0].NewRow();
                _drow["error_code"] = -10;
                _drow["mess_text"] = ex.Message;
                _dsReturn.Tables[0].Rows.Add(_drow);
            }
            return _dsReturn;
        }
        /// <summary>
        /// Looks up invoices by a list of keys, or by a date range for partners 2 and 6. CheckDup
        /// also calls it, with stt_rec as listFkey and null data. That is fine for partner 1, the
        /// only code CheckDup is reached with, because its branch does not touch data.
        /// </summary>
        public static DataSet EIGetListInv(int Partner, string proxyServer, string url1, string url2, string url3, string Account, string ACpass, string username, string pass, string listFkey, string pattern, string serial, string fromDate, string toDay, DataTable data, string _type_hd)
        {
            DataSet _dsReturn = new DataSet();
            _dsReturn = InvoiceFunc.DataResStruct(_dsReturn);
            Type_HD = _type_hd;
            if(string.IsNullOrEmpty(Type_HD)) //Loại hóa đơn mặc định = INVOICES
                Type_HD = "INVOICES";
            
            if (!Partner.Equals(4))
            {
                _dsReturn = CheckPass(_dsReturn, ref ACpass, ref pass);
            }
            if (_dsReturn.Tables[0].Rows.Count > 0)
                return _dsReturn;
            try
            {
                switch (Partner)
                {
                    case 1://VNPT
                        _dsReturn = VNPT.GetListInvbyFkey(proxyServer, url3, Account, ACpass, listFkey);
                        break;
                    case 2://ThaiSon
                        _dsReturn = ThaiSon.GetListInvbyFkey(url1, fromDate, toDay, Account, ACpass, listFkey);
                        break;
                    case 3://Minvoice
                        _dsReturn = MInvoice.CheckInfoInvoices(proxyServer, url1, listFkey, Account, ACpass, username, pass, string.Empty, pattern, serial);
                        break;
                    case 4://FPT
                        _dsReturn = FInvoice.EIGetListInv(data);
                        break;
                    case 5://Minvoice2
                        // Partner 5 reads the invoice number and key from the first row of the
                        // data table, so data must be non-null with at least one row.
                        _dsReturn = MInvoice2.GetInvoice(proxyServer, url1, Account, ACpass, pattern, serial,data.Rows[0]["so_ct"].ToString().Trim(), data.Rows[0]["stt_rec"].ToString());
                        break;
                    case 6://ĐÁ
                        _dsReturn = ThaiSon2.GetListInvbyFkey(url1, fromDate, toDay, Account, ACpass, listFkey);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow _drow = _dsReturn.Tables[0].NewRow();
                _drow["error_code"] = -10;
                _drow["mess_text"] = ex.Message;
                _dsReturn.Tables[0].Rows.Add(_drow);
            }
            return _dsReturn;
        }
        /// <summary>
        /// Decrypts the service password, then the user password, in place through ref. Empty
        /// strings are left as they are. When InvoiceFunc.Decrypt returns text whose first
        /// colon-separated segment is "ERR", one error row is added and the method returns at once.
        /// A failed service password therefore stops the user password from being processed.
        /// </summary>
        private static DataSet CheckPass(DataSet _dsResult, ref string ACpass, ref string pass)
        {
            if (ACpass != string.Empty)
            {
                ACpass = InvoiceFunc.Decrypt(ACpass);
                // For a decrypt result "ERR:bad data" the first segment is "ERR", so the
                // service-account password error is recorded.
                if (ACpass.Split(':').Count() > 0 && ACpass.Split(':')[0].Equals("ERR"))
                {
                    DataRow _drow = _dsResult.Tables[0].NewRow();
                    _drow["error_code"] = -10;
                    _drow["mess_text"] = "Mật khẩu tài khoản dịch vụ khai báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(_drow);
                    return _dsResult;
                }
            }
            // Reached only when the service password was empty or decrypted without an "ERR"
            // prefix. The user-password message differs so the caller can tell which value failed.
            if (pass != string.Empty)
            {
                pass = InvoiceFunc.Decrypt(pass);
                if (pass.Split(':').Count() > 0 && pass.Split(':')[0].Equals("ERR"))
                {
                    DataRow _drow = _dsResult.Tables[0].NewRow();
                    _drow["error_code"] = -10;
                    _drow["mess_text"] = "Mật khẩu tài khoản người dùng khai báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(_drow);
                    return _dsResult;
                }
            }
            return _dsResult;
        }
        /// <summary>
        /// Validates, without changing anything, that each value can be decrypted by the service
        /// library. Any exception becomes an error row, and the first failure ends the checks. The
        /// order is network key, service password, then user password. The caller keeps the
        /// original encrypted strings because they are passed by value.
        /// </summary>
        private static DataSet CheckPass(DataSet _dsResult, string ACpass, string pass, string networkKey)
        {
            // The network key is only checked when a service password is present. With an empty
            // ACpass, a bad key passes here.
            if (ACpass != string.Empty)
            {
                string msgDecript = string.Empty;
                try {
                    msgDecript = FastEInvoiceService.EInvoiceService.DecryptString(networkKey);
                }
                catch
                {
                    DataRow _drow = _dsResult.Tables[0].NewRow();
                    _drow["error_code"] = -10;
                    _drow["mess_text"] = "Khóa bảo mật báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(_drow);
                    return _dsResult;
                }
            }
            if (ACpass != string.Empty)
            {
                string msgDecript = string.Empty;
                try
                {
                    msgDecript = FastEInvoiceService.EInvoiceService.DecryptString(ACpass);
                }
                catch
                {
                    DataRow _drow = _dsResult.Tables[0].NewRow();
                    _drow["error_code"] = -10;
                    _drow["mess_text"] = "Mật khẩu tài khoản dịch vụ khai báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(_drow);
                    return _dsResult;
                }
            }
            if (pass != string.Empty)
            {
                string msgDecript = string.Empty;
                try
                {
                    msgDecript = FastEInvoiceService.EInvoiceService.DecryptString(pass);
                }
                catch
                {
                    DataRow _drow = _dsResult.Tables[0].NewRow();
                    _drow["error_code"] = -10;
                    _drow["mess_text"] = "Mật khẩu tài khoản người dùng khai báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(_drow);
                    return _dsResult;
                }
            }
            return _dsResult;
        }
        /// <summary>
        /// Lets the user pick one certificate from the current user's personal store through the
        /// standard Windows selection dialog. Returns null when the dialog is closed without a
        /// choice.
        /// </summary>
        public static X509Certificate2 GetCertificate()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection col = store.Certificates;
            X509Certificate2 current = null;
            var cert = string.Empty;
            var message = string.Empty;
            // The dialog title and prompt are Vietnamese when StartupBase.M_LAN is "V", and
            // English for any other value.
            if(StartupBase.M_LAN.Equals("V"))
            {
                cert = "Danh sách chữ ký số";
                message = "Hãy chọn một chứng thư số";
            }    
            else
            {
                cert = "List of digital certificate";
                message = "Please choose a digital certificate";
            }    
            // SingleSelection limits the result to at most one certificate, so the first
            // enumerated item is the choice.
            X509Certificate2Collection scol = X509Certificate2UI.SelectFromCollection(col, cert, message, X509SelectionFlag.SingleSelection);
            if (scol.Count > 0)
            {
                X509Certificate2Enumerator sEnum = scol.GetEnumerator();
                sEnum.MoveNext();
                current = sEnum.Current;
            }
            store.Close();

            return current;
        }
        /// <summary>
        /// Signs a Base64-encoded hash with the certificate's RSA private key and returns the
        /// signature in Base64. An empty string is returned for a null certificate, a null key, or
        /// any exception. Exceptions include a key that is not an RSACryptoServiceProvider and
        /// input that is not valid Base64.
        /// </summary>
        private static string SignHashCert(X509Certificate2 current, string hashValue)
        {
            string returnValue = string.Empty;
            try
            {
                if (current == null)
                {
                    return string.Empty;
                }

                System.Security.Cryptography.RSACryptoServiceProvider csp = null;
                csp = (System.Security.Cryptography.RSACryptoServiceProvider)current.PrivateKey;
                if (csp == null) return string.Empty;
                // The OID mapped from "SHA1" tells SignHash which algorithm produced the hash, so
                // hashValue must be a SHA-1 digest. For example, 20 bytes encoded as 28 Base64
                // characters.
                return System.Convert.ToBase64String(csp.SignHash(System.Convert.FromBase64String(hashValue), System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA1")));
            }
            catch (Exception)
            {
                returnValue = string.Empty;
            }
            return returnValue;
        }
        /// <summary>
        /// Asks the partner portal whether an invoice already uses this record key by calling
        /// EIGetListInv. Its table 0 holds errors, and a row in table 1 means the key is taken. The
        /// passwords arrive in the service library's encrypted form.
        /// </summary>
        private static DataSet CheckDup(int ma_ncc,string Account,string Acpass, string username, string pass, string stt_rec, string proxyServer, string urlPortalService, string pattern, string serial)
        {
            // Each password is decrypted with the service library and re-encrypted with
            // InvoiceFunc.Encrypt, because EIGetListInv runs the ref CheckPass, which decrypts
            // with InvoiceFunc.Decrypt. A value the service library cannot decrypt throws here,
            // and the caller's catch turns that into an error row.
            pass = FastEInvoiceService.EInvoiceService.DecryptString(pass);
            pass = InvoiceFunc.Encrypt(pass);
            Acpass = FastEInvoiceService.EInvoiceService.DecryptString(Acpass);
            Acpass = InvoiceFunc.Encrypt(Acpass);
            // The portal URL goes in the url3 slot, which the partner 1 lookup uses. The record
            // key is the key list, and the shared Type_HD is the invoice type.
            DataSet _ds = EIGetListInv(ma_ncc, proxyServer, string.Empty, string.Empty, urlPortalService, Account, Acpass, username, pass, stt_rec, pattern, serial, string.Empty, string.Empty, null, Type_HD);
            return _ds;
        }
    }
}
