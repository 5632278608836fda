/*
 * Wraps a remote e-invoice web service: publishing invoices by signing a server-computed hash with
 * a local certificate, adjusting or replacing invoices, cancelling, importing, downloading PDF or
 * HTML copies, querying invoice status and updating customers. Most operations build a positional
 * parameter array, call EvreDex.EInvoice.Util.Invoke, and turn the text reply into a DataSet whose
 * first table holds error rows and whose second holds result rows, so callers tell failure by rows
 * in the first table. Replies starting with "ERR" are turned into messages through the dmloi_hddt
 * table by tbError. Signed publishing runs in a fixed order: getHashInvWithToken creates the
 * invoice and returns its hash, SignHashCert signs it, the publish or adjust call sends the
 * signature, and rolBackWithToken is called with the invoice id whenever an error row was added.
 * When option M_TT_AD_HDDT is "2", patterns sent out get the M_PATTERN_VNPT_TT78 suffix and
 * patterns read back have it stripped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Security.Cryptography;
using System.Threading;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JalroTra;

namespace FA11Einvoice
{
    /// <summary>
    /// Stateless helper class: every member is static and works only on its arguments, system
    /// options and the database, so calls can be made in any order except the hash, sign, publish
    /// sequence described on the publish methods.
    /// </summary>
    class VNPT
    {
        #region Phát hành hóa đơn với Token

        /// <summary>
        /// First step of signed publishing and adjusting: sends the invoice XML and receives the
        /// hash the server computed for it, returning one result row with pattern, serial, key,
        /// idInv, hashValue and the original XML. On any error row it rolls the created invoice
        /// back before returning, so callers only need to check the first table and can return it
        /// unchanged.
        /// </summary>
        private static DataSet getHashInvWithToken(string proxyServer, string url, string Account, string ACpass, string xmlInvData, string username, string pass, string serialCert, int type, string pattern, string serial, string InvNo, int convert )
        {
            // Pattern suffix rule used throughout: with option "2", a pattern "P" and a system
            // variable value "V" become "P/V", while a pattern that already contains a slash is
            // left as it is, so applying the rule twice never adds a second suffix.
            string M_PATTERN_VNPT_TT78 = JalroTra.StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78").ToString().Trim();
            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                pattern = pattern.Contains("/") ? pattern : pattern + "/" + M_PATTERN_VNPT_TT78;
            DataSet dsRes = new DataSet();
            // DataResStruct prepares the two tables used below: index 0 receives error rows
            // (error_code, mess_text) and index 1 receives result rows.
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string nameSpace = "PublishService";
            string action = "getHashInvWithToken";
            string fkey = string.Empty;
            string id = string.Empty;
            try
            {
                // The lookup key joins pattern, serial and number with semicolons; with pattern
                // "P/V", serial "S" and an empty number it is "P/V;S;". With an empty pattern the
                // key stays empty.
                if (pattern!= string.Empty)
                    fkey = string.Format("{0};{1};{2}", pattern, serial, InvNo);
                // Positional arguments; their order must match the remote getHashInvWithToken
                // operation, so insert or remove items only together with the service signature.
                object[] _params = new object[] { Account, ACpass, xmlInvData, username, pass, serialCert, type, fkey, pattern, serial, convert };
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                // A null reply is treated as an error below, but a non-null blank reply falls
                // through both branches and leaves both tables empty.
                if (res != null && !string.IsNullOrEmpty(res.ToString().Trim()))
                {
                    // Any reply whose first three letters are "ERR" in any case is an error code;
                    // anything else is parsed as XML.
                    if (!res.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        StringReader srHash = new StringReader(res.ToString());
                        DataSet dsHash = new DataSet();
                        // The hash reply is XML whose first inferred table carries one invoice
                        // row; ReadXml turns its child elements into columns such as idInv and
                        // hashValue.
                        dsHash.ReadXml(srHash);

                        DataRow drHash = dsRes.Tables[1].NewRow();

                        // Captured before the row is filled so that, if a later cast or column
                        // lookup throws, the rollback after the catch still knows which invoice
                        // the server created.
                        id = (string)dsHash.Tables[0].Rows[0]["idInv"];

                        drHash["mau_hddt"] = (string)dsHash.Tables[0].Rows[0]["pattern"];
                        drHash["so_seri_hddt"] = (string)dsHash.Tables[0].Rows[0]["serial"];
                        drHash["key"] = (string)dsHash.Tables[0].Rows[0]["key"];
                        drHash["idInv"] = (string)dsHash.Tables[0].Rows[0]["idInv"];
                        drHash["hashValue"] = (string)dsHash.Tables[0].Rows[0]["hashValue"];

                        // The original XML is kept on the result row so the caller can store
                        // exactly what was sent.
                        drHash["xml_inv"] = xmlInvData;

                        dsRes.Tables[1].Rows.Add(drHash);
                    }
                    else
                    {
                        // Maps the error code through dmloi_hddt and logs the request XML with the
                        // action name.
                        tbError(ref dsRes, res, xmlInvData, action);
                    }
                }
                else if (res == null)
                {
                    // A null reply gets the generic -200 "invalid input" row from tbError.
                    tbError(ref dsRes, res, xmlInvData, action);
                }
            }
            catch (Exception exc)
            {
                // Exceptions (network failure, malformed XML, missing columns) become a -200 row
                // carrying the exception text, which also triggers the rollback below.
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = exc.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            //Nếu publish false thì tbError đã add rồi ko add nữa để chạy rolback
            if (dsRes.Tables[0].Rows.Count > 0)
                rolBackWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, id);

            // On success the first table is empty and the second holds exactly one hash row; on
            // failure the first table holds one row.
            return dsRes;
        }

        /// <summary>
        /// Short form for callers with a single service address: the second and third addresses are
        /// passed empty, so preview downloads would go to an empty address.
        /// </summary>
        public static DataSet PublishInvWithToken(string proxyServer, string url, string Account, string ACpass, string username, string pass, string pattern, string serial, X509Certificate2 chung_thuc, string xmlInvData0, string key, int type, int convert)
        {
            return PublishInvWithToken(proxyServer, url, "", "", Account, ACpass, username, pass, pattern, serial, chung_thuc, xmlInvData0, key, type, convert);
        }

        /// <summary>
        /// Publishes a new invoice with a local certificate. Order: create and hash with
        /// getHashInvWithToken; stop there on error or in preview mode; fetch the hash again by key
        /// with getHashInv; sign it; send the signature with publishInvWithToken; roll back if that
        /// fails. url serves publishing and url3 serves the preview PDF download; url2 is not used
        /// here.
        /// </summary>
        public static DataSet PublishInvWithToken(string proxyServer, string url, string url2, string url3, string Account, string ACpass, string username, string pass, string pattern, string serial, X509Certificate2 chung_thuc, string xmlInvData0, string key, int type, int convert)
        {
            string M_PATTERN_VNPT_TT78 = JalroTra.StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78").ToString().Trim();
            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                pattern = pattern.Contains("/") ? pattern : pattern + "/" + M_PATTERN_VNPT_TT78;
            try
            {
                // Overwrites invoices.log in the user's temp folder with the last XML sent; any
                // write failure is ignored so logging can never stop publishing.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), xmlInvData0);
            }
            catch (Exception)
            {
            }

            //Serial Certificate
            string SerialNumber = string.Empty;
            // Without a certificate the serial stays empty and SignHashCert later returns an empty
            // signature.
            if (chung_thuc != null)
                SerialNumber = chung_thuc.SerialNumber.ToString();
            string InvNo = string.Empty;
            string id = string.Empty;

            //Get hashvalue
            DataSet dsRes = new DataSet();
            // InvNo is still empty here, so the lookup key built inside is "pattern;serial;".
            dsRes = getHashInvWithToken(proxyServer, url, Account, ACpass, xmlInvData0, username, pass, SerialNumber, type, pattern, serial, InvNo, convert);
            // Errors from the hash step are returned as they are; that method has already rolled
            // back. In preview mode (EInfo.IsPreview == 1) the invoice is not signed and the PDF
            // download result is returned instead, using the key the caller passed.
            if (dsRes != null && dsRes.Tables.Count > 0 && dsRes.Tables[0].Rows.Count > 0)
                return dsRes;
            else if (EInfo.IsPreview == 1)
                return downloadNewInvPDFFkey(proxyServer, url3, key, username, pass);
            
            // A fresh result set is used so the hash row from the first step does not appear in
            // the publish result.
            dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string nameSpace = "PublishService";
            string action = "publishInvWithToken";
            try
            {
                // Asks again for the hash of the invoice identified by the caller's key; the reply
                // is expected as Invoices/Inv nodes with key, idInv and hashValue.
                string strHash = getHashInv(proxyServer, url, Account, ACpass, username, pass, SerialNumber, key, pattern);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strHash);
                XmlNodeList nodes = xmlDoc.SelectNodes("/Invoices/Inv");

                string hashData = string.Empty;
                // If several Inv nodes come back, each overwrites the previous values, so only the
                // last node is signed and published. With no nodes, key keeps the caller's value
                // and id and hashData stay empty.
                foreach (XmlNode node in nodes)
                {
                    key = node["key"].InnerText;
                    id = node["idInv"].InnerText;
                    hashData = node["hashValue"].InnerText;
                }
                // The base64 hash is replaced by the base64 RSA signature; the hash is passed as
                // raw bytes, so the server does not hash it again.
                hashData = SignHashCert(chung_thuc, hashData);
                // Signature envelope: certificate serial, invoice key and idInv identify what was
                // signed. Values are inserted as they are, without XML escaping.
                string strParam = "<Invoices><SerialCert>{0}</SerialCert><Inv><key>{1}</key><idInv>{2}</idInv><signValue>{3}</signValue></Inv></Invoices>";
                strParam = string.Format(strParam, SerialNumber, key, id, hashData);
                object[] _params = new object[] { Account, ACpass, strParam, username, pass, pattern, serial };
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                if (res != null && !string.IsNullOrEmpty(res.ToString().Trim()))
                {
                    if (!res.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        // A success reply looks like "OK:P/V;S-K_12": the text after the first
                        // colon is split on ";" into pattern and a second part, and that part on
                        // "-" into serial "S" and on "_" into token "K" and number "12".
                        string monitor = res.ToString().Split(':')[1];
                        string s = monitor.Split(';')[0];
                        string pattern2 = s.Trim();
                        // Strips the suffix added on the way out, so "P/V" is stored as "P";
                        // patterns with a different suffix keep it.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                        {
                            if (pattern2.Contains("/"))
                            {
                                pattern2 = pattern2.Replace("/" + M_PATTERN_VNPT_TT78, "");
                            }
                        }
                        string serial2 = monitor.Split(';')[1].Split('-')[0];
                        string Token = monitor.Split(';')[1].Split('-')[1].Split('_')[0];
                        string Inv_No = monitor.Split(';')[1].Split('-')[1].Split('_')[1];

                        DataRow drMat = dsRes.Tables[1].NewRow();
                        drMat["mau_hddt"] = pattern2;
                        drMat["so_seri_hddt"] = serial2;
                        // With option "1" the number is left-padded to seven digits, "12" becoming
                        // "0000012"; otherwise it is stored exactly as returned.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            drMat["so_ct_hddt"] = Inv_No.PadLeft(7, '0');
                        else
                            drMat["so_ct_hddt"] = Inv_No; 
                        // The token from the reply, not the caller's key, is stored as the invoice
                        // key.
                        drMat["key"] = Token;

                        dsRes.Tables[1].Rows.Add(drMat);
                    }
                    else
                    {
                        // Error replies are logged with the signature envelope rather than the
                        // invoice XML.
                        tbError(ref dsRes, res, strParam, action);
                    }
                }
                else
                {
                    tbError(ref dsRes, res, strParam, action);
                }
            }
            catch (Exception exc)
            {
                // Includes failures while parsing the success reply, for example a reply missing
                // the "-" or "_" separators, which throws an index exception.
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = exc.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            // Any error row at this point, from the reply or an exception, rolls back the invoice
            // created by the hash step, using the idInv read from getHashInv (empty if that read
            // had not happened).
            if (dsRes.Tables[0].Rows.Count > 0)
                rolBackWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, id);

            return dsRes;
        }
        /// <summary>
        /// Downloads the PDF of an invoice by key and offers to save and open it; used by
        /// PublishInvWithToken in preview mode. Known error codes become message rows without an
        /// error code; a base64 reply is saved through a dialog.
        /// </summary>
        public static DataSet downloadNewInvPDFFkey(string proxyServer, string url, string key, string user, string pass)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string nameSpace = "PortalService";
            string action = "downloadNewInvPDFFkey";
            string mess = string.Empty;
            object[] _params = new object[] { key, user, pass };
            object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
            if (res != null)
            {
                // The first five characters identify codes such as "ERR:1"; the reply must be at
                // least five characters long for Substring to succeed.
                switch (res.ToString().Substring(0, 5).Trim().ToUpper())
                {
                    case "ERR:1":
                        mess = "(VNPT) - Tài khoản đăng nhập sai hoặc không có quyền ServiceRole!";
                        break;
                    case "ERR:2":
                        mess = "(VNPT) - Fkey truyền lên rỗng!";
                        break;
                    case "ERR:4":
                        mess = "(VNPT) - Không tìm thấy dải thông báo phát hành!";
                        break;
                    case "ERR:6":
                        mess = "(VNPT) - Không tìm thấy hóa đơn!";
                        break;
                    case "ERR:7":
                        mess = "(VNPT) - User name không phù hợp, không tìm thấy thông tin công ty tương ứng cho user!";
                        break;
                    // Anything not matched above is treated as file content only if it passes the
                    // base64 check; otherwise nothing is saved and, with mess still empty, no
                    // error row is added.
                    default:
                        try
                        {
                            // Base64 text has a length that is a multiple of four and only
                            // letters, digits, "+", "/" and up to three trailing "=". A
                            // 44-character reply passes the length test while a 42-character one
                            // does not.
                            if (res.ToString().Length % 4 == 0 && Regex.IsMatch(res.ToString(), "^[a-zA-Z0-9\\+/]*={0,3}$"))
                            {
                                byte[] Content = Convert.FromBase64String(res.ToString());
                                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                                // Suggested name is the key followed by the current date in the
                                // current culture's short date format in parentheses; slashes in
                                // the date become dashes so they are not taken as folders.
                                saveFileDialog1.FileName = string.Format("{0}_{1}", key, "(" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")");
                                saveFileDialog1.Filter = "PDF|*.pdf";
                                saveFileDialog1.Title = "Save a file";
                                // ValidateNames is true by default, so the suggested name is
                                // normally kept.
                                if (saveFileDialog1.ValidateNames == false)
                                {
                                    saveFileDialog1.FileName = "";
                                }
                                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                                {
                                    if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                                    {
                                        // Overwrites the chosen file if it exists.
                                        File.WriteAllBytes(saveFileDialog1.FileName, Content);

                                        //Mo file PDF
                                        if (File.Exists(saveFileDialog1.FileName))
                                        {
                                            // Opens the saved PDF with the program associated with
                                            // the file type through the shell.
                                            Process.Start(saveFileDialog1.FileName);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Failures while decoding, saving or opening become message rows
                            // without an error code.
                            DataRow drError = dsRes.Tables[0].NewRow();
                            drError["mess_text"] = exc.Message;
                            dsRes.Tables[0].Rows.Add(drError);
                        }
                        break;
                }
            }
            else mess = "Dữ liệu đầu vào không hợp lệ!";
            // Collected error messages are added once, after the switch, as a single row.
            if (mess != string.Empty)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["mess_text"] = mess;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }
        #endregion


        #region Điều chỉnh hóa đơn

        /// <summary>
        /// Short form with empty second and third addresses and no status; with no status the
        /// preview branch returns an empty result.
        /// </summary>
        public static DataSet AdjustReplaceInvWithToken(string proxyServer, string url, string Account, string ACpass, string username, string pass, string pattern, string serial, string InvNo, X509Certificate2 chung_thuc, string xmlInvData0, int type, int convert, string key)
        {
            return AdjustReplaceInvWithToken(proxyServer, url, "", "", Account, ACpass, username, pass, pattern, serial, InvNo, chung_thuc, xmlInvData0, type, convert, key, "", null);
        }

        /// <summary>
        /// Adjusts or replaces an existing invoice, identified by pattern, serial and InvNo, with a
        /// new signed invoice. In preview mode st chooses the unsigned adjust or replace preview on
        /// url2; otherwise it follows the same hash, sign, send, rollback order as publishing,
        /// sending the old invoice identity along with the signature.
        /// </summary>
        public static DataSet AdjustReplaceInvWithToken(string proxyServer, string url, string url2, string url3, string Account, string ACpass, string username, string pass, string pattern, string serial, string InvNo, X509Certificate2 chung_thuc, string xmlInvData0, int type, int convert, string key, string key_dctt, int? st )
        {
            string M_PATTERN_VNPT_TT78 = JalroTra.StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78").ToString().Trim();
            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                pattern = pattern.Contains("/") ? pattern : pattern + "/" + M_PATTERN_VNPT_TT78;
            try
            {
                // Same overwrite-only log as publishing; a failure is ignored.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "invoices.log"), xmlInvData0);
            }
            catch (Exception)
            {
            }

            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            // Preview mode never creates or signs anything on the server through this class; it
            // only asks for an HTML preview.
            if (EInfo.IsPreview == 1)
            {
                // st is compared with the IsChg and isRep values of EInfo.InvoicesStatus; any
                // other value, including null, returns the empty result set.
                if(st == (int) EInfo.InvoicesStatus.IsChg)
                    return AdjustInvoiceNoPublish(proxyServer, url2, Account, ACpass, xmlInvData0, username, pass, key, key_dctt, convert, pattern, serial);
                else if (st == (int)EInfo.InvoicesStatus.isRep)
                    return ReplaceInvoiceNoPublish(proxyServer, url2, Account, ACpass, xmlInvData0, username, pass, key, key_dctt, convert, pattern, serial);
                else
                    return dsRes;
            }
            //Serial Certificate
            string SerialNumber = string.Empty;
            if (chung_thuc != null)
                SerialNumber = chung_thuc.SerialNumber.ToString();

            //Get hashvalue
            DataSet dsRes_hash = new DataSet();
            // Here InvNo is the old invoice's number, so the lookup key becomes
            // "pattern;serial;number" of the invoice being adjusted or replaced.
            dsRes_hash = getHashInvWithToken(proxyServer, url, Account, ACpass, xmlInvData0, username, pass, SerialNumber, type, pattern, serial, InvNo, convert);
            // Errors from the hash step are returned directly; the hash step has already rolled
            // back.
            if (dsRes_hash != null && dsRes_hash.Tables.Count > 0 && dsRes_hash.Tables[0].Rows.Count > 0)
                return dsRes_hash;

            string id = string.Empty;
            string nameSpace = "PublishService";
            string action = "AdjustReplaceInvWithToken";
            try
            {
                string hashData = string.Empty;
                // Uses the single hash row returned by the first step, unlike publishing, which
                // fetches the hash a second time.
                key = dsRes_hash.Tables[1].Rows[0]["key"].ToString();
                id = dsRes_hash.Tables[1].Rows[0]["idInv"].ToString();
                hashData = dsRes_hash.Tables[1].Rows[0]["hashValue"].ToString();
                hashData = SignHashCert(chung_thuc, hashData);
                // Old pattern, serial and signature are wrapped in CDATA so their characters are
                // not read as markup; the old number and key are inserted as they are. The element
                // name NoOlde is sent exactly as written and must match the service.
                string strParam = "<Invoices><SerialCert>{0}</SerialCert><PatternOld><![CDATA[{1}]]></PatternOld><SerialOld><![CDATA[{2}]]></SerialOld><NoOlde>{3}</NoOlde><Inv><key>{4}</key><idInv>{5}</idInv><signValue><![CDATA[{6}]]></signValue></Inv></Invoices>";
                // The pattern sent as the old pattern is the suffixed form produced at the start
                // of this method.
                strParam = string.Format(strParam, SerialNumber, pattern, serial, InvNo, key, id, hashData);
                // Unlike publishing, this call includes the type argument before pattern and
                // serial.
                object[] _params = new object[] { Account, ACpass, strParam, username, pass, type, pattern, serial };
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                if (res != null && !string.IsNullOrEmpty(res.ToString().Trim()))
                {
                    if (!res.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        // Adjust replies use three semicolon fields: "OK:P/V;S;K_12" gives pattern
                        // "P/V", serial "S", token "K" and number "12".
                        string monitor = res.ToString().Split(':')[1];
                        string s = monitor.Split(';')[0];
                        string pattern2 = s.Trim();
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                        {
                            if (pattern2.Contains("/"))
                            {
                                pattern2 = pattern2.Replace("/" + M_PATTERN_VNPT_TT78, "");
                            }
                        }
                        // The serial is the whole second field here, with no "-" split as in
                        // publishing.
                        string serial2 = monitor.Split(';')[1];
                        string Token = monitor.Split(';')[2].Split('_')[0];
                        string Inv_No = monitor.Split(';')[2].Split('_')[1];
                        DataRow drMat = dsRes.Tables[1].NewRow();
                        drMat["mau_hddt"] = pattern2;
                        drMat["so_seri_hddt"] = serial2;
                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                            drMat["so_ct_hddt"] = Inv_No.PadLeft(7, '0');
                        else
                            drMat["so_ct_hddt"] = Inv_No;
                        drMat["key"] = Token;

                        dsRes.Tables[1].Rows.Add(drMat);
                    }
                    else
                    {
                        tbError(ref dsRes, res, strParam, action);
                    }
                }
                else
                {
                    tbError(ref dsRes, res, strParam, action);
                }
            }
            catch (Exception exc)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = exc.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            // The rollback uses the idInv read from the hash row; if the exception came before
            // that read, id is still empty.
            if (dsRes.Tables[0].Rows.Count > 0)
                rolBackWithToken(proxyServer, url, Account, ACpass, username, pass, pattern, id); // ID Rolback

            return dsRes;
        }

        /// <summary>
        /// Asks the service for an HTML preview of an adjusting invoice without publishing it, and
        /// offers to save and open the HTML. Known error codes become message rows; any other reply
        /// that does not start with "ERR" is the preview itself.
        /// </summary>
        public static DataSet AdjustInvoiceNoPublish(string proxyServer, string url, string Account, string ACpass, string xmlInvData, string username, string pass, string key, string fkey, int convert, string pattern, string serial)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string nameSpace = "BusinessService";
            string action = "AdjustInvoiceNoPublish";
            string mess = string.Empty;
            // The trailing null fills the last parameter of the remote operation; fkey is the
            // lookup key of the invoice being adjusted.
            object[] _params = new object[] { Account, ACpass, xmlInvData, username, pass, fkey, convert, pattern, serial, null };
            object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
            if (res != null)
            {
                // Codes are matched on the first five characters after trimming, so a reply
                // shorter than five characters throws before the switch.
                switch (res.ToString().Substring(0, 5).Trim().ToUpper())
                {
                    case "ERR:1":
                        mess = "(VNPT) - Tài khoản đăng nhập sai hoặc không có quyền!";
                        break;
                    case "ERR:2":
                        // fkey may hold several semicolon-separated keys; with one key the code
                        // means the invoice does not exist, with more it means previews of several
                        // invoices at once are not possible.
                        if (fkey.Split(';').Length == 1)
                            mess = "(VNPT) - Hóa đơn cần điều chỉnh không tồn tại!";
                        else mess = "Không thể xem trước cho cùng lúc nhiều hóa đơn cần điều chỉnh!";
                        break;
                    case "ERR:3":
                        mess = "(VNPT) - Dữ liệu xml đầu vào không đúng quy định!";
                        break;
                    case "ERR:5":
                        mess = "(VNPT) - Có lỗi trong quá trình tạo mới hóa đơn điều chỉnh!";
                        break;
                    case "ERR:6":
                        mess = "(VNPT) - Dải hóa đơn cũ đã hết!";
                        break;
                    case "ERR:7":
                        mess = "(VNPT) - User name không phù hợp, không tìm thấy company tương ứng cho user!";
                        break;
                    case "ERR:8":
                        mess = "(VNPT) - Hóa đơn cần điều chỉnh đã bị thay thế. Không thể điều chỉnh được nữa!";
                        break;
                    case "ERR:9":
                        mess = "(VNPT) - Trạng thái hóa đơn không được điều chỉnh!";
                        break;
                    default:
                        try
                        {
                            // Unlisted "ERR" codes fall here and get the generic invalid-input
                            // message.
                            if (res.ToString().Substring(0, 3).Trim().ToUpper() != "ERR")
                            {
                                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                                saveFileDialog1.FileName = string.Format("{0}_{1}", key, "(" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")");
                                // The preview is written as text, so it is saved with an html
                                // filter.
                                saveFileDialog1.Filter = "HTML|*.html";
                                saveFileDialog1.Title = "Save a file";
                                if (saveFileDialog1.ValidateNames == false)
                                {
                                    saveFileDialog1.FileName = "";
                                }
                                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                                {
                                    if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                                    {
                                        File.WriteAllText(saveFileDialog1.FileName, res.ToString());

                                        if (File.Exists(saveFileDialog1.FileName))
                                        {
                                            Process.Start(saveFileDialog1.FileName);
                                        }
                                    }
                                }
                            }
                            else
                                mess = "Dữ liệu đầu vào không hợp lệ!";
                        }
                        catch (Exception exc)
                        {
                            DataRow drError = dsRes.Tables[0].NewRow();
                            drError["mess_text"] = exc.Message;
                            dsRes.Tables[0].Rows.Add(drError);
                        }
                        break;
                }
            }
            else mess = "Dữ liệu đầu vào không hợp lệ!";
            // At most one error row is added for the whole call.
            if (mess != string.Empty)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["mess_text"] = mess;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }

        /// <summary>
        /// Same flow as AdjustInvoiceNoPublish but for a replacing invoice: calls
        /// ReplaceInvoiceNoPublish, has its own messages for codes 2, 5, 8 and 9, and saves the
        /// HTML preview through a dialog.
        /// </summary>
        public static DataSet ReplaceInvoiceNoPublish(string proxyServer, string url, string Account, string ACpass, string xmlInvData, string username, string pass, string key, string fkey, int convert, string pattern, string serial)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string nameSpace = "BusinessService";
            string action = "ReplaceInvoiceNoPublish";
            string mess = string.Empty;
            object[] _params = new object[] { Account, ACpass, xmlInvData, username, pass, fkey, convert, pattern, serial, null };
            object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
            if (res != null)
            {
                switch (res.ToString().Substring(0, 5).Trim().ToUpper())
                {
                    case "ERR:1":
                        mess = "(VNPT) - Tài khoản đăng nhập sai hoặc không có quyền!";
                        break;
                    case "ERR:2":
                        // One key means the invoice to replace does not exist; several keys mean a
                        // multi-invoice preview was requested.
                        if (fkey.Split(';').Length == 1)
                            mess = "(VNPT) - Không tồn tại hóa đơn cần thay thế!";
                        else mess = "Không thể xem trước cho cùng lúc nhiều hóa đơn cần điều chỉnh!";
                        break;
                    case "ERR:3":
                        mess = "(VNPT) - Dữ liệu xml đầu vào không đúng quy định!";
                        break;
                    case "ERR:5":
                        mess = "(VNPT) - Có lỗi trong quá trình tạo mới hóa đơn thay thế!";
                        break;
                    case "ERR:6":
                        mess = "(VNPT) - Dải hóa đơn cũ đã hết!";
                        break;
                    case "ERR:7":
                        mess = "(VNPT) - User name không phù hợp, không tìm thấy company tương ứng cho user!";
                        break;
                    case "ERR:8":
                        mess = "(VNPT) - Hóa đơn đã được thay thế rồi. Không thể thay thế nữa!";
                        break;
                    case "ERR:9":
                        mess = "(VNPT) - Trạng thái hóa đơn không được thay thế!";
                        break;
                    default:
                        try
                        {
                            // Unlisted "ERR" codes get the generic invalid-input message instead
                            // of a saved file.
                            if (res.ToString().Substring(0, 3).Trim().ToUpper() != "ERR")
                            {
                                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                                saveFileDialog1.FileName = string.Format("{0}_{1}", key, "(" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")");
                                saveFileDialog1.Filter = "HTML|*.html";
                                saveFileDialog1.Title = "Save a file";
                                if (saveFileDialog1.ValidateNames == false)
                                {
                                    saveFileDialog1.FileName = "";
                                }
                                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                                {
                                    if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                                    {
                                        File.WriteAllText(saveFileDialog1.FileName, res.ToString());

                                        if (File.Exists(saveFileDialog1.FileName))
                                        {
                                            Process.Start(saveFileDialog1.FileName);
                                        }
                                    }
                                }
                            }
                            else mess = "Dữ liệu đầu vào không hợp lệ!";
                        }
                        catch (Exception exc)
                        {
                            DataRow drError = dsRes.Tables[0].NewRow();
                            drError["mess_text"] = exc.Message;
                            dsRes.Tables[0].Rows.Add(drError);
                        }
                        break;
                }
            }
            else mess = "Dữ liệu đầu vào không hợp lệ!";
            if (mess != string.Empty)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["mess_text"] = mess;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }

        #endregion

        #region Hủy hóa đơn

        /// <summary>
        /// Cancels one invoice identified by the first row of the first table in Data, which must
        /// have mau_hddt, so_seri_hddt, so_ct_hddt and stt_rec. Success is only the exact reply
        /// "OK"; the result row echoes the invoice identity with stt_rec as key and "OK" in
        /// xml_inv. No rollback is involved.
        /// </summary>
        public static DataSet CancelInvoiceWithToken(string proxyServer, string url, String Account, String ACpass, String username, String password, DataSet Data)
        {
            string pattern = string.Empty, serial = string.Empty, soct = string.Empty;
            // Only the first row is read; further rows in Data are ignored.
            pattern = Data.Tables[0].Rows[0]["mau_hddt"].ToString().Trim();
            string M_PATTERN_VNPT_TT78 = JalroTra.StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78").ToString().Trim();
            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                pattern = pattern.Contains("/") ? pattern : pattern + "/" + M_PATTERN_VNPT_TT78;
            serial = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
            // The number is parsed as an integer to drop leading zeros, so "0000012" is sent as
            // "12"; a non-numeric value throws here, before the try block, so it reaches the
            // caller as an exception.
            soct = int.Parse(Data.Tables[0].Rows[0]["so_ct_hddt"].ToString().Trim()).ToString().Trim();

            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string nameSpace = "PublishService";
            string action = "CancelInvoiceWithToken";
            // Serial is wrapped in CDATA; the number is numeric and needs no escaping.
            string strParam = string.Format("<Invoices><Inv><Serial><![CDATA[{0}]]></Serial><InvNo>{1}</InvNo></Inv></Invoices>", serial, soct);
            try
            {
                object[] _params = new object[] { Account, ACpass, strParam, username, password, pattern };
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                // Case and surrounding spaces are ignored. A null reply throws inside the try and
                // becomes a -200 row.
                if (res.ToString().Trim().ToUpper().Equals("OK"))
                {
                    DataRow drMat = dsRes.Tables[1].NewRow();
                    // The pattern stored here keeps the suffix added above; it is not stripped as
                    // in the publish methods.
                    drMat["mau_hddt"] = pattern;
                    drMat["so_seri_hddt"] = serial;
                    // Same padding rule as publishing: seven digits with option "1", unpadded
                    // otherwise.
                    if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                        drMat["so_ct_hddt"] = soct.PadLeft(7, '0');
                    else
                        drMat["so_ct_hddt"] = soct;
                    drMat["key"] = Data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
                    drMat["xml_inv"] = "OK";
                    dsRes.Tables[1].Rows.Add(drMat);
                }
                else
                {
                    tbError(ref dsRes, res, strParam, action);
                }
            }
            catch (Exception exc)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = exc.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }

        #endregion

        #region Import Invoice

        /// <summary>
        /// Imports invoice XML without signing and returns the assigned pattern, serial and key;
        /// the invoice number is not part of the reply, so so_ct_hddt is left empty.
        /// </summary>
        public static DataSet ImportInv(string proxyServer, string url, String username, String password, String xmlInvData, int convert)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string nameSpace = "PublishService";
            string action = "ImportInv";
            try
            {
                // This operation takes no account credentials, only the service user and password.
                object[] _params = new object[] { xmlInvData, username, password, convert };
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                if (res != null && !string.IsNullOrEmpty(res.ToString().Trim()))
                {
                    if (!res.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        // A success reply such as "OK:P;S-K" gives pattern "P", serial "S" and key
                        // "K". The pattern is stored as returned, without suffix stripping.
                        string monitor = res.ToString().Split(':')[1];
                        string pattern = monitor.Split(';')[0];
                        string serial = monitor.Split(';')[1].Split('-')[0];
                        string Token = monitor.Split(';')[1].Split('-')[1];
                        DataRow drMat = dsRes.Tables[1].NewRow();
                        drMat["mau_hddt"] = pattern;
                        drMat["so_seri_hddt"] = serial;
                        drMat["so_ct_hddt"] = string.Empty;
                        drMat["key"] = Token;
                        dsRes.Tables[1].Rows.Add(drMat);
                    }
                    else
                    {
                        // Errors are logged with the invoice XML sent.
                        tbError(ref dsRes, res, xmlInvData, action);
                    }
                }
                else
                {
                    tbError(ref dsRes, res, xmlInvData, action);
                }
            }
            catch (Exception exc)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = exc.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }

        /// <summary>
        /// Imports invoice XML into a given pattern and serial. With option "2" the pattern gets
        /// its suffix, the operation name changes to ImportInvByPattern and the account credentials
        /// are prepended to the arguments; otherwise the older ImportInvWithPattern call without
        /// them is used.
        /// </summary>
        public static DataSet ImportInvWithPattern(string proxyServer, string url, string Account, string ACpass, String username, String password, String xmlInvData, int convert, string pattern, string serial)
        {
            string M_PATTERN_VNPT_TT78 =JalroTra.StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78").ToString().Trim();
            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                pattern = pattern.Contains("/") ? pattern : pattern + "/" + M_PATTERN_VNPT_TT78;
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string nameSpace = "PublishService";
            string action = "ImportInvWithPattern";
            // The option is read again at each decision point, so both the action name and the
            // argument list switch together.
            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                action = "ImportInvByPattern";
            try
            {
                object[] _params = new object[] { xmlInvData, username, password, pattern, serial, convert };
                // The longer list adds Account and ACpass in front; the remaining order is the
                // same as the short list.
                if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                    _params = new object[] { Account, ACpass, xmlInvData, username, password, pattern, serial, convert };
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                if (res != null && !string.IsNullOrEmpty(res.ToString().Trim()))
                {
                    if (!res.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                    {
                        // Same "OK:P;S-K" reply layout as ImportInv; the returned pattern is
                        // stored with any suffix it carries.
                        string monitor = res.ToString().Split(':')[1];
                        string pattern2 = monitor.Split(';')[0];
                        string serial2 = monitor.Split(';')[1].Split('-')[0];
                        string Token = monitor.Split(';')[1].Split('-')[1];
                        DataRow drMat = dsRes.Tables[1].NewRow();
                        drMat["mau_hddt"] = pattern2;
                        drMat["so_seri_hddt"] = serial2;
                        drMat["so_ct_hddt"] = string.Empty;
                        drMat["key"] = Token;
                        dsRes.Tables[1].Rows.Add(drMat);
                    }
                    else
                    {
                        tbError(ref dsRes, res, xmlInvData, action);
                    }
                }
                else
                {
                    tbError(ref dsRes, res, xmlInvData, action);
                }
            }
            catch (Exception exc)
            {
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = exc.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }

        /// <summary>
        /// Older overload without account credentials; always calls ImportInvWithPattern with the
        /// pattern unchanged and uses the short tbError overload, which neither logs the request
        /// nor uses the Sql helper.
        /// </summary>
        public static DataSet ImportInvWithPattern(string proxyServer, string url, string username, string password, string xmlInvData, int convert, string pattern, string serial)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string service_name = "PublishService";
            string func_name = "ImportInvWithPattern";

            try
            {
                object[] param = new object[] { xmlInvData, username, password, pattern, serial, convert };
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
                        // The short tbError looks up the code through SysObj and does not write a
                        // request log.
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
        #endregion

        #region Download hóa đơn 
        /// <summary>
        /// Downloads one invoice by key and returns a status string rather than a DataSet: "OK"
        /// after a successful decode or HTML reply, an error message, or empty when a non-base64
        /// reply matches no code. With convertname empty it fetches a PDF through the generated
        /// hsmp proxy; otherwise it requests the converted HTML form with convertForVerifyFkey.
        /// </summary>
        public static String DownloadInvPDFFkeyNoPay(String proxyServer, String url, String fkey, String userName, String userPass, string file_name, string convertname)
        {
            DataSet dsRes = new DataSet();
            // This result set is prepared but never returned; results are reported only through
            // the string.
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            string mess = string.Empty;
            if (string.IsNullOrEmpty(convertname))
            {
                // The generated proxy is called directly, so proxyServer is not used on this
                // branch.
                object res = new FA11Einvoice.hsmp.PortalService { Url = url }.downloadInvPDFFkeyNoPay(fkey, userName, userPass);
                if (res != null)
                {
                    // Matched without Trim, unlike the other download methods; a reply shorter
                    // than five characters throws here, outside any try block.
                    switch (res.ToString().Substring(0, 5).ToUpper())
                    {
                        case "ERR:1":
                            mess = "(VNPT) - Tên đăng nhập hoặc mật khẩu không đúng!";
                            break;
                        case "ERR:6":
                            mess = "(VNPT) - Không tìm thấy hóa đơn!";
                            break;
                        default:
                            try
                            {
                                if (res.ToString().Length % 4 == 0 && Regex.IsMatch(res.ToString(), "^[a-zA-Z0-9\\+/]*={0,3}$"))
                                {
                                    byte[] Content = Convert.FromBase64String(res.ToString());
                                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                                    string strFileTemp = file_name;
                                    // Quotes and dots in the supplied name become underscores, so
                                    // a name like A.B gives "A_B" followed by a space and the
                                    // dated part in parentheses.
                                    strFileTemp = strFileTemp.Replace('"', '_').Replace(".", "_");
                                    strFileTemp = strFileTemp + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
                                    saveFileDialog1.FileName = strFileTemp;

                                    saveFileDialog1.Filter = "PDF|*.pdf";
                                    saveFileDialog1.Title = "Save a file";
                                    if (saveFileDialog1.ValidateNames == false)
                                    {
                                        saveFileDialog1.FileName = "";
                                    }
                                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                                    {
                                        if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                                        {
                                            File.WriteAllBytes(saveFileDialog1.FileName, Content);

                                            //Mo file PDF
                                            if (File.Exists(saveFileDialog1.FileName))
                                            {
                                                Process.Start(saveFileDialog1.FileName);
                                            }
                                        }
                                    }
                                    // Set whenever the reply decodes, even if the user cancels the
                                    // save dialog.
                                    mess = "OK";
                                }
                            }
                            catch (Exception exc)
                            {
                                mess = exc.Message;
                            }
                            break;
                    }
                }
                else mess = "Dữ liệu đầu vào không hợp lệ!";
            }
            else
            {
                // Conversion branch: the reply is the converted invoice as text, saved as HTML;
                // convertname only selects this branch and is not sent.
                string nameSpace = "PortalService";
                string action = "convertForVerifyFkey";
                object[] _params = new object[] { fkey, userName, userPass };
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                if (res != null)
                {
                    switch (res.ToString().Substring(0, 5).ToUpper())
                    {
                        case "ERR:1":
                            mess = "(VNPT) - Tên đăng nhập hoặc mật khẩu không đúng!";
                            break;
                        case "ERR:2":
                            mess = "(VNPT) - Chuỗi token không chính xác!";
                            break;
                        case "ERR:5":
                            mess = "(VNPT) - Có lỗi xảy ra!";
                            break;
                        case "ERR:6":
                            mess = "(VNPT) - Không tìm thấy hóa đơn!";
                            break;
                        case "ERR:8":
                            mess = "(VNPT) - Hóa đơn đã chuyển đổi!";
                            break;
                        default:
                            try
                            {
                                // Any reply not matching a listed code is treated as the HTML
                                // document, including unlisted "ERR" codes.
                                SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                                string strFileTemp = file_name;
                                strFileTemp = strFileTemp.Replace('"', '_').Replace(".", "_");
                                strFileTemp = strFileTemp + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
                                saveFileDialog1.FileName = strFileTemp;

                                saveFileDialog1.Filter = "HTML|*.html";
                                saveFileDialog1.Title = "Save a file";
                                if (saveFileDialog1.ValidateNames == false)
                                {
                                    saveFileDialog1.FileName = "";
                                }
                                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                                {
                                    if (!string.IsNullOrEmpty(saveFileDialog1.FileName))
                                    {
                                        File.WriteAllText(saveFileDialog1.FileName, res.ToString());

                                        if (File.Exists(saveFileDialog1.FileName))
                                        {
                                            Process.Start(saveFileDialog1.FileName);
                                        }
                                    }
                                }
                                // Also "OK" when the dialog is cancelled.
                                mess = "OK";
                            }
                            catch (Exception exc)
                            {
                                mess = exc.Message;
                            }
                            break;
                    }
                }
                else mess = "Dữ liệu đầu vào không hợp lệ!";
            }
            // Callers compare this string with "OK" to know whether the download worked.
            return mess;
        }

        /// <summary>
        /// Downloads PDFs for several keys into one folder. First pass calls the service for each
        /// key and records "key|number|status|payload" lines; then a folder dialog is shown once
        /// and the second pass writes every successful PDF there. Returns its own two tables:
        /// errors and per-key results with key, result and status.
        /// </summary>
        public static DataSet DownloadListInv(String proxyServer, String url, String Listfkey, String userName, String userPass, String ListInvNo)
        {
            // This result set is built here instead of by DataResStruct and has different columns,
            // so callers must read key, result and status.
            DataSet dsRes = new DataSet();
            DataTable tblRes = new DataTable();
            tblRes.Columns.Add("error_code");
            tblRes.Columns.Add("mess_text");
            tblRes.Columns.Add("xml_inv");
            dsRes.Tables.Add(tblRes);
            dsRes.Tables[0].TableName = "Table Error";

            DataTable tblRes1 = new DataTable();
            tblRes1.Columns.Add("key");
            tblRes1.Columns.Add("result");
            tblRes1.Columns.Add("status");
            dsRes.Tables.Add(tblRes1);
            dsRes.Tables[1].TableName = "Table Result";
            List<string> t_result = new List<string>();
            string nameSpace = "PortalService";
            string action = "downloadInvPDFFkeyNoPay";
            string mess = string.Empty;
            // Keys and numbers are matched by position; both lists are semicolon-separated.
            string[] arrFkey = Listfkey.Split(';');
            string[] arrInvNo = ListInvNo.Split(';');
            int max = arrFkey.Count();
            for (int i = 0; i < max; i++)
            {
                var currentFkey = arrFkey[i];
                // The number defaults to the key itself, so if ListInvNo has fewer entries the
                // index exception is swallowed and the key names the file.
                var curInvNo = currentFkey;
                try
                {
                    curInvNo = arrInvNo[i];
                }
                catch
                {
                }
                mess = string.Empty;
                object[] _params = new object[] { currentFkey, userName, userPass };
                // One service call per key, made sequentially; one key's failure does not stop the
                // others.
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                if (res != null)
                {
                    switch (res.ToString().Substring(0, 5).Trim().ToUpper())
                    {
                        case "ERR:1":
                            mess = "(VNPT) - Tên đăng nhập hoặc mật khẩu không đúng!";
                            break;
                        case "ERR:6":
                            mess = "(VNPT) - Không tìm thấy hóa đơn!";
                            break;
                        default:
                            try
                            {
                                // Only a base64 reply counts as "OK"; any other reply not matching
                                // a code leaves mess empty and is recorded as ERR with an empty
                                // payload.
                                if (res.ToString().Length % 4 == 0 && Regex.IsMatch(res.ToString(), "^[a-zA-Z0-9\\+/]*={0,3}$"))
                                {
                                    mess = "OK";
                                }
                            }
                            catch (Exception exc)
                            {
                                mess = exc.Message;
                            }
                            break;
                    }
                }
                else mess = "Dữ liệu đầu vào không hợp lệ!";
                // Record layout: key, number, "OK" or "ERR", then the base64 PDF or the error
                // message. Keys, numbers or messages containing "|" would shift the fields read
                // back below.
                t_result.Add(string.Format("{0}|{1}|{2}|{3}", currentFkey, curInvNo, (mess.Equals("OK") ? mess : "ERR"), (mess.Equals("OK") ? res.ToString() : mess)));
            }
            string fBrowse = string.Empty;
            // Shown after all downloads, so the user chooses the folder once; if it is cancelled
            // the folder stays empty and files are written relative to the current working
            // directory.
            FolderBrowserDialog NewFormPaper = new FolderBrowserDialog();
            DialogResult result = NewFormPaper.ShowDialog();
            if (result == DialogResult.OK) fBrowse = NewFormPaper.SelectedPath;

            foreach (string s in t_result)
            {
                string key = s.Split('|')[0];
                string res = s.Split('|')[3];
                string status = s.Split('|')[2];
                string curInvNo = s.Split('|')[1];
                DataRow brs = dsRes.Tables[1].NewRow();
                brs["key"] = key;
                // File name is the invoice number plus the dated part in parentheses; GetPDF adds
                // ".pdf" and cleans the name.
                string output = Path.Combine(fBrowse, string.Format("{0}_{1}", curInvNo, "(" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")"));
                // For successful records the result is whatever GetPDF returns: the same base64
                // text when writing worked, or the exception text when it failed.
                brs["result"] = status.ToString().Trim().Equals("OK") ? GetPDF(res.ToString().Trim(), output) : res;
                // A written file returns the input unchanged, so a mismatch means GetPDF reported
                // an exception and the status becomes "ERR"; error records keep "ERR".
                brs["status"] = status.ToString().Trim().Equals("OK") && !brs["result"].ToString().Equals(res.ToString().Trim()) ? "ERR" : status;
                dsRes.Tables[1].Rows.Add(brs);
            }
            return dsRes;
        }

        /// <summary>
        /// Decodes base64 PDF content and writes it next to the given path, returning the content
        /// itself on success or the exception message on failure; DownloadListInv tells the two
        /// apart by comparing with its input.
        /// </summary>
        private static string GetPDF(string ContrainFile, string file_name)
        {
            try
            {
                byte[] data = Convert.FromBase64String(ContrainFile);
                // Only the file-name part is cleaned: quotes and dots become underscores and
                // ".pdf" is appended, so "12_(x.y)" in a folder becomes "12_(x_y).pdf" there.
                file_name = string.Format("{0}.pdf", Path.Combine(Path.GetDirectoryName(file_name), Path.GetFileName(file_name).Replace('"', '_').Replace(".", "_")));
                File.WriteAllBytes(file_name, data);
                return ContrainFile;
            }
            catch (Exception e)
            {
                return e.Message;
            }

        }
        #endregion

        /// <summary>
        /// Queries the status of each semicolon-separated key. It first asks for the invoice view;
        /// an "ERR" reply falls back to listInvByCusFkey, whose XML gives status, pattern, serial
        /// and number. Each key adds at most one row keyed by stt_rec; if the final state is
        /// unsuccessful, all rows are cleared so callers see only the error.
        /// </summary>
        public static DataSet GetListInvbyFkey(string proxyServer, string url, String username, String pass, String listFkey)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            // Tracks the outcome of the most recent key; the last key processed decides whether
            // rows survive.
            bool IS_connect = false;
            // Adds the status columns this method needs if DataResStruct does not already provide
            // them.
            if (!dsRes.Tables[1].Columns.Contains("stt_rec"))
                dsRes.Tables[1].Columns.Add("stt_rec");
            if (!dsRes.Tables[1].Columns.Contains("tinh_trang_hddt"))
                dsRes.Tables[1].Columns.Add("tinh_trang_hddt");
            if (!dsRes.Tables[1].Columns.Contains("mau_hddt"))
                dsRes.Tables[1].Columns.Add("mau_hddt");
            if (!dsRes.Tables[1].Columns.Contains("so_seri_hddt"))
                dsRes.Tables[1].Columns.Add("so_seri_hddt");
            if (!dsRes.Tables[1].Columns.Contains("so_ct_hddt"))
                dsRes.Tables[1].Columns.Add("so_ct_hddt");

            string nameSpace = "PortalService";
            string action = "getNewInvViewFkey";
            string[] arrListFkey = listFkey.Split(';');
            try
            {
                // The action name is reset for every key because the fallback below changes it.
                foreach (string fkey in arrListFkey)
                {
                    action = "getNewInvViewFkey";
                    object[] _params = new object[] { fkey, username, pass };
                    object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                    if (res != null)
                    {
                        // An error on the view call is not final; the listing call is tried with
                        // two empty arguments between key and user. An error from the listing
                        // stops the whole loop and, with IS_connect false, clears all rows
                        // collected so far.
                        if (res.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                        {
                            action = "listInvByCusFkey";
                            _params = new object[] { fkey, string.Empty, string.Empty, username, pass };
                            res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
                            if (res.ToString().Substring(0, 3).ToUpper().Equals("ERR"))
                            {
                                tbError(ref dsRes, res, "", action);
                                IS_connect = false;
                                break;
                            }
                            else
                            {
                                // An empty listing means the service has no such invoice; the
                                // status is recorded as -1.
                                if (res.ToString().ToUpper().Equals("<DATA></DATA>"))
                                {
                                    DataRow brs = dsRes.Tables[1].NewRow();
                                    brs["stt_rec"] = fkey;
                                    brs["tinh_trang_hddt"] = -1;
                                    brs["mau_hddt"] = string.Empty;
                                    brs["so_seri_hddt"] = string.Empty;
                                    brs["so_ct_hddt"] = string.Empty;
                                    dsRes.Tables[1].Rows.Add(brs);
                                    IS_connect = true;
                                }
                                else
                                {
                                    DataRow brs = dsRes.Tables[1].NewRow();
                                    StringReader bsr = new StringReader(res.ToString());
                                    DataSet dsBig = new DataSet();
                                    dsBig.ReadXml(bsr);
                                    // If the listing XML yields no table or rows, no row is added
                                    // for this key but it still counts as connected.
                                    if (dsBig.Tables.Count > 0 && dsBig.Tables[0].Rows.Count > 0)
                                    {
                                        brs["stt_rec"] = fkey;
                                        // Only the first listed invoice for the key is used.
                                        brs["tinh_trang_hddt"] = dsBig.Tables[0].DefaultView[0]["status"];

                                        string pattern = dsBig.Tables[0].DefaultView[0]["pattern"].ToString().Trim();
                                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                                        {
                                            string M_PATTERN_VNPT_TT78 = JalroTra.StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78").ToString().Trim();
                                            if (pattern.Contains("/"))
                                            {
                                                // Strips the configured suffix so stored patterns
                                                // match the unsuffixed form used locally, for
                                                // example "P/V" becomes "P".
                                                pattern = pattern.Replace("/" + M_PATTERN_VNPT_TT78, "");
                                            }
                                        }

                                        brs["mau_hddt"] = pattern;
                                        brs["so_seri_hddt"] = dsBig.Tables[0].DefaultView[0]["serial"];
                                        int Inv_No = 0;
                                        // An unparsable number leaves 0, which with option "1" is
                                        // stored as "0000000".
                                        int.TryParse(dsBig.Tables[0].DefaultView[0]["invNum"].ToString(), out Inv_No);
                                        
                                        if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                                            brs["so_ct_hddt"] = Inv_No.ToString().PadLeft(7, '0');
                                        else
                                            brs["so_ct_hddt"] = Inv_No;

                                        dsRes.Tables[1].Rows.Add(brs);
                                    }
                                }
                                IS_connect = true;
                            }
                        }
                        else if (res.ToString().ToUpper().Contains("HTML"))
                        {
                            // A view reply containing "HTML" means the invoice exists; status 0 is
                            // recorded with empty identity fields. A reply that is neither an
                            // error nor HTML adds no row and leaves IS_connect unchanged.
                            DataRow brs = dsRes.Tables[1].NewRow();
                            brs["stt_rec"] = fkey;
                            brs["tinh_trang_hddt"] = 0;
                            brs["mau_hddt"] = string.Empty;
                            brs["so_seri_hddt"] = string.Empty;
                            brs["so_ct_hddt"] = string.Empty;
                            dsRes.Tables[1].Rows.Add(brs);
                            IS_connect = true;
                        }
                    }
                    else
                    {
                        // A null view reply is recorded like a missing invoice, status -1.
                        DataRow brs = dsRes.Tables[1].NewRow();
                        brs["stt_rec"] = fkey;
                        brs["tinh_trang_hddt"] = -1;
                        brs["mau_hddt"] = string.Empty;
                        brs["so_seri_hddt"] = string.Empty;
                        brs["so_ct_hddt"] = string.Empty;
                        dsRes.Tables[1].Rows.Add(brs);
                        IS_connect = true;
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception stops the loop; whether rows survive depends on the last value of
                // IS_connect.
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = "-200";
                drError["mess_text"] = exc.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            if (!IS_connect)
            {
                dsRes.Tables[1].Rows.Clear();
            }
            return dsRes;
        }

        /// <summary>
        /// Second hash request used by PublishInvWithToken: asks for the hash of an existing
        /// invoice by key and returns the raw reply text, which may be an "ERR" reply; a null reply
        /// throws to the caller.
        /// </summary>
        public static string getHashInv(string proxyServer, string url, string Account, string ACpass, string username, string pass, string serialCert, string key, string pattern)
        {
            string M_PATTERN_VNPT_TT78 = JalroTra.StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78").ToString().Trim();
            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                pattern = pattern.Contains("/") ? pattern : pattern + "/" + M_PATTERN_VNPT_TT78;
            string nameSpace = "PublishService";
            string action = "getHashInv";
            // The key is inserted without XML escaping.
            string strParam = string.Format("<Invoices><Inv><key>{0}</key></Inv></Invoices>", key);
            object[] _params = new object[] { Account, ACpass, username, pass, serialCert, strParam, pattern };
            object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
            return res.ToString();
        }

        /// <summary>
        /// Lets the user pick one certificate from the current user's personal store in a system
        /// dialog; returns null if nothing is chosen. Titles follow the interface language.
        /// </summary>
        public static X509Certificate2 GetCertificate()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection collection = store.Certificates;
            X509Certificate2 current = null;

            string strContent = string.Empty;
            string strContent2 = string.Empty;
            // "V" selects the Vietnamese titles; any other value uses the English ones.
            if (StartupBase.M_LAN.Equals("V"))
            {
                strContent = "Danh sách chữ ký số";
                strContent2 = "Hãy chọn một chứng thư số";
            }
            else
            {
                strContent = "List of digital certificate";
                strContent2 = "Please choose a digital certificate";
            }

            // Single selection, so at most one certificate comes back and only the first is taken.
            X509Certificate2Collection findCollection = X509Certificate2UI.SelectFromCollection(collection, strContent, strContent2, X509SelectionFlag.SingleSelection);
            if (findCollection.Count > 0)
            {
                X509Certificate2Enumerator enumerator = findCollection.GetEnumerator();
                enumerator.MoveNext();
                current = enumerator.Current;
            }
            store.Close();
            return current;
        }

        /// <summary>
        /// Signs a server-supplied base64 hash with the certificate's RSA private key and returns
        /// the base64 signature. Returns an empty string when there is no certificate, no private
        /// key, or any failure; failures also write a step log so it is clear which step failed.
        /// </summary>
        public static string SignHashCert(X509Certificate2 current, string hashValue)
        {
            string cert_str = string.Empty;
            // Each step appends a marker before running, so the last marker in signErr.log names
            // the step that threw.
            List<string> lstLog = new List<string>();

            try
            {
                if (current == null)
                {
                    return string.Empty;
                }

                RSACryptoServiceProvider rsa = null;
                lstLog.Add("Log start");

                // The cast throws for keys that are not of this provider type; that exception is
                // caught below and yields an empty signature.
                rsa = (RSACryptoServiceProvider)current.PrivateKey;
                if (rsa == null)  //Nếu là chứng thư số sim thì lấy Private key = null... 
                {
                    return string.Empty;
                }
                lstLog.Add("Get hash data");
                // The hash must be valid base64; the decoded bytes are signed as they are, without
                // hashing again.
                byte[] buffer = Convert.FromBase64String(hashValue);

                lstLog.Add("Get MapNameToOID");
                // The algorithm is inferred from the hash length so SignHash receives the matching
                // OID.
                string hashAlg = GetHashAlgorithmName(hashValue);

                lstLog.Add("Get SignHash");
                byte[] bytes = rsa.SignHash(buffer, hashAlg);

                lstLog.Add("ToBase64String");
                cert_str = Convert.ToBase64String(bytes);
            }
            catch (Exception exx)
            {
                try
                {
                    lstLog.Add("=========== Error ============");
                    lstLog.Add(exx.Message);
                    // Overwrites signErr.log in the temp folder; failure to write the log is
                    // ignored so the method still returns.
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "signErr.log"), string.Join("\r\n", lstLog.ToArray()));
                }
                catch (Exception)
                {
                    // ignored
                }
                // Still empty here, because the signature string is assigned only after the last
                // step succeeds.
                return cert_str;
            }

            return cert_str;
        }

        /// <summary>
        /// Chooses the hash algorithm OID from the decoded byte length: 20 bytes gives SHA1, 32
        /// bytes (44 base64 characters) gives SHA256, and any other length falls back to SHA1.
        /// </summary>
        public static string GetHashAlgorithmName(string hashValue)
        {
            switch (Convert.FromBase64String(hashValue).Length)
            {
                case 20:
                    return CryptoConfig.MapNameToOID("SHA1");

                case 32:
                    return CryptoConfig.MapNameToOID("SHA256");

                default:
                    return CryptoConfig.MapNameToOID("SHA1");
            }
        }

        /// <summary>
        /// Asks the service to undo an invoice created by the hash step, identified by its idInv.
        /// Called by the publish and adjust paths after an error row; its reply is returned but
        /// those callers ignore it.
        /// </summary>
        private static string rolBackWithToken(string proxyServer, string url, string Account, string ACpass, string username, string pass, string pattern, string id)
        {
            string M_PATTERN_VNPT_TT78 = JalroTra.StartupBase.SysObj.GetSysVar("M_PATTERN_VNPT_TT78").ToString().Trim();
            if (JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2"))
                pattern = pattern.Contains("/") ? pattern : pattern + "/" + M_PATTERN_VNPT_TT78;
            string nameSpace = "PublishService";
            string action = "rolBackWithToken";
            // Patterns passed in are usually already suffixed, so the rule above leaves them
            // unchanged.
            object[] _params = new object[] { Account, ACpass, id, username, pass, pattern };
            object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, nameSpace, action, _params);
            // A null reply returns an empty string instead of throwing.
            return res == null ? string.Empty : res.ToString();
        }

        /// <summary>
        /// Converts an error reply into one row in the first table. The code after the first colon
        /// is looked up in dmloi_hddt for a message in the interface language, the request is
        /// logged with InsertLogHDDT, and unknown codes get -100 with the raw reply as message.
        /// </summary>
        private static void tbError(ref DataSet dsRes, object strRes, string json_xml, string action)
        {
            DataRow dr = dsRes.Tables[0].NewRow();
            if (strRes != null && strRes.ToString().Trim() != string.Empty)
            {
                // The code is the text between the first and second colon: "ERR:20" gives "20". A
                // reply with no colon throws here.
                string err_code = strRes.ToString().Split(':')[1];

                // A segment longer than three characters keeps only its first two characters
                // trimmed, so "ERR:5 bad" gives "5".
                if (strRes.ToString().Split(':')[1].Length > 3)
                {
                    //ERR___
                    err_code = strRes.ToString().Split(':')[1].Substring(0, 2).Trim();
                }

                // The code is passed as a parameter, not joined into the SQL text.
                SqlCommand scm = new SqlCommand("select * from dmloi_hddt where ma_loi = @ma_loi");
                scm.Parameters.AddWithValue("@ma_loi", err_code);
                DataSet dsErr = Sql.ExcuteReader(scm);
                // Logging happens before the result is checked, so unknown codes are logged too.
                InvoiceFunc.InsertLogHDDT(err_code, json_xml, action, strRes.ToString());
                if (dsErr.Tables.Count > 0 && dsErr.Tables[0].Rows.Count > 0)
                {
                    dr["error_code"] = dsErr.Tables[0].Rows[0]["ma_loi"].ToString();
                    // noi_dung is used for language "V" and noi_dung2 otherwise; both get an
                    // exclamation mark appended.
                    dr["mess_text"] = ("(VNPT) - " + (JalroTra.StartupBase.M_LAN.Equals("V") ? dsErr.Tables[0].Rows[0]["noi_dung"] + "!" : dsErr.Tables[0].Rows[0]["noi_dung2"] + "!"));
                }
                else
                {
                    // No catalogue entry: the full raw reply becomes the message so nothing is
                    // lost.
                    dr["error_code"] = "-100";
                    dr["mess_text"] = strRes + "!";
                }
            }
            else
            {
                // Null or blank replies get the generic invalid-input message.
                dr["error_code"] = "-200";
                dr["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
            }
            dsRes.Tables[0].Rows.Add(dr);
        }

        /// <summary>
        /// Same code extraction and catalogue lookup as the other overload, but reads through
        /// SysObj and writes no request log.
        /// </summary>
        private static void tbError(ref DataSet dsRes, object strRes)
        {
            DataRow drError = dsRes.Tables[0].NewRow();

            if (strRes != null && strRes.ToString().Trim() != string.Empty)
            {
                string[] mesErr = strRes.ToString().Split(':');
                string code = strRes.ToString().Split(':')[1];
                if (strRes.ToString().Split(':')[1].Length > 3)
                {
                    code = strRes.ToString().Split(':')[1].Substring(0, 2).Trim();
                }
                SqlCommand cmd = new SqlCommand("select * from dmloi_hddt where ma_loi = @ma_loi");
                cmd.Parameters.AddWithValue("@ma_loi", code);
                // Uses SysObj for the lookup, where the other overload uses the Sql helper.
                DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    drError["error_code"] = ds.Tables[0].Rows[0]["ma_loi"].ToString();
                    drError["mess_text"] = string.Format("(VNPT) - {0}",
                        JalroTra.StartupBase.M_LAN.Equals("V") ?
                        ds.Tables[0].Rows[0]["noi_dung"] + "!" :
                        ds.Tables[0].Rows[0]["noi_dung2"] + "!");
                }
                else
                {
                    drError["error_code"] = "-100";
                    drError["mess_text"] = string.Format("{0}!", strRes);
                }
            }
            else
            {
                drError["error_code"] = "-200";
                drError["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
            }
            dsRes.Tables[0].Rows.Add(drError);
        }

        /// <summary>
        /// Sends customer rows to the service's UpdateCus operation and returns a text status:
        /// "OK:n:n" where n is the positive count from the service, or "ERR:code:message" for the
        /// known negative results and for any exception.
        /// </summary>
        public static string UpdateCustomer(string url, string username, string pass, DataTable data)
        {
            string strRes = "";
            // The stored password is decrypted before the call; the username is sent as it is.
            pass = FastEInvoiceService.EInvoiceService.DecryptString(pass);
            try
            {
                // Calls the generated hsm proxy directly rather than the generic Invoke helper.
                FA11Einvoice.hsm.PublishService wsHDDT = new FA11Einvoice.hsm.PublishService();

                wsHDDT.Url = url;

                string data_cus = DataTableToXml(data);
                
                // The last argument is passed as 0.
                int res = wsHDDT.UpdateCus(data_cus,username,pass, 0);

                switch (res)
                {
                    case -1:
                        strRes = "ERR:-3:Tài khoản đăng nhập sai, không có quyền thêm khách hàng";
                        break;

                    case -2:
                        strRes = "ERR:-4:Không import được khách hàng vào database";
                        break;

                    case -3:
                        strRes = "ERR:-5:Dữ liệu xml đầu vào không đúng quy định";
                        break;

                    default:
                        // A positive result gives "OK:n:n"; zero or an unlisted negative value is
                        // reported as an unknown error.
                        if (res > 0)
                            strRes = "OK:" + res.ToString() + ":" + res.ToString();
                        else
                            strRes = "ERR:-10:Lỗi không xác định";
                            break;
                }
            }
            catch (Exception)
            {
                strRes = "ERR:-10:Lỗi không xác định";
            }
            return strRes;
        }

        /// <summary>
        /// Builds the customer XML from a mapping template: the template's columns give the output
        /// element names and their values give the source column names in Data. Each row of Data
        /// becomes one Customer element; an element with an empty mapping is written empty.
        /// </summary>
        private static string DataTableToXml(DataTable Data)
        {
            string xml = string.Empty;
            string fileName = "Customers.xml";
            // The template is read from Template\Invoice\VNPT\Customers.xml under the folder of
            // the assembly that contains StartupBase; a missing file throws to UpdateCustomer,
            // which reports an unknown error.
            string path = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);
            path = Path.Combine(path, Path.Combine(@"Template\Invoice\VNPT", fileName));
            DataSet sd = new DataSet();
            sd.ReadXml(path);

            // The first table inferred from the template fixes the output elements and their
            // order.
            DataTable tbConfig = sd.Tables[0];

            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            xml += "<Customers>";
            foreach (DataRow row in Data.Rows)
            {
                xml += "<Customer>";
                // Selects the root element only if it is named Customer; only the first match is
                // read, and with no match every element is written empty.
                XmlNodeList cus = doc.SelectNodes("/Customer");
                foreach (DataColumn col in tbConfig.Columns)
                {
                    string nodeName = string.Empty;
                    foreach (XmlNode node in cus)
                    {
                        // A template element named after a column holds the Data column to read; a
                        // name not in Data throws when the row is indexed.
                        nodeName = node[col.ColumnName].InnerText;
                        break;
                    }

                    string _value = string.Empty;
                    if (nodeName != string.Empty)
                    {
                        _value = row[nodeName].ToString().Trim();
                        // Values are trimmed and escaped so characters like "<" and "&" do not
                        // break the XML.
                        _value = _value.Equals(string.Empty) ? string.Empty : System.Security.SecurityElement.Escape(_value);
                    }
                    // Elements are written in the template's column order, even when the value is
                    // empty.
                    xml += string.Format("<{0}>{1}</{0}>", col.ColumnName, _value);
                }
                xml += "</Customer>";
            }
            xml += "</Customers>";
            return xml;
        }
    }
}
