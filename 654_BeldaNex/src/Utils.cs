/*
 * Turns invoice and customer data held in DataSets into XML, sends it through
 * EvreDex.EInvoice.Util.Invoke to the "PublishService" service, and converts each reply into
 * either a string or a DataSet whose first table is named tbRes for success or tbErr for failure.
 * AddIssuingInvoices and UpdateIssuingInvoices build the invoice XML from a template file, may
 * copy it and the call parameters to disk depending on Options.xml, check the key against the
 * service with CheckTrungFkey (which goes through CheckInfoInvoices), and only then publish.
 * DeleteInvoices, UpdateCustomer, CheckInfoInvoices and DownloadInvoices each make a single kind
 * of call. Non-OK replies are turned into a ma_loi/noi_dung error row by tbError, and every
 * template and options path is resolved under the folder of the JalroTra.StartupBase assembly.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json;
using JalroTra;

namespace BeldaNex
{
    /// <summary>
    /// Static helpers only; nothing here is per instance, and the only shared state is the service
    /// name and the two result-table names below.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Every remote call in this class passes this service name; each method chooses only its
        /// own method name.
        /// </summary>
        private static string serviceName0 = "PublishService";

        /// <summary>
        /// Callers and CheckTrungFkey tell success from failure by these table names, so changing
        /// either one changes both the output and the duplicate check.
        /// </summary>
        public static string tbNameRes = "tbRes", tbNameErr = "tbErr";

        /// <summary>
        /// Returns a DataSet with a single table: on success tbRes with mau_hddt, so_seri_hddt,
        /// so_ct_hddt, Fkey and the sent xml; otherwise an error table with ma_loi and noi_dung
        /// (-100 when building the XML fails, -201 when the key already exists, -200 when the call
        /// returns null). A non-null reply that is blank after trimming leaves the DataSet with no
        /// tables.
        /// </summary>
        public static DataSet AddIssuingInvoices(string proxyServer, string url, string Account, 
            string ACpass, DataSet Data, string username, string pass, string serialCert, string pattern, string serial)
        {
            DataSet dtRes = new DataSet();
            string serviceName = serviceName0;
            string methodName = "AddIssuingInvoices";
            string strDataXml = string.Empty;
            try
            {
                // Building the XML and the optional backups share one try, so a missing template,
                // missing Options.xml or a bad column in either one ends in the -100 result below
                // instead of reaching the service.
                strDataXml = DataSetToXml(Data);
                // Sao lưu xml
                string fileStruct = "Options.xml";
                string pathStruct = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);
                pathStruct = Path.Combine(pathStruct, Path.Combine("Template\\Invoice", fileStruct));
                DataSet dtS = new DataSet();
                // Options.xml must infer into a first table with at least two rows that have a
                // "value" column; row 0 switches the XML backup and row 1 switches the parameter
                // dump.
                dtS.ReadXml(pathStruct, XmlReadMode.InferSchema);
                string pathFileXML = Path.Combine(Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location), "Template\\Invoice\\XmlExport");
                // When enabled, the generated XML overwrites XmlExport\XMLStruct.txt on every
                // call, so only the latest invoice is kept.
                if (dtS.Tables[0].Rows[0]["value"].ToString().Equals("1"))
                {
                    if (!Directory.Exists(pathFileXML)) Directory.CreateDirectory(pathFileXML);
                    string userName = Path.Combine(pathFileXML, "XMLStruct.txt");
                    File.WriteAllText(userName, strDataXml, Encoding.UTF8);
                }
                // The parameter dump writes both passwords as "***" and is also overwritten on
                // each call.
                if (dtS.Tables[0].Rows[1]["value"].ToString().Equals("1"))
                {
                    if (!Directory.Exists(pathFileXML)) Directory.CreateDirectory(pathFileXML);
                    string userName = Path.Combine(pathFileXML, "DataHDDT.txt");
                    File.WriteAllText(userName, "+ ProxyServer: \"" + proxyServer + "\"\r\n+ url: \"" + url + "\"\r\n+ serviceName: \"" + serviceName +
                        "\"\r\n+ methodName: \"" + methodName + "\"\r\n+ Account: \"" + Account + "\"\r\n+ ACpass: \"" + "***" + "\"\r\n+ username: \"" + username +
                        "\"\r\n+ pass: \"" + "***" + "\"\r\n+ serialCert: \"" + serialCert + "\"\r\n+ pattern:\"" + pattern + "\"\r\n+ serial :\"" + serial +
                        "\"\r\n+  Xuất vào lúc: " + DateTime.Now.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                // This error table is returned without being renamed to tbNameErr, unlike the
                // other error paths in this method.
                DataTable tbRes = new DataTable();
                tbRes.Columns.Add("ma_loi");
                tbRes.Columns.Add("noi_dung");
                DataRow rowRes = tbRes.NewRow();
                rowRes["ma_loi"] = "-100";
                rowRes["noi_dung"] = "Dữ liệu đầu vào không hợp lệ!" + "\n" + e.Message;
                tbRes.Rows.Add(rowRes);
                dtRes.Tables.Add(tbRes);
                return dtRes;
            }
            string urlv38 = url;
            // The key comes from the first row of the first table, while DataSetToXml reads the
            // table named "Master"; both must hold the same stt_rec, and the check runs outside
            // the try, so exceptions from it reach the caller.
            string Key = Data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            // Kiểm tra FKey trùng
            if (!CheckTrungFkey(proxyServer, url, Account, ACpass, Key, username, pass, serialCert, pattern, serial))
            {
                // CheckTrungFkey returns false when the service already lists an invoice for this
                // key, and publishing stops with -201 before any invoice is sent.
                DataTable tbRes = new DataTable();
                tbRes.Columns.Add("ma_loi");
                tbRes.Columns.Add("noi_dung");
                DataRow rowRes = tbRes.NewRow();
                rowRes["ma_loi"] = "-201";
                rowRes["noi_dung"] = "Fkey " + Key + " đã bị trùng, vui lòng đổi tham số Work station ID(M_WS_ID)!";
                tbRes.Rows.Add(rowRes);
                dtRes.Tables.Add(tbRes);
                dtRes.Tables[0].TableName = tbNameErr;
                return dtRes;
            }
            // The order of the parameters is positional and has to match what the remote method
            // expects.
            object[] parameters = new object[] { username, pass, strDataXml, Account, ACpass, serialCert, pattern, serial, urlv38 };
            object objData = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, parameters);
            if (objData != null && !string.IsNullOrEmpty(objData.ToString().Trim()))
            {
                // The reply must be at least two characters long here, because Substring(0, 2) is
                // taken without a length check; the comparison ignores case.
                if (objData.ToString().Substring(0, 2).ToUpper().Equals("OK"))
                {
                    // Worked example: for the reply "OK:P1;S1-K_12,x", part is "P1;S1-K_12,x", so
                    // pattern1 is "P1", serial1 is "S1" and InvNo1 is "12" (after '-', then after
                    // '_', then before ','). A reply that has fewer separators makes these
                    // indexers throw.
                    string part = objData.ToString().Split(':')[1].Trim();
                    string pattern1 = part.Split(';')[0].Trim();
                    string serial1 = part.Split(';')[1].Split('-')[0];
                    string InvNo1 = part.Split(';')[1].Split('-')[1].Split('_')[1].Split(',')[0];
                    DataTable tbRes = new DataTable();
                    tbRes.Columns.Add("mau_hddt");
                    tbRes.Columns.Add("so_seri_hddt");
                    tbRes.Columns.Add("so_ct_hddt");
                    tbRes.Columns.Add("Fkey");
                    DataRow rowRes = tbRes.NewRow();
                    rowRes["mau_hddt"] = pattern1;
                    rowRes["so_seri_hddt"] = serial1;
                    // The number is left-padded with zeros to seven characters, so "12" becomes
                    // "0000012"; values of seven or more characters stay as they are.
                    rowRes["so_ct_hddt"] = InvNo1.PadLeft(7, '0');
                    rowRes["Fkey"] = Key;
                    tbRes.Rows.Add(rowRes);
                    dtRes.Tables.Add(tbRes);
                    dtRes.Tables[0].TableName = tbNameRes;
                    // The XML that was sent goes back to the caller in the same row, next to the
                    // number that was assigned.
                    if (!dtRes.Tables[0].Columns.Contains("xml")) dtRes.Tables[0].Columns.Add("xml", typeof(string));
                    dtRes.Tables[0].Rows[0]["xml"] = strDataXml;
                }
                else
                {
                    // tbError picks its own table name from the reply, but the next line always
                    // renames the table to tbErr, so an OK-like JSON reply that does not start
                    // with "OK" still counts as an error here.
                    dtRes.Tables.Clear();
                    dtRes.Tables.Add(tbError(objData.ToString()));
                    dtRes.Tables[0].TableName = tbNameErr;
                }
            }
            else
            {
                // A blank, non-null reply matches neither branch and leaves dtRes empty.
                if (objData == null)
                {
                    DataTable tbRes = new DataTable();
                    tbRes.Columns.Add("ma_loi");
                    tbRes.Columns.Add("noi_dung");
                    DataRow rowRes = tbRes.NewRow();
                    rowRes["ma_loi"] = "-200";
                    rowRes["noi_dung"] = "Dữ liệu đầu vào không hợp lệ!";
                    tbRes.Rows.Add(rowRes);
                    dtRes.Tables.Add(tbRes);
                    dtRes.Tables[0].TableName = tbNameErr;
                }
            }
            return dtRes;
        }

        /// <summary>
        /// Follows the same flow and returns the same result shapes as AddIssuingInvoices; in
        /// addition it passes type and a composite reference to the existing invoice built from
        /// pattern, serial and so_hd_hddt.
        /// </summary>
        public static DataSet UpdateIssuingInvoices(string proxyServer, string url, string Account,
            string ACpass, DataSet Data, string username, string pass, string serialCert, int type, string pattern, string serial, string so_hd_hddt)
        {
            DataSet dtRes = new DataSet();
            string serviceName = serviceName0;
            string methodName = "UpdateIssuingInvoices";
            string strDataXml = string.Empty;
            string strSoHDHDDT = string.Empty;
            try
            {
                // Here too, any failure while building or backing up the XML turns into a -100
                // table that is not renamed.
                strDataXml = DataSetToXml(Data);
                // Sao lưu xml
                string fileStruct = "Options.xml";
                string pathStruct = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);
                pathStruct = Path.Combine(pathStruct, Path.Combine("Template\\Invoice", fileStruct));
                DataSet dtS = new DataSet();
                dtS.ReadXml(pathStruct, XmlReadMode.InferSchema);
                string pathFileXML = Path.Combine(Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location), "Template\\Invoice\\XmlExport");
                if (dtS.Tables[0].Rows[0]["value"].ToString().Equals("1"))
                {
                    if (!Directory.Exists(pathFileXML)) Directory.CreateDirectory(pathFileXML);
                    string userName = Path.Combine(pathFileXML, "XMLStruct.txt");
                    File.WriteAllText(userName, strDataXml, Encoding.UTF8);
                }
                if (dtS.Tables[0].Rows[1]["value"].ToString().Equals("1"))
                {
                    if (!Directory.Exists(pathFileXML)) Directory.CreateDirectory(pathFileXML);
                    string userName = Path.Combine(pathFileXML, "DataHDDT.txt");
                    File.WriteAllText(userName, "+ ProxyServer: \"" + proxyServer + "\"\r\n+ url: \"" + url + "\"\r\n+ serviceName: \"" + serviceName +
                        "\"\r\n+ methodName: \"" + methodName + "\"\r\n+ Account: \"" + Account + "\"\r\n+ ACpass: \"" + "***" + "\"\r\n+ username: \"" + username +
                        "\"\r\n+ pass: \"" + "***" + "\"\r\n+ serialCert: \"" + serialCert + "\"\r\n+ pattern:\"" + pattern + "\"\r\n+ serial :\"" + serial +
                        "\"\r\n+  Xuất vào lúc: " + DateTime.Now.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                DataTable tbRes = new DataTable();
                tbRes.Columns.Add("ma_loi");
                tbRes.Columns.Add("noi_dung");
                DataRow rowRes = tbRes.NewRow();
                rowRes["ma_loi"] = "-100";
                rowRes["noi_dung"] = "Dữ liệu đầu vào không hợp lệ!" + "\n" + e.Message;
                tbRes.Rows.Add(rowRes);
                dtRes.Tables.Add(tbRes);
                return dtRes;
            }
            string urlv38 = url;
            // The duplicate check runs against the key of the invoice being updated, with the same
            // rule as publishing: any existing row for the key stops the call with -201.
            string Key = Data.Tables[0].Rows[0]["stt_rec"].ToString().Trim();
            // Kiểm tra FKey trùng
            if (!CheckTrungFkey(proxyServer, url, Account, ACpass, Key, username, pass, serialCert, pattern, serial))
            {
                DataTable tbRes = new DataTable();
                tbRes.Columns.Add("ma_loi");
                tbRes.Columns.Add("noi_dung");
                DataRow rowRes = tbRes.NewRow();
                rowRes["ma_loi"] = "-201";
                rowRes["noi_dung"] = "Fkey " + Key + " đã bị trùng, vui lòng đổi tham số Work station ID(M_WS_ID)!";
                tbRes.Rows.Add(rowRes);
                dtRes.Tables.Add(tbRes);
                dtRes.Tables[0].TableName = tbNameErr;
                return dtRes;
            }
            // Example: pattern "P1", serial "S1" and so_hd_hddt "45" give "P1;S1;0000045". With an
            // empty pattern the reference stays empty and so_hd_hddt is never read.
            if (pattern != string.Empty) 
                strSoHDHDDT = string.Format("{0};{1};{2}", pattern, serial, so_hd_hddt.ToString().PadLeft(7, '0'));
            // Compared with AddIssuingInvoices, type and strSoHDHDDT sit between serialCert and
            // pattern in this positional list.
            object[] parameters = new object[] { username, pass, strDataXml, Account, ACpass, serialCert, type, strSoHDHDDT, pattern, serial, urlv38 };
            object objData = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, parameters);
            if (objData != null && !string.IsNullOrEmpty(objData.ToString().Trim()))
            {
                // The success reply is parsed exactly as in AddIssuingInvoices, so the example and
                // the length limits given there also apply.
                if (objData.ToString().Substring(0, 2).ToUpper().Equals("OK"))
                {
                    string part = objData.ToString().Split(':')[1].Trim();
                    string pattern1 = part.Split(';')[0].Trim();
                    string serial1 = part.Split(';')[1].Split('-')[0];
                    string InvNo1 = part.Split(';')[1].Split('-')[1].Split('_')[1].Split(',')[0];
                    DataTable tbRes = new DataTable();
                    tbRes.Columns.Add("mau_hddt");
                    tbRes.Columns.Add("so_seri_hddt");
                    tbRes.Columns.Add("so_ct_hddt");
                    tbRes.Columns.Add("Fkey");
                    DataRow rowRes = tbRes.NewRow();
                    rowRes["mau_hddt"] = pattern1;
                    rowRes["so_seri_hddt"] = serial1;
                    rowRes["so_ct_hddt"] = InvNo1.PadLeft(7, '0');
                    rowRes["Fkey"] = Key;
                    tbRes.Rows.Add(rowRes);
                    dtRes.Tables.Add(tbRes);
                    dtRes.Tables[0].TableName = tbNameRes;
                    if (!dtRes.Tables[0].Columns.Contains("xml")) dtRes.Tables[0].Columns.Add("xml", typeof(string));
                    dtRes.Tables[0].Rows[0]["xml"] = strDataXml;
                }
                else
                {
                    // As in publishing, the table from tbError is always renamed to tbErr.
                    dtRes.Tables.Clear();
                    dtRes.Tables.Add(tbError(objData.ToString()));
                    dtRes.Tables[0].TableName = tbNameErr;
                }
            }
            else
            {
                if (objData == null)
                {
                    DataTable tbRes = new DataTable();
                    tbRes.Columns.Add("ma_loi");
                    tbRes.Columns.Add("noi_dung");
                    DataRow rowRes = tbRes.NewRow();
                    rowRes["ma_loi"] = "-200";
                    rowRes["noi_dung"] = "Dữ liệu đầu vào không hợp lệ!";
                    tbRes.Rows.Add(rowRes);
                    dtRes.Tables.Add(tbRes);
                    dtRes.Tables[0].TableName = tbNameErr;
                }
            }
            return dtRes;
        }

        /// <summary>
        /// Calls the remote "CancelInvoices" method for a single invoice and always returns one
        /// table: -200 from tbLoiHopLe when the reply is null, or else whatever tbError makes of
        /// the reply text.
        /// </summary>
        public static DataSet DeleteInvoices(string proxyServer, string url, string Account, string ACpass, string username,
            string pass, string pattern, string Serial, string InvNo)
        {
            DataSet dtS = new DataSet();
            string serviceName = serviceName0;
            string methodName = "CancelInvoices";
            // Serial goes inside CDATA, but InvNo is inserted as is, so it has to be plain text
            // that is valid in XML.
            string datalist = string.Format("<Invoices><Inv><Serial><![CDATA[{0}]]></Serial><InvNo>{1}</InvNo></Inv></Invoices>", Serial, InvNo);
            string urlv38 = url;
            object[] parameters = new object[] { username, pass, datalist, Account, ACpass, pattern, urlv38 };
            object objDel = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, parameters);
            // Only the null case is renamed here; in the other branch the table name comes from
            // tbError, which gives tbRes for an "ok" JSON reply and tbErr otherwise.
            if (objDel == null)
            {
                DataTable dtErr = tbLoiHopLe();
                dtS.Tables.Add(dtErr);
                dtS.Tables[0].TableName = tbNameErr;
            }
            else
            {
                dtS.Tables.Clear();
                dtS.Tables.Add(tbError(objDel.ToString()));
            }
            return dtS;
        }

        /// <summary>
        /// Sends each row as its own call, then returns "OK:n" when n rows succeeded. If none
        /// succeeded it returns the message of the last failed row, and with zero rows it returns
        /// an empty string.
        /// </summary>
        public static string UpdateCustomer(string proxyServer, string url, string username, string pass, DataTable data)
        {
            string rs = string.Empty;
            int cntR = data.Rows.Count;
            int cnt = 0;
            for (int i = 0; i < cntR; i++)
            {
                // Every iteration reads the Customers.xml template from disk again.
                string dat = DataTableToXml(data.Rows[i]);
                string urlv38 = url;
                string serviceName = serviceName0;
                string methodName = "UpdateCustomer";
                object[] parameters = new object[] { dat, username, pass, urlv38 };
                object res = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, parameters);
                // Success means the reply is exactly the service's Vietnamese success text; any
                // other reply, including a differently worded success, counts as a failure and
                // replaces rs.
                if (res != null && res.ToString().Equals("Cập nhật thành công")) cnt++;
                else rs = res == null ? "Dữ liệu đầu vào không hợp lệ!" : res.ToString();
            }
            // Example: three rows where the first two succeed and the third fails give "OK:2", and
            // the third row's failure message is discarded.
            if (cnt > 0) rs = "OK:" + cnt.ToString();
            return rs;
        }

        /// <summary>
        /// Looks up invoices by lstKey and returns the reply's XML as a DataSet whose first table
        /// is renamed tbRes, with the remote columns copied into the local column names. A null
        /// reply gives a -200 tbErr table, and a blank reply gives an empty DataSet.
        /// </summary>
        public static DataSet CheckInfoInvoices(string proxyServer, string url, string Account, string ACpass, string lstKey,
            string username, string pass, string serialCert, string pattern, string serial)
        {
            DataSet dtS = new DataSet();
            string serviceName = serviceName0;
            string methodName = "CheckInfoInvoices";
            string urlv38 = url;
            // The lookup type (2) and the empty "from" value are fixed; callers cannot change
            // them.
            int type = 2;
            string strFRom = string.Empty;
            object[] parameters = new object[] { username, pass, lstKey, Account, ACpass, 
                serialCert, type, strFRom, pattern, serial, urlv38};
            object objInfo = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, parameters);
            if (objInfo != null && !string.IsNullOrEmpty(objInfo.ToString().Trim()))
            {
                // Đoc xml
                System.IO.StringReader theReader = new System.IO.StringReader(objInfo.ToString());
                // A reply that is not valid XML throws XmlException from ReadXml, which is
                // uncaught here; CheckTrungFkey relies on catching it.
                dtS.ReadXml(theReader);
                if (dtS.Tables.Count > 0)
                    dtS.Tables[0].TableName = tbNameRes;
                if (dtS.Tables.Count > 0 && dtS.Tables[0].Rows.Count > 0)
                {
                    // The local columns are added only when missing, so a reply that already has
                    // them is overwritten in place by the loop below.
                    if (!dtS.Tables[0].Columns.Contains("stt_rec")) dtS.Tables[0].Columns.Add("stt_rec", typeof(string));
                    if (!dtS.Tables[0].Columns.Contains("tinh_trang_hddt")) dtS.Tables[0].Columns.Add("tinh_trang_hddt", typeof(string));
                    if (!dtS.Tables[0].Columns.Contains("mau_hddt")) dtS.Tables[0].Columns.Add("mau_hddt", typeof(string));
                    if (!dtS.Tables[0].Columns.Contains("so_seri_hddt")) dtS.Tables[0].Columns.Add("so_seri_hddt", typeof(string));
                    if (!dtS.Tables[0].Columns.Contains("so_ct_hddt")) dtS.Tables[0].Columns.Add("so_ct_hddt", typeof(string));
                    // Each row must carry FKey, Status, Pattern, Serial and InvNo; if any is
                    // missing, the indexer throws.
                    foreach (DataRow r in dtS.Tables[0].Rows)
                    {
                        r["stt_rec"] = r["FKey"];
                        // Status "1" is stored locally as "2", and every other status is copied as
                        // it is.
                        r["tinh_trang_hddt"] = r["Status"].ToString().Trim().Equals("1") ? "2" : r["Status"];
                        r["mau_hddt"] = r["Pattern"];
                        r["so_seri_hddt"] = r["Serial"];
                        r["so_ct_hddt"] = r["InvNo"];
                    }
                }
            }
            else
            {
                if (objInfo == null)
                {
                    DataTable tbRes = new DataTable();
                    tbRes.Columns.Add("ma_loi");
                    tbRes.Columns.Add("noi_dung");
                    DataRow rowRes = tbRes.NewRow();
                    rowRes["ma_loi"] = "-200";
                    rowRes["noi_dung"] = "Dữ liệu đầu vào không hợp lệ!";
                    tbRes.Rows.Add(rowRes);
                    dtS.Tables.Add(tbRes);
                    dtS.Tables[0].TableName = tbNameErr;
                }
            }
            return dtS;
        }

        /// <summary>
        /// Expects the reply to be an absolute URL. For http or https it opens the URL with the
        /// shell and returns "OK"; any other scheme gives the invalid-input message, a reply that
        /// cannot be parsed gives the exception message, and a blank reply gives an empty string.
        /// </summary>
        public static string DownloadInvoices(string proxyServer, string url, string Account, string ACpass, string FKey, 
            string username, string pass)
        {
            string rs = string.Empty;
            string serviceName = serviceName0;
            string methodName = "DownloadInvoices";
            string urlv38 = url;
            object[] parameters = new object[] { username, pass, FKey, Account, ACpass, urlv38 };
            object objDow = EvreDex.EInvoice.Util.Invoke(proxyServer, url, serviceName, methodName, parameters);
            if (objDow != null && !string.IsNullOrEmpty(objDow.ToString().Trim()))
            {
                try
                {
                    // The Uri constructor throws UriFormatException for relative or malformed
                    // text, which the catch below turns into the returned message.
                    Uri uri = new Uri(objDow.ToString());
                    if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        rs = "OK";
                        // rs is set to "OK" before the launch, but if Process.Start throws, the
                        // catch replaces it with the error message.
                        Process.Start(uri.AbsoluteUri);
                    }
                    else
                    {
                        rs = "Dữ liệu đầu vào không hợp lệ!";
                    }
                }
                catch (Exception e)
                {
                    rs = e.Message;
                }
            }
            else
            {
                if (objDow == null)
                {
                    rs = "Dữ liệu đầu vào không hợp lệ!";
                }
            }
            return rs;
        }




        /// <summary>
        /// Turns a service reply into a single-row ma_loi/noi_dung table and names it tbRes or
        /// tbErr from what the reply contains. The reply is treated as one JSON object.
        /// </summary>
        private static DataTable tbError(string strRes)
        {
            DataTable tbRes = new DataTable();
            tbRes.Columns.Add("ma_loi");
            tbRes.Columns.Add("noi_dung");
            DataRow rowRes = tbRes.NewRow();
            try
            {
                // The reply is wrapped in brackets so that Json.NET reads a single object as a
                // one-row table: {"error":"X"} becomes [{"error":"X"}], which has an error column
                // with the value X.
                DataTable rsArr = (DataTable)JsonConvert.DeserializeObject("[" + strRes + "]", typeof(DataTable));
                if (rsArr.Rows.Count > 0)
                {
                    // A reply with an "ok" key gives code 10 and the text "OK".
                    if (rsArr.Columns.Contains("ok"))
                    {
                        rowRes["ma_loi"] = 10;
                        rowRes["noi_dung"] = "OK";
                        tbRes.TableName = tbNameRes;
                    }
                    // This check comes after the "ok" check, so when both keys are present the
                    // error wins and the table is named tbErr.
                    if (rsArr.Columns.Contains("error"))
                    {
                        rowRes["ma_loi"] = 11;
                        rowRes["noi_dung"] = "(M-Invoice) - " + rsArr.Rows[0]["error"];
                        tbRes.TableName = tbNameErr;
                    }
                }
                else
                {
                    // This is reached when the array has no rows, for example when the reply is
                    // empty and the input becomes "[]".
                    rowRes["ma_loi"] = "-100";
                    rowRes["noi_dung"] = "(M-Invoice) - " + strRes + "!";
                    tbRes.TableName = tbNameErr;
                }
            }
            catch
            {
                // A reply that is not JSON, such as plain text, lands here and is shown verbatim
                // with code 11.
                rowRes["ma_loi"] = 11;
                rowRes["noi_dung"] = "(M-Invoice) - " + strRes + "!";
                tbRes.TableName = tbNameErr;
            }
            tbRes.Rows.Add(rowRes);
            return tbRes;
        }

        /// <summary>
        /// The fixed -200 invalid-input row is returned without a table name, so the caller has to
        /// name it.
        /// </summary>
        private static DataTable tbLoiHopLe()
        {
            DataTable tbRes = new DataTable();
            tbRes.Columns.Add("ma_loi");
            tbRes.Columns.Add("noi_dung");
            DataRow rowRes = tbRes.NewRow();
            rowRes["ma_loi"] = "-200";
            rowRes["noi_dung"] = "Dữ liệu đầu vào không hợp lệ!";
            tbRes.Rows.Add(rowRes);
            return tbRes;
        }

        /// <summary>
        /// Builds the invoice XML by walking a template: the column names of each template table
        /// give the output element names, and the text of those elements in the template's first
        /// Master or Detail node names the column in Data to read. Master values come from row 0
        /// only, while every Detail row becomes one Product.
        /// </summary>
        private static string DataSetToXml(DataSet Data)
        {
            string sRes = string.Empty;
            string sFile = "Invoices.xml";
            // The template file name comes from the system variable and replaces the
            // "Invoices.xml" default; the file has to exist under Template\Invoice\M-Invoice.
            sFile = JalroTra.StartupBase.SysObj.GetSysVar("M_TEMPLATE_M-INVOICE").ToString().Trim();
            String sStructFilePath = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);
            sStructFilePath = Path.Combine(sStructFilePath, Path.Combine("Template\\Invoice\\M-Invoice", sFile));
            DataSet dsStruct = new DataSet();
            // The template is read twice: as a DataSet to list the element names in order, and as
            // an XmlDocument to read the source column name stored in each element.
            dsStruct.ReadXml(sStructFilePath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sStructFilePath);

            DataTable dtStructMaster = dsStruct.Tables["Master"];
            DataTable dtStructDetail = dsStruct.Tables["Detail"];

            DataTable dtMaster = Data.Tables["Master"];
            DataTable dtDetail = Data.Tables["Detail"];
            sRes += "<Invoices>";
            sRes += "<Inv>";
            // key is always taken from stt_rec, so a "key" element in the template is skipped
            // below rather than being emitted twice.
            sRes += "<key>" + dtMaster.Rows[0]["stt_rec"].ToString().Trim() + "</key>";
            sRes += "<Invoice>";

            XmlNodeList listStruct = xmlDoc.SelectNodes("/Invoice/Master");
            foreach (DataColumn column in dtStructMaster.Columns)
            {
                string sNode = string.Empty;
                foreach (XmlNode node in listStruct)
                {
                    // Only the first Master node is used. A node that lacks an element named after
                    // the column returns null and throws, and an empty element yields an empty
                    // output tag.
                    sNode = node[column.ColumnName].InnerText;
                    break;
                }
                if (!column.ColumnName.Equals("key"))
                {
                    string txtFormat = string.Empty;
                    if (sNode != string.Empty)
                    {
                        txtFormat = dtMaster.Rows[0][sNode].ToString().Trim();
                        // Non-empty strings are wrapped in CDATA. DBNull and other types fall
                        // through with their trimmed ToString(), which for DBNull is an empty
                        // element.
                        if (dtMaster.Rows[0][sNode].GetType() == typeof(string)) txtFormat = txtFormat.Equals(string.Empty) ? string.Empty : "<![CDATA[" + txtFormat + "]]>";
                        else if (dtMaster.Rows[0][sNode].GetType() == typeof(decimal))
                        {
                            // A zero decimal is written as "0"; other decimals go through
                            // GetFormat and then have the configured separator characters
                            // replaced.
                            if (dtMaster.Rows[0][sNode].ToString().Trim().Equals(string.Empty) || (decimal)dtMaster.Rows[0][sNode] == 0)
                            {
                                txtFormat = "0";
                            }
                            else
                            {
                                string format = GetFormat((decimal)dtMaster.Rows[0][sNode]);
                                txtFormat = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_SEPARATOR").ToString(), "");
                                txtFormat = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_POINT").ToString(), ".");
                            }
                        }
                    }
                    sRes += string.Format("<{0}>{1}</{0}>", column.ColumnName, txtFormat);
                }
            }
            // Payment status is always sent as 0, regardless of the data.
            sRes += "<PaymentStatus>0</PaymentStatus>";
            sRes += "<Products>";

            // Detail elements are built the same way as Master ones, but they use the first Detail
            // node of the template and index row i of Data's Detail table.
            listStruct = xmlDoc.SelectNodes("/Invoice/Detail");
            int cnt = dtDetail.Rows.Count;
            for (int i = 0; i < cnt; i++)
            {
                sRes += "<Product>";
                foreach (DataColumn colum in dtStructDetail.Columns)
                {
                    string sNode = string.Empty;
                    foreach (XmlNode node in listStruct)
                    {
                        sNode = node[colum.ColumnName].InnerText;
                        break;
                    }
                    string txtFormat = string.Empty;
                    if (sNode != string.Empty)
                    {
                        txtFormat = dtDetail.Rows[i][sNode].ToString().Trim();
                        if (dtDetail.Rows[i][sNode].GetType() == typeof(string))
                        {
                            txtFormat = txtFormat.Equals(string.Empty) ? string.Empty : "<![CDATA[" + txtFormat + "]]>";
                        }
                        else if (dtDetail.Rows[i][sNode].GetType() == typeof(decimal))
                        {
                            if (dtDetail.Rows[i][sNode].ToString().Trim().Equals(string.Empty) || (decimal)dtDetail.Rows[i][sNode] == 0)
                            {
                                txtFormat = "0";
                            }
                            else
                            {
                                string format = GetFormat((decimal)dtDetail.Rows[i][sNode]);
                                txtFormat = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_SEPARATOR").ToString(), "");
                                txtFormat = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_POINT").ToString(), ".");
                            }
                        }
                    }
                    sRes += string.Format("<{0}>{1}</{0}>", colum.ColumnName, txtFormat);
                }
                sRes += "</Product>";
            }
            sRes += "</Products>";

            sRes += "</Invoice>";
            sRes += "</Inv>";
            sRes += "</Invoices>";
            return sRes;
        }

        /// <summary>
        /// Builds a single-customer XML document from one DataRow using the Customers.xml template:
        /// the column names of the template's first table give the element names, and the text
        /// under /Customer names the source column. Every non-empty value is wrapped in CDATA,
        /// whatever its type.
        /// </summary>
        private static string DataTableToXml(DataRow Data)
        {
            string sRes = string.Empty;
            string sFile = "Customers.xml";
            String sStructFilePath = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);
            sStructFilePath = Path.Combine(sStructFilePath, Path.Combine("Template\\Invoice\\M-Invoice", sFile));
            DataSet dsStruct = new DataSet();
            dsStruct.ReadXml(sStructFilePath);
            DataTable dtStructMaster = dsStruct.Tables[0];
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sStructFilePath);

            sRes += "<Customers>";

            XmlNodeList listStruct = xmlDoc.SelectNodes("/Customer");
            sRes += "<Customer>";
            foreach (DataColumn column in dtStructMaster.Columns)
            {
                string sNode = string.Empty;
                foreach (XmlNode node in listStruct)
                {
                    // As with invoices, an element that is missing from the template node throws,
                    // and an empty one produces an empty tag.
                    sNode = node[column.ColumnName].InnerText;
                    break;
                }
                string txtFormat = string.Empty;
                if (sNode != string.Empty)
                {
                    txtFormat = Data[sNode].ToString().Trim();
                    txtFormat = txtFormat.Equals(string.Empty) ? string.Empty : "<![CDATA[" + txtFormat + "]]>";
                }
                sRes += string.Format("<{0}>{1}</{0}>", column.ColumnName, txtFormat);
            }
            sRes += "</Customer>";
            sRes += "</Customers>";
            return sRes;
        }

        /// <summary>
        /// Removes an all-zero fraction from a decimal when its text uses ',' as the decimal
        /// separator; if the text has no ',' it comes back unchanged. Example with a comma culture:
        /// 12.00 prints as "12,00", equals its rounded value and returns "12", while 12.50 prints
        /// as "12,50", differs from 13 and is returned as "12,50".
        /// </summary>
        private static string GetFormat(decimal vac)
        {
            string[] dec = (vac.ToString()).Split(',');
            if (dec.Count() > 1)
            {
                // The rounded value is converted to text and parsed back in the current culture
                // before it is compared with the original.
                if (vac != decimal.Parse(decimal.Round(vac, MidpointRounding.AwayFromZero).ToString()))
                {
                    int oldlen = vac.ToString().Split(',')[1].Length;
                    bool check = false;
                    // The loop sets check only when every fractional digit is '0'; the first
                    // non-zero digit clears it and stops the loop.
                    foreach (char ch in vac.ToString().Split(',')[1].ToCharArray())
                    {
                        if (ch == '0') check = true;
                        else
                        {
                            check = false;
                            break;
                        }
                    }
                    if (check) return dec[0].ToString();
                    else return vac.ToString();
                }
                else return dec[0].ToString();
            }
            else return vac.ToString();
        }

        /// <summary>
        /// Returns true when the key can be used and false when CheckInfoInvoices returns at least
        /// one row in a table named tbRes for this key.
        /// </summary>
        private static bool CheckTrungFkey(string proxyServer, string url, string Account, string ACpass, string Key,
            string username, string pass, string serialCert, string pattern, string serial)
        {
            bool rs = true;
            DataSet dtInfo;
            try
            {
                dtInfo = CheckInfoInvoices(proxyServer, url, Account, ACpass, 
                    Key, username, pass, serialCert, pattern, serial);
            }
            catch (XmlException)
            {
                // A reply that is not valid XML is treated as "no existing invoice", so publishing
                // goes ahead; other exceptions are not caught and propagate.
                return rs;
            }
            // A null reply yields a table named tbErr, which fails the name test, so it also
            // counts as no duplicate.
            if (dtInfo != null && dtInfo.Tables.Count > 0 && dtInfo.Tables[0].Rows.Count > 0 && dtInfo.Tables[0].TableName.Equals(tbNameRes))
                rs = false;
            return rs;
        }
    }
}
