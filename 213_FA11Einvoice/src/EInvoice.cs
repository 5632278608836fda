/*
 * Routes electronic-invoice operations (customer update, publish, adjust, replace, cancel, advance
 * import, download, list lookup) to provider modules chosen by the integer Partner, which most
 * methods compare with enumNhaCungCap and two overloads compare with bare numbers. Each DataSet
 * entry point follows one path: build the two-table result with InvoiceFunc.DataResStruct, run a
 * CheckPass overload and return at once if it added an error row, set ThaiSon or ThaiSon2
 * credentials, build invoice XML with InvoiceFunc.GenerateInvoicesXML when the provider takes XML,
 * dispatch on Partner, and turn exceptions from the dispatch into error rows. Within a provider,
 * the branch taken depends on IsToken, EInfo.IsPreview and the options M_TT_AD_HDDT, M_SD_TOKEN
 * and M_PATTERN_VNPT read from JalroTra.StartupBase.SysObj. The static Type_HD passes the invoice
 * type from an entry point to the helpers it calls. The string-returning methods put failures into
 * the returned text itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using EvleRia;

namespace FA11Einvoice
{
    /// <summary>
    /// Every member is static; the only shared state is Type_HD and the credential properties set
    /// on ThaiSon and ThaiSon2. Result sets use Tables[0] (error_code, mess_text) for errors and
    /// Tables[1] (key, xml_inv) for successes, so callers detect failure by checking
    /// Tables[0].Rows.Count.
    /// </summary>
    public class EInvoice
    {
        /// <summary>
        /// Invoice type of the operation in progress, shared by all calls, so it holds whatever the
        /// last caller stored. EIImportAndPublish and EIGetListInv turn an empty value into
        /// "INVOICES"; the other setters store it as given. EIDestroy compares it with "INVOICES",
        /// the shorter EIAdjustment overload forwards it to VNPT_HSM_TT78, and CheckDup hands it
        /// back into EIGetListInv.
        /// </summary>
        public static string Type_HD = "";
        /// <summary>
        /// Sends customer data to the provider. Success is one Tables[1] row with key 0 and xml_inv
        /// "OK". Some partners get that row without any call being made. ThaiSon2 returns the empty
        /// structure, and Bkav returns whatever MInvoice.UpdateCustomer builds.
        /// </summary>
        public static DataSet EIUpdateCustomer(int Partner, String proxyServer, String url1, String url2, String url3, String Account, String ACpass/*Pass cho tất cả*/, String username, String pass, DataSet data, int convertType, string language, bool IsToken, string urlFastService, string CustomerID, string networkKey)
        {
            DataSet dsResult = new DataSet();
            // The new DataSet is replaced by the two-table structure that every branch below
            // writes into.
            dsResult = InvoiceFunc.DataResStruct(dsResult);
            string xml_content = String.Empty, mess_text = String.Empty;
            // BPhongDulieu skips the password check. VNpt without a token under option "1" only
            // checks that the network key and passwords decrypt with the service scheme, and the
            // values stay encrypted for the service call. Every other case decrypts ACpass and
            // pass in place through the ref overload.
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                if(Partner.Equals((int)enumNhaCungCap.VNpt) && IsToken==false)
                {
                    if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                        dsResult = CheckPass(dsResult,ACpass, pass,networkKey);
                    else
                        dsResult = CheckPass(dsResult, ref ACpass, ref pass);
                }
                else
                    dsResult = CheckPass(dsResult, ref ACpass, ref pass);
            }
            // Any row here means a password failed to decrypt. The caller gets that error and no
            // provider is contacted.
            if (dsResult.Tables[0].Rows.Count > 0)
                return dsResult;
            DataRow dr; String resultEncrypt;
            try
            {
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:
                        // With a token nothing is sent and success is reported immediately.
                        if (IsToken)
                        {
                            dr = dsResult.Tables[1].NewRow();
                            dr["key"] = 0;
                            dr["xml_inv"] = "OK";
                            dsResult.Tables[1].Rows.Add(dr);
                        }
                        else
                        {
                            // Starts empty so that, if the call below throws, the reply test still
                            // has a string to split.
                            resultEncrypt = string.Empty;
                            try
                            {
                                // Option "1" sends the customer through FastEInvoiceCall with the
                                // still-encrypted service password and network key. Otherwise
                                // VNPT_HSM_TT78 gets the user name and the password that CheckPass
                                // decrypted.
                                if(JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                                {
                                    resultEncrypt = FastEInvoiceService.FastEInvoiceCall.EIUpdateCustomer(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, url1, data, convertType, language);
                                }
                                else
                                {
                                    resultEncrypt = VNPT_HSM_TT78.UpdateCustomer(url1, username, pass, data);
                                }
                            }
                            catch(Exception ex)
                            {
                                // A failed call is recorded here, and execution still continues to
                                // the reply test below.
                                dr = dsResult.Tables[0].NewRow();
                                dr["error_code"] = -10;
                                dr["mess_text"] = ex.Message;
                                dsResult.Tables[0].Rows.Add(dr);
                            }
                            // The reply is colon-separated text. A first part equal to "OK" in any
                            // letter case means success; otherwise the third part becomes the
                            // message, so "ERR:5:Customer missing" yields "Customer missing".
                            if (resultEncrypt.Split(':')[0].ToUpper().Equals("OK"))
                            {
                                dr = dsResult.Tables[1].NewRow();
                                dr["key"] = 0;
                                dr["xml_inv"] = "OK";
                                dsResult.Tables[1].Rows.Add(dr);
                            }
                            else
                            {
                                dr = dsResult.Tables[0].NewRow();
                                dr["error_code"] = -10;
                                dr["mess_text"] = resultEncrypt.Split(':')[2];
                                dsResult.Tables[0].Rows.Add(dr);
                            }
                        }
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        //Không cần cập nhật

                        dr = dsResult.Tables[1].NewRow();
                        dr["key"] = 0;
                        dr["xml_inv"] = "OK";
                        dsResult.Tables[1].Rows.Add(dr);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        // Bkav is served by MInvoice, which receives only the first table of data;
                        // its DataSet replaces the prepared one.
                        dsResult = MInvoice.UpdateCustomer(proxyServer, url1, Account, ACpass, data.Tables[0]);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        // The FInvoice call returns nothing, so the result stays the empty
                        // structure, with neither an error row nor an OK row.
                        FInvoice.EIUpdateCustomer();
                        break;
                    //Minvoice
                    case (int)enumNhaCungCap.Minvoice:
                        // Only option "1" sends the customer to MInvoice2. Any other value reports
                        // the update as done without a call.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            dsResult = MInvoice2.UpdateCustomer(proxyServer, url1, Account, ACpass, data.Tables[0]);
                        else
                        //Không cần cập nhật
                        {
                            dr = dsResult.Tables[1].NewRow();
                            dr["key"] = 0;
                            dr["xml_inv"] = "OK";
                            dsResult.Tables[1].Rows.Add(dr);
                        }
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        //Không cần cập nhật
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised inside the dispatch, including those from provider methods,
                // become one -10 error row instead of reaching the caller.
                dr = dsResult.Tables[0].NewRow();
                dr["error_code"] = -10;
                dr["mess_text"] = ex.Message;
                dsResult.Tables[0].Rows.Add(dr);
            }
            return dsResult;
        }
        /// <summary>
        /// Sends a new invoice for publishing. The first row of data.Tables[0] supplies stt_rec,
        /// which is passed to the providers as the invoice key.
        /// </summary>
        public static DataSet EIImportAndPublish(int Partner, String proxyServer, String url, String url2, String url3, String Account,
                                                String ACpass/*Pass cho tất cả*/,
                                                String username,
                                                String pass,
                                                String pattern,
                                                String serial,
                                                X509Certificate2 chung_thuc,
                                                DataSet data,
                                                int type,int convert
                                                , bool IsToken
                                                , string urlFastService
                                                , string CustomerID
                                                , string networkKey, string language,string _type_hd)
        {
            DataSet dsResult = new DataSet();
            // Only Type_HD gets the "INVOICES" default. GenerateInvoicesXML and VNPT_HSM_TT78
            // below still receive the raw _type_hd, which may be empty.
            Type_HD = _type_hd;
            if (string.IsNullOrEmpty(Type_HD)) Type_HD = "INVOICES";
            dsResult = InvoiceFunc.DataResStruct(dsResult);
            string xml_inv = string.Empty, mess_text = string.Empty;
            // This is read before any try, so an empty first table or a missing stt_rec column
            // throws to the caller instead of becoming an error row.
            string key = data.Tables[0].Rows[0]["stt_rec"].ToString();
            // Same password handling as in EIUpdateCustomer: only VNpt without a token under
            // option "1" keeps the values encrypted.
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                if (Partner.Equals((int)enumNhaCungCap.VNpt) && IsToken==false)
                {
                    if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                        dsResult = CheckPass(dsResult, ACpass, pass, networkKey);
                    else
                        dsResult = CheckPass(dsResult, ref ACpass, ref pass);
                }
                else
                    dsResult = CheckPass(dsResult, ref ACpass, ref pass);
            }
            if (dsResult.Tables[0].Rows.Count > 0)
                return dsResult;
            // Blanks so_ct_hddt in the first row of the caller's own DataSet before anything is
            // sent, so the change remains after return.
            if (data.Tables[0].Columns.Contains("so_ct_hddt"))
                data.Tables[0].Rows[0]["so_ct_hddt"] = string.Empty;
            // ThaiSon and ThaiSon2 also receive the decrypted credentials through static
            // properties. These are set before the XML is built and stay set after this call.
            switch (Partner)
            {
                //Thai Son
                case (int)enumNhaCungCap.ThaiSon:
                    ThaiSon.Password = ACpass;
                    ThaiSon.UserName = Account;
                    break;
                //Thai Son 2
                case (int)enumNhaCungCap.ThaiSon2:
                    ThaiSon2.Password = ACpass;
                    ThaiSon2.UserName = Account;
                    break; 
            }
            try
            {
                
                // No XML is built for BPhongDulieu, for VNpt without a token, or for Minvoice
                // under option "2"; those paths send the DataSet itself. All other partners get
                // the generated XML, which GetXml also receives at the end.
                if (Partner == (int)enumNhaCungCap.BPhongDulieu || (IsToken == false && Partner == (int)enumNhaCungCap.VNpt))
                {

                }
                else if (Partner == (int)enumNhaCungCap.Minvoice && JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                {

                }
                else
                {
                    xml_inv = InvoiceFunc.GenerateInvoicesXML(Partner, data, true, type,_type_hd);
                }
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:
                        // With a token, preview mode (EInfo.IsPreview equal to 1) uses the VNPT
                        // overload that also takes url2 and url3; otherwise it uses the shorter
                        // one.
                        if (IsToken)
                        {
                            if (EInfo.IsPreview == 1)
                            {
                                dsResult = VNPT.PublishInvWithToken(proxyServer, url, url2, url3, Account, ACpass, username, pass, pattern, serial, chung_thuc, xml_inv, key, type, convert);
                            }
                            else
                            {
                                dsResult = VNPT.PublishInvWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, serial, chung_thuc, xml_inv, key, type, convert);
                            }
                        }
                        else
                        {
                            // Under option "1", CheckDup first asks the provider whether stt_rec
                            // is already known. A lookup error is passed on as is, and a found
                            // invoice becomes the key-already-used error. Only when neither
                            // happens, and not in preview, is the invoice sent through
                            // FastEInvoiceCall with the still-encrypted credentials.
                            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            {
                                DataSet dsTemp = new DataSet();
                                dsTemp = CheckDup(Partner, Account, ACpass, username, pass, key, proxyServer, url3, pattern, serial);
                                if (dsTemp.Tables[0].Rows.Count > 0)
                                    dsResult = dsTemp;
                                else if(dsTemp.Tables[1].Rows.Count>0)
                                {
                                    DataRow dr = dsResult.Tables[0].NewRow();
                                    dr["error_code"] = -10;
                                    dr["mess_text"] = "Key " + key + " của hóa đơn đã sử dụng!";
                                    dsResult.Tables[0].Rows.Add(dr);
                                }    
                                else
                                {
                                    // In preview nothing is sent, and the result stays the empty
                                    // structure with no error row.
                                    if (EInfo.IsPreview != 1)
                                    {
                                        dsResult = FastEInvoiceService.FastEInvoiceCall.EIImportAndPublish(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, username, pass, url, data, pattern, serial, convert,language);
                                    }
                                }
                            }
                            else
                            {
                                // Without option "1" there is no duplicate lookup. VNPT_HSM_TT78
                                // receives the DataSet, the decrypted passwords and the raw
                                // _type_hd, and it is skipped in preview.
                                if (EInfo.IsPreview != 1)
                                {
                                    dsResult = VNPT_HSM_TT78.ImportAndPublishInv(data, proxyServer, url, Account, ACpass, username, pass, pattern, serial, key, type, convert, _type_hd);
                                }
                            }
                        }
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        dsResult = ThaiSon.XuatHoaDonDienTu(url, Account, ACpass, xml_inv, key);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        dsResult = MInvoice.AddIssuingInvoices(proxyServer, url, Account, ACpass, xml_inv, username, pass, string.Empty, pattern, serial, key);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        // BPhongDulieu signs with the supplied certificate when a token is used;
                        // otherwise the Hsm variant receives only the data.
                        if (IsToken)
                            dsResult = FInvoice.EIImportAndPublish(data, chung_thuc);
                        else
                            dsResult = FInvoice.EIImportAndPublishHsm(data);
                        break;
                    // Option "1" sends the generated XML with pattern and serial to MInvoice2. Any
                    // other value sends the DataSet to MInvoice_TT78.
                    case (int)enumNhaCungCap.Minvoice:
                        //type dua vao tham so cua ham o tren cung
                        
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            dsResult = MInvoice2.CreateInvoice(proxyServer, url, xml_inv, Account, ACpass, pattern, serial, key);
                        else
                            dsResult = MInvoice_TT78.CreateInvoice(url, Account, ACpass, data, key);
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        dsResult = ThaiSon2.XuatHoaDonDienTu(url, Account, ACpass, xml_inv, key);
                        break;
                    //ShihmaiTech
                    case (int)enumNhaCungCap.ShihmaiTech:
                        // ShihmaiTech receives the DataSet rather than the XML built above.
                        dsResult = SInvoice.CreateInvoice(url, data, Account, ACpass, key);
                        break;

                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsResult.Tables[0].NewRow();
                dr["error_code"] = -10;
                dr["mess_text"] = ex.Message;
                dsResult.Tables[0].Rows.Add(dr);
            }
            // Runs after both success and failure. It hands InvoiceFunc.GetXml the XML built here,
            // which is empty when the path sent a DataSet, together with the result.
            InvoiceFunc.GetXml(xml_inv, ref dsResult);
            return dsResult;
        }
        /// <summary>
        /// Converts an invoice through FInvoice. Only BPhongDulieu has a case, so every other
        /// partner gets an empty string back. A password failure and an exception are also returned
        /// as plain text, indistinguishable by type from a conversion result.
        /// </summary>
        public static String EIConvertInv(int Partner, String proxyServer, String url1, String url2, String url3, DataSet ds, String Account, String ACpass/*Pass cho tất cả*/, String userName, String userPass, String file_name, String ma_hd,string _type_hd)
        {
            String result = string.Empty;
            Type_HD = _type_hd;
            DataSet r = new DataSet();
            r = InvoiceFunc.DataResStruct(r);
            // BPhongDulieu is exempt from the check, so for the only partner handled below
            // CheckPass never runs.
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                r = CheckPass(r, ref ACpass, ref userPass);
            }
            if (r.Tables[0].Rows.Count > 0)
                return r.Tables[0].Rows[0]["mess_text"].ToString().Trim();
            try
            {
                switch (Partner)
                {
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        result = FInvoice.EIConvertInv(ds, file_name);
                        break;
                }
            }
            catch (Exception ex)
            {
                result = ex.Message.Trim();
            }
            return result;
        }
        /// <summary>
        /// Stores _type_hd in Type_HD and forwards to the overload without it. That overload passes
        /// Type_HD to VNPT_HSM_TT78.AdjustInvoiceAction, so this overload is how a type reaches
        /// that call.
        /// </summary>
        public static DataSet EIAdjustment(int Partner, String proxyServer, String url, String url2, String url3, String Account,
                                              String ACpass/*Pass cho tất cả*/,
                                              String username,
                                              String pass,
                                              String pattern,
                                              String serial,
                                              String invNo,
                                              X509Certificate2 chung_thuc,
                                              DataSet data,
                                              int type
                                              , int convert, bool IsToken
                                              , string urlFastService
                                              , string CustomerID
                                              , string networkKey, string language, string fkey, string _type_hd)
        {
            Type_HD = _type_hd;
            return EIAdjustment(Partner, proxyServer, url, url2, url3, Account, ACpass, username, pass, pattern, serial, invNo, chung_thuc, data, type, convert, IsToken, urlFastService, CustomerID, networkKey, language, fkey);
        }
        /// <summary>
        /// Sends an adjustment of the existing invoice invNo. It does not set Type_HD, so a direct
        /// call uses whatever type the last call stored.
        /// </summary>
        public static DataSet EIAdjustment(int Partner, String proxyServer, String url, String url2, String url3, String Account,
                                              String ACpass/*Pass cho tất cả*/,
                                              String username,
                                              String pass,
                                              String pattern,
                                              String serial,
                                              String invNo,
                                              X509Certificate2 chung_thuc,
                                              DataSet data,
                                              int type
                                              , int convert, bool IsToken
                                              , string urlFastService
                                              , string CustomerID
                                              , string networkKey
                                              ,string language
                                              ,string fkey)
        {
            DataSet dsResult = new DataSet();
            string xml_inv = string.Empty, mess_text = string.Empty;
            // The key is trimmed here, while EIImportAndPublish uses it untrimmed.
            string key = data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            dsResult = InvoiceFunc.DataResStruct(dsResult);
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                if (Partner.Equals((int)enumNhaCungCap.VNpt) && IsToken==false)
                {
                    if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                        dsResult = CheckPass(dsResult, ACpass, pass, networkKey);
                    else
                        dsResult = CheckPass(dsResult, ref ACpass, ref pass);
                }
                else
                    dsResult = CheckPass(dsResult, ref ACpass, ref pass);
            }
            if (dsResult.Tables[0].Rows.Count > 0)
                return dsResult;
            switch (Partner)
            {
                //Thai Son
                case (int)enumNhaCungCap.ThaiSon:
                    ThaiSon.Password = ACpass;
                    ThaiSon.UserName = Account;
                    break;
                //Thai Son 2
                case (int)enumNhaCungCap.ThaiSon2:
                    ThaiSon2.Password = ACpass;
                    ThaiSon2.UserName = Account;
                    break;
            }
            try
            {
                //VNPT
                if (Partner == (int)enumNhaCungCap.BPhongDulieu || (IsToken == false && Partner == (int)enumNhaCungCap.VNpt))
                    ;
                else
                    xml_inv = InvoiceFunc.GenerateInvoicesXML(Partner, data, true, type, string.Empty, 3);
                // XML is built, except for BPhongDulieu and VNpt without a token, with an empty
                // type and a trailing 3, where EIReplace passes 4.
                switch (Partner)
                {
                    case (int)enumNhaCungCap.VNpt:
                        if (IsToken)
                        {

                            // In preview, the token path also passes url2, url3, the first row's
                            // stt_rec_dc and the same 3, so data must then have a stt_rec_dc
                            // column.
                            if (EInfo.IsPreview == 1)
                            {
                                dsResult = VNPT.AdjustReplaceInvWithToken(proxyServer, url, url2, url3, Account, ACpass, username, pass, pattern, serial, invNo, chung_thuc, xml_inv, type, convert, key, data.Tables[0].Rows[0]["stt_rec_dc"].ToString().Trim(), 3);
                            }
                            else
                            {
                                dsResult = VNPT.AdjustReplaceInvWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, serial, invNo, chung_thuc, xml_inv, type, convert, key);
                            }
                        }
                        else
                        {
                            // Same duplicate guard as in EIImportAndPublish. The adjustment itself
                            // goes through FastEInvoiceCall.EIAdjustment with url2 and fkey, and
                            // it is skipped in preview.
                            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            {
                                DataSet dsTemp = new DataSet();
                                dsTemp = CheckDup(Partner, Account, ACpass, username, pass, key, proxyServer, url3, pattern, serial);
                                if (dsTemp.Tables[0].Rows.Count > 0)
                                    dsResult = dsTemp;
                                else if (dsTemp.Tables[1].Rows.Count > 0)
                                {
                                    DataRow dr = dsResult.Tables[0].NewRow();
                                    dr["error_code"] = -10;
                                    dr["mess_text"] = "Key " + key + " của hóa đơn đã sử dụng!";
                                    dsResult.Tables[0].Rows.Add(dr);
                                }
                                else
                                {
                                    if (EInfo.IsPreview != 1)
                                    {
                                        dsResult = FastEInvoiceService.FastEInvoiceCall.EIAdjustment(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, username, pass, url2, data, fkey, pattern, serial, convert, language);
                                    }
                                }
                            }
                            else
                            {
                                // Without option "1", VNPT_HSM_TT78 gets url3, fkey and the shared
                                // Type_HD, and it is skipped in preview.
                                if (EInfo.IsPreview != 1)
                                {
                                    dsResult = VNPT_HSM_TT78.AdjustInvoiceAction(data, proxyServer, url3, Account, ACpass, username, pass, pattern, serial, fkey, type, convert, Type_HD);
                                }
                            }
                        }
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        dsResult = ThaiSon.DieuChinhHoaDon(url, Account, ACpass, xml_inv, key);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        // Bkav adjustments call MInvoice.UpdateIssuingInvoices with invNo.
                        // EIReplace makes the same call, so for Bkav the two differ only in the
                        // XML built.
                        dsResult = MInvoice.UpdateIssuingInvoices(proxyServer, url, Account, ACpass, xml_inv, username, pass, string.Empty, type, pattern, serial, invNo, key);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        if (IsToken)
                            dsResult = FInvoice.EIAdjustment(data, chung_thuc);
                        else
                            dsResult = FInvoice.EIAdjustmentHsm(data);
                        break;
                    case (int)enumNhaCungCap.Minvoice:
                        // Option "1" sends the XML with invNo and type to MInvoice2. Any other
                        // value sends the DataSet to MInvoice_TT78.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            dsResult = MInvoice2.AdjustInvoice(proxyServer, url, xml_inv, Account, ACpass, pattern, serial,invNo, type, key);
                        else
                            dsResult = MInvoice_TT78.AdjustInvoice(url, Account, ACpass, data, key);
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        dsResult = ThaiSon2.DieuChinhHoaDon(url, Account, ACpass, xml_inv, key);
                        break;
                    //ShihmaiTech
                    case (int)enumNhaCungCap.ShihmaiTech:
                        // ShihmaiTech uses SInvoice.CreateInvoice, the same call that publishing
                        // uses.
                        dsResult = SInvoice.CreateInvoice(url, data, Account, ACpass, key);
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsResult.Tables[0].NewRow();
                dr["error_code"] = -10;
                dr["mess_text"] = ex.Message;
                dsResult.Tables[0].Rows.Add(dr);
            }
            InvoiceFunc.GetXml(xml_inv, ref dsResult);
            return dsResult;
        }
        /// <summary>
        /// Replaces an invoice with a new one. so_ct_tt is the number the Minvoice path uses to
        /// look up the invoice being replaced, and any extra bs values go only to
        /// VNPT_HSM_TT78.ReplaceInvoiceAction.
        /// </summary>
        public static DataSet EIReplace(int Partner, String proxyServer, String url, String url2, String url3, String Account,
                                              String ACpass/*Pass cho tất cả*/,
                                              String username,
                                              String pass,
                                              String pattern,
                                              String serial,
                                              String invNo,
                                              X509Certificate2 chung_thuc,
                                              DataSet data,
                                              int type
                                              , int convert, bool IsToken
                                              , string urlFastService
                                              , string CustomerID
                                              , string networkKey
                                              , string language
                                              , string fkey
                                              , string so_ct_tt
                                              , string _type_hd
                                              , params object []bs)
        {
            // Stored without the "INVOICES" default that EIImportAndPublish applies.
            Type_HD = _type_hd;
            DataSet dsResult = new DataSet();
            string xml_inv = string.Empty, mess_text = string.Empty;
            string key = data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            dsResult = InvoiceFunc.DataResStruct(dsResult);
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                if (Partner.Equals((int)enumNhaCungCap.VNpt) && IsToken==false)
                {
                    if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                        dsResult = CheckPass(dsResult, ACpass, pass, networkKey);
                    else
                        dsResult = CheckPass(dsResult, ref ACpass, ref pass);
                }
                else
                    dsResult = CheckPass(dsResult, ref ACpass, ref pass);
            }
            if (dsResult.Tables[0].Rows.Count > 0)
                return dsResult;
            switch (Partner)
            {
                //Thai Son
                case (int)enumNhaCungCap.ThaiSon:
                    ThaiSon.Password = ACpass;
                    ThaiSon.UserName = Account;
                    break;
                //Thai Son 2
                case (int)enumNhaCungCap.ThaiSon2:
                    ThaiSon2.Password = ACpass;
                    ThaiSon2.UserName = Account;
                    break;
            }
            try
            {
                //VNPT
                if (Partner == (int)enumNhaCungCap.BPhongDulieu || (IsToken==false && Partner==(int)enumNhaCungCap.VNpt))
                    ;
                else
                    xml_inv = InvoiceFunc.GenerateInvoicesXML(Partner, data, true, type, string.Empty, 4);
                // The XML above carries a trailing 4 and is skipped for BPhongDulieu and for VNpt
                // without a token.
                switch (Partner)
                {
                    case (int)enumNhaCungCap.VNpt:
                        if (IsToken)
                        {

                            // In preview, the token path passes stt_rec_dc from the first row and
                            // 4, so data needs that column.
                            if (EInfo.IsPreview == 1)
                            {
                                dsResult = VNPT.AdjustReplaceInvWithToken(proxyServer, url, url2, url3, Account, ACpass, username, pass, pattern, serial, invNo, chung_thuc, xml_inv, type, convert, key, data.Tables[0].Rows[0]["stt_rec_dc"].ToString().Trim(), 4);
                            }
                            else
                            {
                                dsResult = VNPT.AdjustReplaceInvWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, serial, invNo, chung_thuc, xml_inv, type, convert, key);
                            }
                        }
                        else
                        {
                            // Same duplicate guard as in EIImportAndPublish. The replacement goes
                            // through FastEInvoiceCall.EIReplace with url2 and fkey, and it is
                            // skipped in preview.
                            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            {
                                DataSet dsTemp = new DataSet();
                                dsTemp = CheckDup(Partner, Account, ACpass, username, pass, key, proxyServer, url3, pattern, serial);
                                if (dsTemp.Tables[0].Rows.Count > 0)
                                    dsResult = dsTemp;
                                else if (dsTemp.Tables[1].Rows.Count > 0)
                                {
                                    DataRow dr = dsResult.Tables[0].NewRow();
                                    dr["error_code"] = -10;
                                    dr["mess_text"] = "Key " + key + " của hóa đơn đã sử dụng!";
                                    dsResult.Tables[0].Rows.Add(dr);
                                }
                                else
                                {
                                    if (EInfo.IsPreview != 1)
                                    {
                                        dsResult = FastEInvoiceService.FastEInvoiceCall.EIReplace(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, username, pass, url2, data, fkey, pattern, serial, convert, language);
                                    }
                                }
                            }
                            else
                            {
                                if (EInfo.IsPreview != 1)
                                {
                                    // VNPT_HSM_TT78 receives url3, fkey, the raw _type_hd and the
                                    // bs values unchanged.
                                    dsResult = VNPT_HSM_TT78.ReplaceInvoiceAction(data, proxyServer, url3, Account, ACpass, username, pass, pattern, serial, fkey, type, convert,_type_hd,bs);
                                }
                            }
                        }
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        dsResult = ThaiSon.ThayTheHoaDon(url, Account, ACpass, xml_inv, key);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        dsResult = MInvoice.UpdateIssuingInvoices(proxyServer, url, Account, ACpass, xml_inv, username, pass, string.Empty, type, pattern, serial, invNo, key);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        if (IsToken)
                            dsResult = FInvoice.EIReplace(data, chung_thuc);
                        else
                            dsResult = FInvoice.EIReplaceHsm(data);
                        break;
                    case (int)enumNhaCungCap.Minvoice:
                        // Under option "1", the id of the invoice being replaced comes from the
                        // first Tables[1] row of a MInvoice2 lookup by so_ct_tt and fkey. When the
                        // lookup finds nothing, SubstituteInvoice receives an empty id.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                        {
                            string substitutes = string.Empty;
                            DataSet ds_lookup = new DataSet();
                            ds_lookup = MInvoice2.GetInvoice(proxyServer, url,Account,ACpass,pattern,serial,so_ct_tt,fkey);
                            if (ds_lookup.Tables[1].Rows.Count > 0)
                            {
                                substitutes = ds_lookup.Tables[1].Rows[0]["id"].ToString().Trim();
                            }
                            dsResult = MInvoice2.SubstituteInvoice(proxyServer, url, Account, ACpass, pattern, serial, substitutes,xml_inv,key);
                        }
                        else
                            dsResult = MInvoice_TT78.ReplaceInvoice(url, Account, ACpass, data, key);
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        dsResult = ThaiSon2.ThayTheHoaDon(url, Account, ACpass, xml_inv, key);
                        break;
                    //ShihmaiTech
                    case (int)enumNhaCungCap.ShihmaiTech:
                        dsResult = SInvoice.CreateInvoice(url, data, Account, ACpass, key);
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsResult.Tables[0].NewRow();
                dr["error_code"] = -10;
                dr["mess_text"] = ex.Message;
                dsResult.Tables[0].Rows.Add(dr);
            }
            InvoiceFunc.GetXml(xml_inv, ref dsResult);
            return dsResult;
        }
        /// <summary>
        /// Without so_ct_tt: the number of the invoice being replaced is invNo, as the callers of the
        /// fuller overload pass the same number for both.
        /// </summary>
        public static DataSet EIReplace(int Partner, string proxyServer, string url, string url2, string url3, string Account, string ACpass, string username, string pass, string pattern, string serial, string invNo,
            X509Certificate2 chung_thuc, DataSet data, int type, int convert, bool IsToken, string urlFastService, string CustomerID, string networkKey, string language, string fkey)
        {
            return EIReplace(Partner, proxyServer, url, url2, url3, Account, ACpass, username, pass, pattern, serial, invNo,
                chung_thuc, data, type, convert, IsToken, urlFastService, CustomerID, networkKey, language, fkey, invNo);
        }
        /// <summary>
        /// A variant that compares Partner with bare numbers and leaves Type_HD untouched. For
        /// Partner 1 without a token, it always uses the networkKey CheckPass, the CheckDup guard
        /// and FastEInvoiceCall.EIReplace, without reading M_TT_AD_HDDT or EInfo.IsPreview.
        /// </summary>
        public static DataSet EIReplace(int Partner, string proxyServer, string url, string url2, string url3, string Account, string ACpass, string username, string pass, string pattern, string serial, string invNo,
            X509Certificate2 chung_thuc, DataSet data, int type, int convert, bool IsToken, string urlFastService, string CustomerID, string networkKey, string language, string fkey, string so_ct_tt)
        {
            DataSet _dsResult = new DataSet();
            var xmlValue = string.Empty;
            var key = data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            // Partner 4 skips the check. The else pairs with the inner if, so Partner 1 with a
            // token and every partner other than 1 and 4 use the ref overload.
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
                // && binds tighter than ||, so XML is skipped for Partner 4 and for Partner 1
                // without a token. The type argument is "" with no trailing number.
                if(Partner == 4 || Partner == 1 && IsToken == false) { }
                else xmlValue = InvoiceFunc.GenerateInvoicesXML(Partner, data, true, type, "");

                switch (Partner)
                {
                    case 1://VNPT
                        if (IsToken)
                            _dsResult = VNPT.AdjustReplaceInvWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, serial, invNo, chung_thuc, xmlValue, type, convert, key);
                        else
                        {
                            // A lookup error passes through, and a found key becomes the
                            // key-already-used error. Otherwise FastEInvoiceCall.EIReplace is
                            // called with one extra empty string.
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
                                    _dsResult = FastEInvoiceService.FastEInvoiceCall.EIReplace(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, username, pass, url2, data, fkey, pattern, serial, convert, language, "");
                                }
                            }
                        }
                        break;
                    case 2://ThaiSon
                        _dsResult = ThaiSon.ThayTheHoaDon(url, Account, ACpass, xmlValue, key);
                        break;
                    case 3://Minvoice
                        _dsResult = MInvoice.UpdateIssuingInvoices(proxyServer, url, Account, ACpass, xmlValue, username, pass, string.Empty, type, pattern, serial, invNo, key);
                        break;
                    case 4://FPT
                        if (IsToken)
                            _dsResult = FInvoice.EIReplace(data, chung_thuc);
                        else
                            _dsResult = FInvoice.EIReplaceHsm(data);
                        break;
                    case 5://MInvoice2
                        // Case 5 always looks up the replaced invoice with MInvoice2 by so_ct_tt
                        // and fkey, without reading the option. When nothing is found, an empty id
                        // is sent.
                        DataSet res_so_id = new DataSet();
                        var id_inv = string.Empty;
                        res_so_id = MInvoice2.GetInvoice(proxyServer, url, Account, ACpass, pattern, serial, so_ct_tt, fkey);
                        if(res_so_id.Tables[1].Rows.Count > 0)
                        {
                            id_inv = res_so_id.Tables[1].Rows[0]["id"].ToString().Trim();
                        }
                        _dsResult = MInvoice2.SubstituteInvoice(proxyServer, url, Account, ACpass, pattern, serial, id_inv, xmlValue, key);
                        break;
                    case 6://ĐÁ
                        _dsResult = ThaiSon2.ThayTheHoaDon(url, Account, ACpass, xmlValue, key);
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
        /// Forwards a null certificate, so this overload never gives the BPhongDulieu multi-invoice
        /// branch a certificate.
        /// </summary>
        public static DataSet EIDestroy(int Partner, String proxyServer, String url, String url2, String url3, String Account,
                                              String ACpass/*Pass cho tất cả*/,
                                              String username,
                                              String pass,
                                              DataSet Data,
                                              int type
                                              , bool IsToken
                                              , string urlFastService
                                              , string CustomerID
                                              , string networkKey
                                              ,string language
                                              , string fkey
                                              , string _type_hd
                                              )
        {
            return EIDestroy(Partner, proxyServer, url, url2, url3, Account, ACpass, username, pass, Data, type, IsToken, urlFastService, CustomerID, networkKey, language, fkey, _type_hd, null);
        }
        /// <summary>
        /// Cancels an invoice. Type_HD is set from _type_hd without a default, which decides the
        /// BPhongDulieu branch below.
        /// </summary>
        public static DataSet EIDestroy(int Partner, String proxyServer, String url, String url2, String url3, String Account,
                                              String ACpass/*Pass cho tất cả*/,
                                              String username,
                                              String pass,
                                              DataSet Data,
                                              int type
                                              , bool IsToken
                                              , string urlFastService
                                              , string CustomerID
                                              , string networkKey
                                              ,string language
                                              , string fkey
                                              , string _type_hd
                                              , X509Certificate2 chung_thuc
                                              )
        {
            DataSet dsResult = new DataSet();
            Type_HD = _type_hd;

            dsResult = InvoiceFunc.DataResStruct(dsResult);
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                if (Partner.Equals((int)enumNhaCungCap.VNpt) && IsToken==false)
                {
                    if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                        dsResult = CheckPass(dsResult, ACpass, pass,networkKey);
                    else
                        dsResult = CheckPass(dsResult, ref ACpass, ref pass);
                }
                else
                    dsResult = CheckPass(dsResult, ref ACpass, ref pass);
            }
            if (dsResult.Tables[0].Rows.Count > 0)
                return dsResult;
            switch (Partner)
            {
                //Thai Son
                case (int)enumNhaCungCap.ThaiSon:
                    ThaiSon.Password = ACpass;
                    ThaiSon.UserName = Account;
                    break;
                //Thai Son 2
                case (int)enumNhaCungCap.ThaiSon2:
                    ThaiSon2.Password = ACpass;
                    ThaiSon2.UserName = Account;
                    break;
            }
            string xml_inv = string.Empty;
            // Read after the password check but outside the try, so an empty first table throws to
            // the caller.
            string key = Data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            try
            {
                //VNPT
                if (Partner == (int)enumNhaCungCap.BPhongDulieu || (IsToken==false && Partner==(int)enumNhaCungCap.VNpt))
                    ;
                else
                    xml_inv = InvoiceFunc.GenerateInvoicesXML(Partner, Data, true, type);
                // The XML built above, without a type, is used only by the ThaiSon and ThaiSon2
                // cancellations. No GetXml call follows, so it is not returned with the result.
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:
                        // With a token, VNPT cancels from the DataSet using the decrypted
                        // passwords.
                        if (IsToken)
                            dsResult = VNPT.CancelInvoiceWithToken(proxyServer, url, Account, ACpass, username, pass, Data);
                        else
                        {
                            String result = "";
                            // Option "1" cancels through FastEInvoiceCall with url2 and fkey;
                            // otherwise VNPT_HSM_TT78.cancelInv uses url3 and fkey. Both return a
                            // text reply that is tested below.
                            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            {
                                result = FastEInvoiceService.FastEInvoiceCall.EIDestroy(urlFastService, CustomerID, networkKey, Partner, Account, ACpass, username, pass, url2, fkey,language);
                            }
                            else
                            {
                                result = VNPT_HSM_TT78.cancelInv(url3, Account, ACpass, username, pass, fkey);
                            }
                            // A reply counts as success only when its first colon-separated part
                            // is "OK" in any letter case, as in EIUpdateCustomer. Otherwise the
                            // trimmed reply becomes the message.
                            if (result.Split(new string[] { ":" }, StringSplitOptions.None)[0].Trim().ToUpper().Equals("OK"))
                            {
                                DataRow dr = dsResult.Tables[1].NewRow();
                                dr["key"] = 0;
                                dr["xml_inv"] = "OK";
                                dsResult.Tables[1].Rows.Add(dr);
                            }
                            else
                            {
                                DataRow dr = dsResult.Tables[0].NewRow();
                                dr["error_code"] = -10;
                                dr["mess_text"] = result.Trim();
                                dsResult.Tables[0].Rows.Add(dr);
                            }
                        }
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        dsResult = ThaiSon.HuyHoaDon(url, Account, ACpass, xml_inv, key);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        dsResult = MInvoice.DeleteInvoices(proxyServer, url, Account, ACpass, username, pass, Data);
                        break;
                    //Bphongdulieu  
                    case (int)enumNhaCungCap.BPhongDulieu:
                        // When Type_HD is exactly "INVOICES" and the table named Master has more
                        // than one row, FInvoice gets the DataSet and the certificate; otherwise
                        // only fkey is sent. An empty _type_hd therefore takes the fkey path, and
                        // when the type is "INVOICES" Data must contain a Master table.
                        if (Type_HD == "INVOICES" && Data.Tables["Master"].Rows.Count > 1)
                            dsResult = FInvoice.EIDestroy(Data, chung_thuc);//2 hóa đơn
                        else
                            dsResult = FInvoice.EIDestroy(fkey);//1 hóa đơn 
                        break;
                    case (int)enumNhaCungCap.Minvoice:
                        string mau = string.Empty;
                        string seri = string.Empty;
                        string sohd = string.Empty;
                        // Both columns are read before the option check, so they must exist even
                        // when MInvoice_TT78 is used, which needs only the key.
                        mau = Data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
                        seri = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            dsResult = MInvoice2.CancelInvoice(proxyServer,url, Data, Account, ACpass,mau,seri,key);
                        else
                            dsResult = MInvoice_TT78.CancelInvoice(url, Account, ACpass, key);
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        dsResult = ThaiSon2.HuyHoaDon(url, Account, ACpass, xml_inv, key);
                        break;
                    //ShihmaiTech
                    case (int)enumNhaCungCap.ShihmaiTech:
                        dsResult = SInvoice.CancelInvoice(url, Data, Account, ACpass, key);
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsResult.Tables[0].NewRow();
                dr["error_code"] = -10;
                dr["mess_text"] = ex.Message;
                dsResult.Tables[0].Rows.Add(dr);
            }

            return dsResult;
        }
        /// <summary>
        /// Uploads an invoice before publishing. It takes two credential pairs, Account_/ACpass_
        /// and Account/ACpass. VNPT.ImportInvWithPattern and VNPT_HSM_TT78 receive both pairs; the
        /// other calls receive only the second.
        /// </summary>
        public static DataSet EIImportInv(int Partner, String proxyServer, String url,
                                                String Account_, String ACpass_, String Account, String ACpass, DataSet data, int convert, bool isToken,string _type_hd)
        {
            DataSet dsResult = new DataSet();
            string xml_inv = string.Empty, mess_text = string.Empty;
            string key = data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            string mau = string.Empty;
            string seri = string.Empty;
            dsResult = InvoiceFunc.DataResStruct(dsResult);
            string pass_xml = string.Empty;
            // The first password is decrypted in this copy, so ACpass_ keeps its stored value.
            // VNPT_HSM_TT78 receives that stored value, while VNPT.ImportInvWithPattern gets the
            // decrypted copy.
            string tempACPass = ACpass_;
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                bool isVnptHsm= true;
                if (JalroTra.StartupBase.SysObj.GetOption("M_SD_TOKEN").ToString().Trim().Equals("0"))
                     isVnptHsm = false;
                // The check is skipped only when M_SD_TOKEN is "0" and M_TT_AD_HDDT is "2"; in
                // that case ACpass and tempACPass are passed on without decryption.
                if (!isVnptHsm && JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                {
                    //Không check
                }
                else
                {
                    dsResult = CheckPass(dsResult, ref ACpass, ref tempACPass);
                    
                }
            }
            if (dsResult.Tables[0].Rows.Count > 0)
                return dsResult;
            switch (Partner)
            {
                //Thai Son
                case (int)enumNhaCungCap.ThaiSon:
                    ThaiSon.Password = ACpass;
                    ThaiSon.UserName = Account;
                    break;
                //Thai Son 2
                case (int)enumNhaCungCap.ThaiSon2:
                    ThaiSon2.Password = ACpass;
                    ThaiSon2.UserName = Account;
                    break;
            }
            try
            {
                // Built with isToken and 10 for every partner, including those that only report an
                // error or do nothing, and then handed to GetXml at the end.
                xml_inv = InvoiceFunc.GenerateInvoicesXML(Partner, data, isToken, 10);
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:
                        mau = data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
                        seri = data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                        // VNPT is called under option "1", or under option "2" with a token;
                        // there, M_PATTERN_VNPT "1" adds pattern, serial and the first credential
                        // pair. Any other case sends the DataSet to VNPT_HSM_TT78 with a 0
                        // argument.
                        if(JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1") || (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2")&&isToken))
                        {
                            if (JalroTra.StartupBase.SysObj.GetOption("M_PATTERN_VNPT").ToString().Trim().Equals("1"))
                                dsResult = VNPT.ImportInvWithPattern(proxyServer, url, Account_, tempACPass, Account, ACpass, xml_inv, convert, mau, seri);
                            else
                                dsResult = VNPT.ImportInv(proxyServer, url, Account, ACpass, xml_inv, convert);
                        }    
                        else
                        {
                            dsResult = VNPT_HSM_TT78.ImportInvWithPattern(data,proxyServer, url, Account, ACpass, Account_, ACpass_, mau, seri, key, 0, convert,_type_hd);
                        }    
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        dsResult = ThaiSon.ImportThongTinHoaDon(url, Account, ACpass, xml_inv, key);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                    // Bkav falls through to the Minvoice label, so both get the same not-supported
                    // error row.
                    case (int)enumNhaCungCap.Minvoice:
                        DataRow dr = dsResult.Tables[0].NewRow();
                        dr["error_code"] = -10;
                        dr["mess_text"] = "Nhà cung cấp Minvoice không hỗ trợ import hóa đơn lên trước!";
                        dsResult.Tables[0].Rows.Add(dr);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:

                        // BPhongDulieu makes no call and returns the empty structure.
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        // ThaiSon2 replaces the XML with one built with 0 and _type_hd and sends
                        // it through XuatHoaDonDienTu, the same call publishing uses. GetXml then
                        // receives this second XML.
                        xml_inv = InvoiceFunc.GenerateInvoicesXML(Partner, data, isToken, 0,_type_hd);
                        dsResult = ThaiSon2.XuatHoaDonDienTu(url, Account, ACpass, xml_inv, key);
                        break;

                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsResult.Tables[0].NewRow();
                dr["error_code"] = -10;
                dr["mess_text"] = ex.Message;
                dsResult.Tables[0].Rows.Add(dr);
            }
            InvoiceFunc.GetXml(xml_inv, ref dsResult);
            return dsResult;
        }
        /// <summary>
        /// Without the invoice type: _type_hd is left empty, the default InvoiceFunc.GenerateInvoicesXML takes.
        /// </summary>
        public static DataSet EIImportInv(int Partner, string proxyServer, string url, string Account, string ACpass, DataSet data, int convert, bool isToken)
        {
            return EIImportInv(Partner, proxyServer, url, Account, ACpass, data, convert, isToken, string.Empty);
        }
        /// <summary>
        /// A variant with one credential pair that compares Partner with bare numbers. Since pass
        /// starts empty, only ACpass is decrypted, and of the options only M_PATTERN_VNPT is read.
        /// </summary>
        public static DataSet EIImportInv(int Partner, string proxyServer, string url, string Account, string ACpass, DataSet data, int convert, bool isToken, string _type_hd)
        {
            DataSet _dsResult = new DataSet();
            var xmlValue = string.Empty;
            var key = data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            var pattern = string.Empty;
            var serial = string.Empty;
            _dsResult = InvoiceFunc.DataResStruct(_dsResult);
            string pass = string.Empty;
            if (!Partner.Equals(4))
            {
                _dsResult = CheckPass(_dsResult, ref ACpass, ref pass);
            }
            if (_dsResult.Tables[0].Rows.Count > 0)
            {
                return _dsResult;
            }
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

                // Built with isToken, 10 and "" for every partner; case 6 rebuilds it with 0 and
                // _type_hd.
                xmlValue = InvoiceFunc.GenerateInvoicesXML(Partner, data, isToken, 10, "");
                switch (Partner)
                {
                    case 1://VNPT
                        pattern = data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
                        serial  = data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                        if (JalroTra.StartupBase.SysObj.GetOption("M_PATTERN_VNPT").ToString().Trim().Equals("1"))
                            _dsResult = VNPT.ImportInvWithPattern(proxyServer, url, Account, ACpass, xmlValue, convert, pattern, serial);
                        else
                            _dsResult = VNPT.ImportInv(proxyServer, url, Account, ACpass, xmlValue, convert);
                        break;
                    case 2://ThaiSon
                        _dsResult = ThaiSon.ImportThongTinHoaDon(url, Account, ACpass, xmlValue, key);
                        break;
                    // Cases 3 and 5 both return the same not-supported error; case 4 returns the
                    // empty structure.
                    case 3://Minvoice
                        DataRow _drow = _dsResult.Tables[0].NewRow();
                        _drow["error_code"] = -10;
                        _drow["mess_text"] = "Nhà cung cấp Minvoice không hỗ trợ import hóa đơn lên trước!";
                        _dsResult.Tables[0].Rows.Add(_drow);
                        break;
                    case 4://FPT
                        break;
                    case 5://Minvoice2
                        DataRow _drow2 = _dsResult.Tables[0].NewRow();
                        _drow2["error_code"] = -10;
                        _drow2["mess_text"] = "Nhà cung cấp Minvoice không hỗ trợ import hóa đơn lên trước!";
                        _dsResult.Tables[0].Rows.Add(_drow2);
                        break;
                    case 6://ĐÁ
                        xmlValue = InvoiceFunc.GenerateInvoicesXML(Partner, data, isToken, 0, _type_hd);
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
            InvoiceFunc.GetXml(xmlValue, ref _dsResult);
            return _dsResult;
        }
        /// <summary>
        /// Forwards empty so_ct_hddt, pattern and so_seri_hddt, which only the VNPT_HSM_TT78 and
        /// SInvoice paths below use.
        /// </summary>
        public static String EIDownloadInv(int Partner, String proxyServer, String url1, String url2, String url3, String fkey, String Account, String ACpass/*Pass cho tất cả*/, String userName, String userPass, String file_name, String ma_hd, string convertname, string _type_hd)
        {
            return EIDownloadInv(Partner, proxyServer, url1, url2, url3, fkey, Account, ACpass, userName, userPass, file_name, ma_hd, convertname, _type_hd, string.Empty, string.Empty, string.Empty);
        }
        /// <summary>
        /// Downloads an invoice file and returns the provider's string. The same string carries
        /// CheckPass's message or the exception text on failure. Minvoice has no case here, so it
        /// gets an empty string.
        /// </summary>
        public static String EIDownloadInv(int Partner, String proxyServer, String url1, String url2, String url3, String fkey, String Account, String ACpass/*Pass cho tất cả*/, String userName, String userPass, String file_name, String ma_hd, string convertname, string _type_hd, string so_ct_hddt, string pattern,string so_seri_hddt)
        {
            String result = string.Empty;
            Type_HD = _type_hd;
            DataSet r = new DataSet();
            r = InvoiceFunc.DataResStruct(r);
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                r = CheckPass(r, ref ACpass, ref userPass);
            }
            if (r.Tables[0].Rows.Count > 0)
                return r.Tables[0].Rows[0]["mess_text"].ToString().Trim();
            try
            {
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:
                        // Unless M_SD_TOKEN is "0", VNPT downloads by fkey from url3. With "0",
                        // option "1" does the same, and any other option uses VNPT_HSM_TT78 with
                        // url2 and the invoice's pattern, serial and number.
                        bool isVnptHsm = true;
                        if (JalroTra.StartupBase.SysObj.GetOption("M_SD_TOKEN").ToString().Trim().Equals("0"))
                            isVnptHsm = false;
                        if (isVnptHsm==true)
                        {
                            result = VNPT.DownloadInvPDFFkeyNoPay(proxyServer, url3, fkey, Account, ACpass, file_name, convertname);
                        }   
                        else
                        {
                            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            {
                                result = VNPT.DownloadInvPDFFkeyNoPay(proxyServer, url3, fkey, Account, ACpass, file_name, convertname);
                            }
                            else
                            {
                                result = VNPT_HSM_TT78.DownloadPDF(url2, fkey, Account, ACpass, file_name, pattern, so_seri_hddt, so_ct_hddt, convertname);
                            }
                        }    
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        // ThaiSon and ThaiSon2 download by ma_hd from url1 without any
                        // credentials.
                        result = ThaiSon.DownHoaDon(url1, ma_hd);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        // Bkav downloads through MInvoice with both credential pairs and
                        // file_name.
                        result = MInvoice.DownloadInvoices(proxyServer, url1, Account, ACpass, fkey, userName, userPass, file_name);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        result = FInvoice.EIDownloadInv(fkey, file_name, convertname);
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        result = ThaiSon2.DownHoaDon(url1, ma_hd);
                        break;
                    //ShihmaiTech
                    case (int)enumNhaCungCap.ShihmaiTech:
                        result = SInvoice.DownloadPDF(url1, Account, ACpass, so_ct_hddt, pattern, so_seri_hddt, fkey);
                        break;
                }
            }
            catch (Exception ex)
            {
                result = ex.Message.Trim();
            }
            return result;
        }
        /// <summary>
        /// Works like EIDownloadInv, with three differences: VNPT always uses url3 whatever the
        /// options, Minvoice fetches XML by fkey through MInvoice_TT78, and ShihmaiTech converts
        /// using the date ngay_hd.
        /// </summary>
        public static String EIDownloadInv3(int Partner, String proxyServer, String url1, String url2, String url3, String fkey, String Account, String ACpass/*Pass cho tất cả*/, String userName, String userPass, String file_name, String ma_hd, string convertname, string _type_hd, string so_ct_hddt, string pattern, string so_seri_hddt, string ngay_hd)
        {
            String result = string.Empty;
            Type_HD = _type_hd;
            DataSet r = new DataSet();
            r = InvoiceFunc.DataResStruct(r);
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                r = CheckPass(r, ref ACpass, ref userPass);
            }
            if (r.Tables[0].Rows.Count > 0)
                return r.Tables[0].Rows[0]["mess_text"].ToString().Trim();
            try
            {
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:
                        result = VNPT.DownloadInvPDFFkeyNoPay(proxyServer, url3, fkey, Account, ACpass, file_name, convertname);
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        result = ThaiSon.DownHoaDon(url1, ma_hd);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        result = MInvoice.DownloadInvoices(proxyServer, url1, Account, ACpass, fkey, userName, userPass, file_name);
                        break;
                    case (int)enumNhaCungCap.Minvoice:
                        result = MInvoice_TT78.DownloadXML(url1, Account, ACpass, fkey);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        result = FInvoice.EIDownloadInv(fkey, file_name, convertname);
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        result = ThaiSon2.DownHoaDon(url1, ma_hd);
                        break;
                    //ShihmaiTech
                    case (int)enumNhaCungCap.ShihmaiTech:
                        result = SInvoice.ConvertPDF(url1, Account, ACpass, so_ct_hddt, pattern, so_seri_hddt, fkey, ngay_hd, convertname);
                        break;
                }
            }
            catch (Exception ex)
            {
                result = ex.Message.Trim();
            }
            return result;
        }
        /// <summary>
        /// Forwards empty so_ct_hddt, ngay_hddt and so_seri_hddt, which only the ShihmaiTech case
        /// uses.
        /// </summary>
        public static String EIDownloadInv2(int Partner, String proxyServer, String url1, String url2, String url3, String fkey, String Account, String ACpass/*Pass cho tất cả*/, String userName, String userPass, String file_name, String ma_hd, string convertname, string _type_hd, DataSet Data)
        {
            return EIDownloadInv2(Partner, proxyServer, url1, url2, url3, fkey, Account, ACpass, userName, userPass, file_name, ma_hd, convertname, _type_hd, Data, string.Empty, string.Empty, string.Empty);
        }
        /// <summary>
        /// Works like EIDownloadInv3, except that Minvoice and ThaiSon2 read from Data and
        /// ShihmaiTech downloads XML by number, date and serial. VNPT always uses url3.
        /// </summary>
        public static String EIDownloadInv2(int Partner, String proxyServer, String url1, String url2, String url3, String fkey, String Account, String ACpass/*Pass cho tất cả*/, String userName, String userPass, String file_name, String ma_hd, string convertname, string _type_hd, DataSet Data, string so_ct_hddt, string ngay_hddt,string so_seri_hddt)
        {
            String result = string.Empty;
            Type_HD = _type_hd;
            DataSet r = new DataSet();
            r = InvoiceFunc.DataResStruct(r);
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                r = CheckPass(r, ref ACpass, ref userPass);
            }
            if (r.Tables[0].Rows.Count > 0)
                return r.Tables[0].Rows[0]["mess_text"].ToString().Trim();
            try
            {
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:
                        result = VNPT.DownloadInvPDFFkeyNoPay(proxyServer, url3, fkey, Account, ACpass, file_name, convertname);
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        result = ThaiSon.DownHoaDon(url1, ma_hd);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        result = MInvoice.DownloadInvoices(proxyServer, url1, Account, ACpass, fkey, userName, userPass, file_name);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        result = FInvoice.EIDownloadInv(fkey, file_name, convertname);
                        break;
                    case (int)enumNhaCungCap.Minvoice:
                        string mau = string.Empty;
                        string seri = string.Empty;
                        string so_ct = string.Empty;
                        // All four columns are read from the first row before the option check, so
                        // Data must contain them whichever Minvoice path runs.
                        mau = Data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
                        seri = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                        so_ct = Data.Tables[0].Rows[0]["so_ct_hddt"].ToString().Trim();
                        string stt_rec = Data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
                        // Option "1" calls MInvoice2.DownloadPdfBase64 with pattern, serial and
                        // number; otherwise MInvoice_TT78 fetches by stt_rec alone.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                        {
                            result = MInvoice2.DownloadPdfBase64(proxyServer, url1, fkey, Account, ACpass,mau,seri,file_name,so_ct,stt_rec);
                        }
                        else
                        {
                            result = MInvoice_TT78.DownloadInvoice(url1, Account, ACpass, stt_rec);
                        }
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        result = ThaiSon2.DownHoaDon(url1, ma_hd, Data);
                        break;
                    //ShihmaiTech
                    case (int)enumNhaCungCap.ShihmaiTech:
                        result = SInvoice.DownloadXML(url1, Account, ACpass, so_ct_hddt, ngay_hddt, fkey, so_seri_hddt);
                        break;
                }
            }
            catch (Exception ex)
            {
                result = ex.Message.Trim();
            }
            return result;
        }
        /// <summary>
        /// Downloads several invoices by a list of fkeys and invoice numbers. It runs CheckPass for
        /// every partner, BPhongDulieu included. Only VNpt and BPhongDulieu make a call; the other
        /// partners return the empty structure.
        /// </summary>
        public static DataSet EIDownloadListInv(int Partner, String proxyServer, String url1, String url2, String url3, String Listfkey, String Account, String ACpass/*Pass cho tất cả*/, String userName, String userPass, String ListInvNo, String ma_hd)
        {
            DataSet dsResult = new DataSet();
            dsResult = InvoiceFunc.DataResStruct(dsResult);
            dsResult = CheckPass(dsResult, ref ACpass, ref userPass);
            if (dsResult.Tables[0].Rows.Count > 0)
                return dsResult;
            try
            {
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:
                        dsResult = VNPT.DownloadListInv(proxyServer, url3, Listfkey, Account, ACpass, ListInvNo);
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        dsResult = FInvoice.EIDownloadListInv();
                        break;
                    case (int)enumNhaCungCap.Minvoice:
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsResult.Tables[0].NewRow();
                dr["error_code"] = -10;
                dr["mess_text"] = ex.Message;
                dsResult.Tables[0].Rows.Add(dr);
            }
            return dsResult;
        }
        /// <summary>
        /// Looks up invoices at the provider by fkeys, date range, pattern and serial, or by rows
        /// of data. CheckDup calls it with stt_rec as listFkey, its portal address as url3 and null
        /// data.
        /// </summary>
        public static DataSet EIGetListInv(int Partner, String proxyServer, String url1, String url2, String url3, String Account, String ACpass/*Pass cho tất cả*/, String username, String pass, String listFkey, String pattern, String serial, String fromDate, String toDay, DataTable data,string _type_hd)
        {
            DataSet dsResult = new DataSet();
            dsResult = InvoiceFunc.DataResStruct(dsResult);
            Type_HD = _type_hd;
            if (string.IsNullOrEmpty(Type_HD)) Type_HD = "INVOICES";
            if (!Partner.Equals((int)enumNhaCungCap.BPhongDulieu))
            {
                dsResult = CheckPass(dsResult, ref ACpass, ref pass);
            }
            if (dsResult.Tables[0].Rows.Count > 0)
                return dsResult;
            try
            {
                switch (Partner)
                {
                    //VNPT
                    case (int)enumNhaCungCap.VNpt:

                        // VNpt reads from url3 and switches to url2 only when M_TT_AD_HDDT is "2"
                        // and M_SD_TOKEN is "0".
                        string _url = url3;
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2") && JalroTra.StartupBase.SysObj.GetOption("M_SD_TOKEN").ToString().Trim().Equals("0"))
                            _url = url2;
                        dsResult = VNPT.GetListInvbyFkey(proxyServer, _url, Account, ACpass, listFkey);
                        break;
                    //Thai Son
                    case (int)enumNhaCungCap.ThaiSon:
                        // ThaiSon and ThaiSon2 search by fromDate and toDay as well as by the
                        // fkeys.
                        dsResult = ThaiSon.GetListInvbyFkey(url1, fromDate, toDay, Account, ACpass, listFkey);
                        break;
                    //Bkav
                    case (int)enumNhaCungCap.Bkav:
                        dsResult = MInvoice.CheckInfoInvoices(proxyServer, url1, listFkey, Account, ACpass, username, pass, string.Empty, pattern, serial);
                        break;
                    //Bphongdulieu
                    case (int)enumNhaCungCap.BPhongDulieu:
                        dsResult = FInvoice.EIGetListInv(data);
                        break;
                    case (int)enumNhaCungCap.Minvoice:
                        // Minvoice needs a non-null data table with a first row. Option "1" looks
                        // up by so_ct and stt_rec; otherwise the lookup uses stt_rec alone.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            dsResult = MInvoice2.GetInvoice(proxyServer, url1, Account, ACpass, pattern, serial, data.Rows[0]["so_ct"].ToString().Trim(),data.Rows[0]["stt_rec"].ToString());
                        else
                            dsResult = MInvoice_TT78.GetInvoice(url1, Account, ACpass, data.Rows[0]["stt_rec"].ToString());
                        break;
                    //Thai Son 2
                    case (int)enumNhaCungCap.ThaiSon2:
                        dsResult = ThaiSon2.GetListInvbyFkey(url1, fromDate, toDay, Account, ACpass, listFkey);
                        break;
                    //ShihmaiTech
                    case (int)enumNhaCungCap.ShihmaiTech:
                        dsResult = SInvoice.GetInvbyFkey(url1, Account, ACpass, pattern, serial, listFkey);
                        break;
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsResult.Tables[0].NewRow();
                dr["error_code"] = -10;
                dr["mess_text"] = ex.Message;
                dsResult.Tables[0].Rows.Add(dr);
            }
            return dsResult;
        }
        /// <summary>
        /// Decrypts each non-empty password in place with InvoiceFunc.Decrypt, so the caller's
        /// variables hold plain text afterwards. A decrypted value whose first colon-separated part
        /// is "ERR" counts as failure: one -10 row is added and the method returns at once, so pass
        /// is left untouched when ACpass fails. An empty string passes through with no error.
        /// </summary>
        private static DataSet CheckPass(DataSet _dsResult, ref String ACpass, ref String pass)
        {
            if (ACpass != String.Empty)
            {
                ACpass = InvoiceFunc.Decrypt(ACpass);
                if (ACpass.Split(':').Count() > 0 && ACpass.Split(':')[0].Equals("ERR"))
                {
                    DataRow dr = _dsResult.Tables[0].NewRow();
                    dr["error_code"] = -10;
                    dr["mess_text"] = "Mật khẩu tài khoản dịch vụ khai báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(dr);
                    return _dsResult;
                }
            }
            if (pass != String.Empty)
            {
                pass = InvoiceFunc.Decrypt(pass);
                if (pass.Split(':').Count() > 0 && pass.Split(':')[0].Equals("ERR"))
                {
                    DataRow dr = _dsResult.Tables[0].NewRow();
                    dr["error_code"] = -10;
                    dr["mess_text"] = "Mật khẩu tài khoản người dùng khai báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(dr);
                    return _dsResult;
                }
            }
            return _dsResult;
        }
        /// <summary>
        /// Only tests that the values decrypt with FastEInvoiceService's scheme. Each result is
        /// discarded and the arguments are passed by value, so callers keep the encrypted strings.
        /// The network key is tested only when ACpass is non-empty. The order is network key,
        /// service password, user password, and the first exception adds its row and returns
        /// without keeping the exception's text.
        /// </summary>
        private static DataSet CheckPass(DataSet _dsResult, string ACpass, string pass, string networkKey)
        {
            string temp_encrypt_string = string.Empty;
            if (ACpass != String.Empty)
            {
                try
                {
                    temp_encrypt_string = FastEInvoiceService.EInvoiceService.DecryptString(networkKey);
                }
                catch
                {
                    DataRow dr = _dsResult.Tables[0].NewRow();
                    dr["error_code"] = -10;
                    dr["mess_text"] = "Khóa bảo mật báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(dr);
                    return _dsResult;
                }
            }
            if (ACpass != String.Empty)
            {
                try
                {
                    temp_encrypt_string = FastEInvoiceService.EInvoiceService.DecryptString(ACpass);
                }
                catch
                {
                    DataRow dr = _dsResult.Tables[0].NewRow();
                    dr["error_code"] = -10;
                    dr["mess_text"] = "Mật khẩu tài khoản dịch vụ khai báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(dr);
                    return _dsResult;
                }
            }
            if (pass != String.Empty)
            {
                try
                {
                    temp_encrypt_string = FastEInvoiceService.EInvoiceService.DecryptString(pass);
                }
                catch
                {
                    DataRow dr = _dsResult.Tables[0].NewRow();
                    dr["error_code"] = -10;
                    dr["mess_text"] = "Mật khẩu tài khoản người dùng khai báo không đúng!";
                    _dsResult.Tables[0].Rows.Add(dr);
                    return _dsResult;
                }
            }
            return _dsResult;
        }
        /// <summary>
        /// The statement that stores a connection's keys in the e-invoice service's form (the form
        /// the validating CheckPass reads with DecryptString): the network key in mk_tk, the
        /// service password in mk_tk_hddt and the user password in pass_hddt of tkhddt, for the
        /// connection ma_kn. The values go in as parameters; the caller runs the command.
        /// </summary>
        public static SqlCommand Info(string ma_kn, string networkKey, string servicePass, string password)
        {
            // The command is created with no connection, so the caller must assign one before
            // executing it. AddWithValue gives each parameter a string type.
            SqlCommand cmd = new SqlCommand("UPDATE tkhddt SET mk_tk = @mk_tk, mk_tk_hddt = @mk_tk_hddt, pass_hddt = @pass_hddt WHERE ma_kn = @ma_kn");
            cmd.Parameters.AddWithValue("@ma_kn", ma_kn);
            // Each value is encrypted separately with EncryptString, the scheme that the
            // validating CheckPass and CheckDup reverse with DecryptString.
            cmd.Parameters.AddWithValue("@mk_tk", FastEInvoiceService.EInvoiceService.EncryptString(networkKey));
            cmd.Parameters.AddWithValue("@mk_tk_hddt", FastEInvoiceService.EInvoiceService.EncryptString(servicePass));
            cmd.Parameters.AddWithValue("@pass_hddt", FastEInvoiceService.EInvoiceService.EncryptString(password));
            return cmd;
        }

        /// <summary>
        /// Lets the user pick a certificate from the current user's personal store in a modal
        /// dialog, with Vietnamese texts when M_LAN is "V" and English otherwise. Returns the
        /// chosen certificate, or null when the dialog closes without a choice, and closes the
        /// store either way.
        /// </summary>
        public static X509Certificate2 GetCertificate()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certCollection = store.Certificates;
            X509Certificate2 currentCert = null;
            String title = string.Empty;
            String message = string.Empty;
            if (JalroTra.StartupBase.M_LAN.Equals("V"))
            {
                title = "Danh sách chữ ký số";
                message = "Hãy chọn một chứng thư số";
            }
            else
            {
                title = "List of digital certificate";
                message = "Please choose a digital certificate";
            }
            X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(certCollection, title, message, X509SelectionFlag.SingleSelection);
            if (scollection.Count > 0)
            {
                // SingleSelection yields at most one certificate, so the first element is the
                // user's choice.
                X509Certificate2Enumerator enumerator = scollection.GetEnumerator();
                enumerator.MoveNext();
                currentCert = enumerator.Current;
            }
            store.Close();
            return currentCert;
        }
        /// <summary>
        /// Signs a base64 hash with the certificate's RSA private key, naming the algorithm by the
        /// identifier VNPT.GetHashAlgorithmName returns for that hash. Returns the base64
        /// signature, or an empty string when the certificate or key is null or any step throws,
        /// for example when the key is not an RSACryptoServiceProvider and the cast fails.
        /// </summary>
        private static String SignHashCert(X509Certificate2 current, String hashValue)
        {
            String result = String.Empty;
            try
            {
                if (current == null)
                    return string.Empty;
                RSACryptoServiceProvider rSACryptoServiceProvider = null;
                rSACryptoServiceProvider = (RSACryptoServiceProvider)current.PrivateKey;
                if (rSACryptoServiceProvider == null)
                    return string.Empty;
                // The hash arrives as base64 and must decode to raw bytes whose length suits the
                // named algorithm, or SignHash throws and the catch returns an empty string.
                byte[] rgbHash = Convert.FromBase64String(hashValue);
                string strOID = VNPT.GetHashAlgorithmName(hashValue);
                byte[] data = rSACryptoServiceProvider.SignHash(rgbHash, strOID);
                return Convert.ToBase64String(data);
            }
            catch (Exception)
            {
                result = String.Empty;
            }
            return result;
        }
        /// <summary>
        /// Asks the provider whether stt_rec is already known by passing it to EIGetListInv as an
        /// fkey. Callers treat Tables[0] rows as a lookup error and Tables[1] rows as an existing
        /// invoice. DecryptString is called outside any try here, so its exception reaches the
        /// caller's catch.
        /// </summary>
        private static DataSet CheckDup(int ma_ncc, string Account, string Acpass, string username, string pass,string stt_rec, string proxyServer, string urlPortalService, string pattern,string serial)
        {
            // The passwords arrive in FastEInvoiceService's form and are re-encrypted into
            // InvoiceFunc's form, because EIGetListInv's ref CheckPass decrypts them with
            // InvoiceFunc.Decrypt.
            pass = FastEInvoiceService.EInvoiceService.DecryptString(pass);
            pass = InvoiceFunc.Encrypt(pass);
            Acpass = FastEInvoiceService.EInvoiceService.DecryptString(Acpass);
            Acpass = InvoiceFunc.Encrypt(Acpass);
            // Passes the stored Type_HD back; EIGetListInv stores it again and turns an empty
            // value into "INVOICES".
            DataSet ds = EInvoice.EIGetListInv(ma_ncc, proxyServer,string.Empty,string.Empty,urlPortalService,Account,Acpass,username,pass,stt_rec,pattern,serial,string.Empty,string.Empty,null,Type_HD);
            return ds;
        }
    }
}
