/*
 * Talks to a SOAP invoice web service over HTTP POST and turns its XML replies into the result
 * layout made by InvoiceFunc.DataResStruct. In that layout, table 0 holds error rows (error_code,
 * mess_text) and table 1 holds invoice rows. The issue, replace, adjust and import methods first
 * call CheckTrungFkey, which lists the seller's invoices through GetListInvbyFkey and stops when
 * the key already has a numbered invoice. Only after that check do they post the caller's envelope
 * through Invoke and map the reply with GetDataResult; cancellation posts straight away. The
 * private Create* helpers build envelopes by mapping template XML onto DataSet rows, and
 * DownHoaDon opens a download page for an invoice code.
 */
using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Data;
using Microsoft.VisualBasic;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using static EvreDex.EInvoice.Util;
using JalroTra;
using System.Linq;

namespace FA11Einvoice
{
    /// <summary>
    /// Every member is static, so the credentials and template locations are shared by all callers
    /// in the process.
    /// </summary>
    class ThaiSon
    {
        #region AuthenticationData

        private static string userNameValue;
        private static string passwordValue;

        /// <summary>
        /// UserName and Password are what the duplicate-key checks send, whatever credentials are
        /// passed into the public methods.
        /// </summary>
        public static string UserName
        {
            get { return userNameValue; }
            set { userNameValue = value; }
        }

        public static string Password
        {
            get { return passwordValue; }
            set { passwordValue = value; }
        }

        #endregion

        #region Send Request
        /// <summary>
        /// Locations read by DataSet.ReadXml and XmlDocument.Load in CreateInvoiceInfo and
        /// CreateCancelInvoiceInfo; they start empty and must hold a readable template before those
        /// helpers run.
        /// </summary>
        private static string xmlInvoice = string.Empty;
        private static string xmlCancelInvoice = string.Empty;
        /// <summary>
        /// Posts xmlData to url with ?op=methodName appended, so ".../svc.asmx" and "HuyHoaDon"
        /// give ".../svc.asmx?op=HuyHoaDon", and loads the reply into a DataSet. Any exception is
        /// swallowed and null returned, including malformed xmlData, an HTTP error or an unparsable
        /// reply. GetDataResult then reports that null as error code 100.
        /// </summary>
        private static DataSet Invoke(string url, string methodName, string xmlData)
        {
            try
            {
                DataSet ds = new DataSet();
                url = string.Format("{0}?op={1}", url, methodName);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                req.ContentType = "text/xml;charset=\"utf-8\"";
                req.Accept = "text/xml";
                req.Method = "POST";

                XmlDocument doc = new XmlDocument();
                // Parsing before writing means malformed request XML fails before the request
                // stream is opened; the document is then written out re-serialized.
                doc.LoadXml(xmlData);

                using (Stream stm = req.GetRequestStream())
                {
                    doc.Save(stm);
                }

                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        string ResponseXml = rd.ReadToEnd();
                        StringReader stream = new StringReader(ResponseXml.ToString());

                        // ReadXml infers tables from the reply's elements, and GetDataResult later
                        // looks those tables up by element name.
                        ds.ReadXml(XmlReader.Create(stream));
                    }
                }
                return ds;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #endregion

        #region Implement Interface Function

        /// <summary>
        /// Issues an invoice: stt_rec is first looked up on the service, and xmlData is posted only
        /// if no numbered invoice already carries that key. The userName and password parameters
        /// are not read; the lookup uses the static UserName and Password, and the posted request
        /// carries whatever authentication xmlData contains.
        /// </summary>
        public static DataSet XuatHoaDonDienTu(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                DataSet dsRes0 = CheckTrungFkey(url, UserName, Password, stt_rec);
                // Rows in table 0 mean the lookup itself failed, for example its -200 row, so that
                // result is returned as-is and nothing is posted.
                if (dsRes0.Tables[0].Rows.Count > 0)
                    return dsRes0;

                else if (dsRes0.Tables[1].Rows.Count > 0)
                {
                    // Table 1 rows mean a listed invoice has SO_BIEN_LAI equal to stt_rec and a
                    // nonzero SO_HOA_DON, so the key is reported as already used with -201.
                    DataRow dr = dsRes.Tables[0].NewRow();
                    dr["error_code"] = "-201";
                    dr["mess_text"] = "Key " + stt_rec + " của hóa đơn đã sử dụng!";
                    dsRes.Tables[0].Rows.Add(dr);

                    return dsRes;
                }

                string methodName = "XuatHoaDonDienTu";

                DataSet dsRes1 = new DataSet();
                // A failed call yields null here, which GetDataResult turns into error 100 rather
                // than an exception.
                dsRes1 = Invoke(url, methodName, xmlData);

                string name = "XuatHoaDonDienTuResult";
                GetDataResult(ref dsRes, dsRes1, name, stt_rec);
            }
            catch (Exception ex)
            {
                // Reached when GetDataResult reads a row or column the reply lacks, among other
                // throws; the exception text becomes a -200 row.
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
                return dsRes;
            }
            return dsRes;
        }

        /// <summary>
        /// Maps a reply onto dsRes. A null reply adds error 100. Otherwise, the first row of the
        /// table named name fills one table 1 row, and a MsgError table adds one table 0 row. Both
        /// rows can come from the same reply, and a reply with neither table leaves dsRes
        /// unchanged.
        /// </summary>
        private static void GetDataResult(ref DataSet dsRes, DataSet dsRes0, string name, string stt_rec)
        {
            if (dsRes0 == null)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = 100;
                dr["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
                dsRes.Tables[0].Rows.Add(dr);
            }
            else
            {
                if (dsRes0 != null && dsRes0.Tables.Contains(name))
                {
                    DataRow dr = dsRes.Tables[1].NewRow();
                    dr["key"] = stt_rec;
                    // Each field falls back to an empty string when the reply lacks that column;
                    // DefaultView[0] assumes the table has at least one row.
                    dr["mau_hddt"] = dsRes0.Tables[name].Columns.Contains("MauSo") ? dsRes0.Tables[name].DefaultView[0]["MauSo"] : string.Empty;
                    dr["so_seri_hddt"] = dsRes0.Tables[name].Columns.Contains("KyHieu") ? dsRes0.Tables[name].DefaultView[0]["KyHieu"] : string.Empty;
                    dr["so_ct_hddt"] = dsRes0.Tables[name].Columns.Contains("SoHoaDon") ? dsRes0.Tables[name].DefaultView[0]["SoHoaDon"] : string.Empty;
                    dr["ma_hddt"] = dsRes0.Tables[name].Columns.Contains("MaEinvoice") ? dsRes0.Tables[name].DefaultView[0]["MaEinvoice"] : string.Empty;
                    dsRes.Tables[1].Rows.Add(dr);
                }
                if (dsRes0 != null && dsRes0.Tables.Contains("MsgError"))
                {
                    DataRow dr = dsRes.Tables[0].NewRow();
                    // The error code is the reply's code column, or stt_rec itself when that
                    // column is absent.
                    dr["error_code"] = dsRes0.Tables["MsgError"].Columns.Contains("code") ? dsRes0.Tables["MsgError"].DefaultView[0]["code"] : stt_rec;
                    // When M_LAN is "V", the message joins columns 1 and 3 of the first MsgError
                    // row with ".\n\r"; any other language uses column 2 alone. The positions are
                    // fixed, so a MsgError table with fewer than four columns throws in the "V"
                    // case, and the caller's catch turns that into -200.
                    dr["mess_text"] = "(Thái Sơn) - " + (StartupBase.M_LAN.Equals("V") ? dsRes0.Tables["MsgError"].Rows[0][1].ToString().Trim() + ".\n\r" + dsRes0.Tables["MsgError"].Rows[0][3].ToString().Trim() : dsRes0.Tables["MsgError"].Rows[0][2].ToString());
                    dsRes.Tables[0].Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Cancels by posting xmlData with op HuyHoaDon and mapping the HuyHoaDonResult table;
        /// unlike the other operations, it skips the duplicate-key lookup.
        /// </summary>
        public static DataSet HuyHoaDon(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                string methodName = "HuyHoaDon";
                DataSet dsRes0 = new DataSet();
                dsRes0 = Invoke(url, methodName, xmlData);
                string name = "HuyHoaDonResult";
                GetDataResult(ref dsRes, dsRes0, name, stt_rec);
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
                return dsRes;
            }
            return dsRes;
        }

        /// <summary>
        /// Replacement runs exactly the issuing path: duplicate-key lookup, then op
        /// XuatHoaDonDienTu mapped from XuatHoaDonDienTuResult. What makes it a replacement is only
        /// the content of xmlData.
        /// </summary>
        public static DataSet ThayTheHoaDon(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                DataSet dsRes0 = CheckTrungFkey(url, UserName, Password, stt_rec);
                if (dsRes0.Tables[0].Rows.Count > 0)
                    return dsRes0;

                if (dsRes0.Tables[1].Rows.Count > 0)
                {
                    DataRow dr = dsRes.Tables[0].NewRow();
                    dr["error_code"] = "-201";
                    dr["mess_text"] = "Key " + stt_rec + " của hóa đơn đã sử dụng!";
                    dsRes.Tables[0].Rows.Add(dr);

                    return dsRes;
                }

                string methodName = "XuatHoaDonDienTu";
                DataSet dsRes1 = new DataSet();
                dsRes1 = Invoke(url, methodName, xmlData);
                string name = "XuatHoaDonDienTuResult";
                GetDataResult(ref dsRes, dsRes1, name, stt_rec);
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
                return dsRes;
            }
            return dsRes;
        }

        /// <summary>
        /// Adjustment also runs exactly the issuing path; only the content of xmlData sets it
        /// apart.
        /// </summary>
        public static DataSet DieuChinhHoaDon(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                DataSet dsRes0 = CheckTrungFkey(url, UserName, Password, stt_rec);
                if (dsRes0.Tables[0].Rows.Count > 0)
                    return dsRes0;

                if (dsRes0.Tables[1].Rows.Count > 0)
                {
                    DataRow dr = dsRes.Tables[0].NewRow();
                    dr["error_code"] = "-201";
                    dr["mess_text"] = "Key " + stt_rec + " của hóa đơn đã sử dụng!";
                    dsRes.Tables[0].Rows.Add(dr);

                    return dsRes;
                }

                string methodName = "XuatHoaDonDienTu";
                DataSet dsRes1 = new DataSet();
                dsRes1 = Invoke(url, methodName, xmlData);
                string name = "XuatHoaDonDienTuResult";
                GetDataResult(ref dsRes, dsRes1, name, stt_rec);
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
                return dsRes;
            }
            return dsRes;
        }

        /// <summary>
        /// Same duplicate-key guard as issuing, but posts to op ImportThongTinHoaDon and reads the
        /// ImportThongTinHoaDonResult table.
        /// </summary>
        public static DataSet ImportThongTinHoaDon(string url, string userName, string password, string xmlData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            try
            {
                DataSet dsRes0 = CheckTrungFkey(url, UserName, Password, stt_rec);
                if (dsRes0.Tables[0].Rows.Count > 0)
                    return dsRes0;

                if (dsRes0.Tables[1].Rows.Count > 0)
                {
                    DataRow dr = dsRes.Tables[0].NewRow();
                    dr["error_code"] = "-201";
                    dr["mess_text"] = "Key " + stt_rec + " của hóa đơn đã sử dụng!";
                    dsRes.Tables[0].Rows.Add(dr);

                    return dsRes;
                }

                string methodName = "ImportThongTinHoaDon";
                DataSet dsRes1 = new DataSet();
                dsRes1 = Invoke(url, methodName, xmlData);
                string name = "ImportThongTinHoaDonResult";
                GetDataResult(ref dsRes, dsRes1, name, stt_rec);
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
                return dsRes;
            }
            return dsRes;
        }

        public static string DownHoaDon(string url, string ma_hddt)
        {
            string kq = string.Empty;

            try
            {
                Uri uri = new Uri(url);
                string path = uri.PathAndQuery;
                // Removing PathAndQuery from the full string leaves the scheme, host and any port.
                string baseURL = uri.ToString().Replace(path, string.Empty);
                string URL = string.Format("{0}/downloadfile.aspx?mhd={1}", baseURL, ma_hddt);
                Process.Start(URL);
                kq = ("OK");
            }
            catch (Exception ex)
            {
                kq = (ex.Message.Trim());
            }
            return kq;
        }

        #endregion

        #region Create SOAP DATA

        /// <summary>
        /// Wraps an invoice payload in a SOAP 1.1 envelope: the header from
        /// CreateAuthenticationData, then a body element named by ActionNode in the inv namespace,
        /// holding hoaDonEntity.
        /// </summary>
        private static string CreateSoapData(string userName, string password, DataSet dsData, string ActionNode)
        {
            string soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">" +
                          " <soapenv:Header>" + CreateAuthenticationData(userName, password) + "</soapenv:Header>" +
                          "<soapenv:Body><inv:" + ActionNode + ">" +
                          "   <inv:hoaDonEntity>" + CreateInvoiceInfo(dsData) + "" +
                          "   </inv:hoaDonEntity></inv:" + ActionNode + ">" +
                          "</soapenv:Body></soapenv:Envelope>";
            return soap;
        }

        /// <summary>
        /// Turns row 0 of dsData.Tables[0] and every row of dsData.Tables[1] into inv: elements
        /// through a mapping template loaded from xmlInvoice. The template's Master and Detail
        /// columns give the element names to emit. The text of the matching child under the first
        /// /Invoice/Master or /Invoice/Detail node names the dsData column to read, and an empty
        /// text emits an empty element.
        /// </summary>
        private static string CreateInvoiceInfo(DataSet dsData)
        {
            string vcXml = string.Empty;

            DataSet dsXml = new DataSet();

            // The template is read twice: as a DataSet for its column list and as an XmlDocument
            // for the mapping text, so both readings must agree.
            dsXml.ReadXml(xmlInvoice);

            XmlDocument vcDocument = new XmlDocument();
            vcDocument.Load(xmlInvoice);

            DataTable dtXml_Master = dsXml.Tables["Master"];
            DataTable dt_Master = dsData.Tables[0];
            DataTable dt_Detail = dsData.Tables[1];

            XmlNodeList nodeList = vcDocument.SelectNodes("/Invoice/Master");
            DataColumnCollection dtColl = null;

            dtColl = dtXml_Master.Columns;

            //Retrive data and create xml
            foreach (DataColumn dm in dtColl)
            {
                string vcExcelNum = string.Empty;

                foreach (XmlNode nodeAll in nodeList)
                {
                    // The XmlNode indexer returns the first child element with this name, or null,
                    // which would throw here; the break means only the first Master node is
                    // consulted.
                    vcExcelNum = nodeAll[dm.ColumnName].InnerText;
                    break;
                }

                // The template's key column is never emitted in the header.
                if (!dm.ColumnName.Equals("key"))
                {
                    string vcValue = string.Empty;

                    //Get header value
                    if (vcExcelNum != string.Empty)
                    {
                        // A column named in the template but absent from dt_Master throws here.
                        vcValue = dt_Master.Rows[0][vcExcelNum].ToString().Trim();

                        // Non-empty strings go into CDATA so characters like < and & need no
                        // escaping, and empty strings stay empty; types other than string and
                        // decimal keep their trimmed ToString text.
                        if (dt_Master.Rows[0][vcExcelNum].GetType() == typeof(string))
                            vcValue = vcValue.Equals(string.Empty) ? string.Empty : "<![CDATA[" + vcValue + "]]>";
                        else if (dt_Master.Rows[0][vcExcelNum].GetType() == typeof(decimal))
                        {
                            // A decimal equal to zero is sent as "0".
                            if (dt_Master.Rows[0][vcExcelNum].ToString().Trim().Equals(string.Empty) || (decimal)dt_Master.Rows[0][vcExcelNum] == 0)
                            {
                                vcValue = "0";
                            }
                            else
                            {
                                // GetFormat drops an all-zero fraction: under a culture with ','
                                // as decimal separator, 12.00m gives "12".
                                string vzIntDec = GetFormat((decimal)dt_Master.Rows[0][vcExcelNum]);
                                vcValue = vzIntDec.Replace(StartupBase.SysObj.GetOption("M_NUM_SEPARATOR").ToString(), "");
                                // The value sent is the GetFormat text with the M_NUM_POINT option
                                // replaced by '.', so "12,5" becomes "12.5" when that option is
                                // ','.
                                vcValue = vzIntDec.Replace(StartupBase.SysObj.GetOption("M_NUM_POINT").ToString(), ".");
                            }
                        }
                    }

                    // Element name is the template column; the value is inserted raw, as a CDATA
                    // section, a number or nothing.
                    vcXml += string.Format("<inv:{0}>{1}</inv:{0}>", dm.ColumnName, vcValue);
                }
            }


            // Detail rows go under one HangHoas element, one HangHoaEntity per dt_Detail row; with
            // no detail rows, an empty HangHoas is still emitted.
            vcXml += "<inv:HangHoas>";

            //Retrive data and create xml
            DataTable dtXml_Detail = dsXml.Tables["Detail"];
            nodeList = vcDocument.SelectNodes("/Invoice/Detail");

            dtColl = null;
            dtColl = dt_Detail.Columns;

            int r = dt_Detail.Rows.Count;

            // Unlike the header, the detail loop has no key exclusion. Each row j is read with the
            // same mapping, taken from the first Detail node.
            for (int j = 0; j < r; j++)
            {
                vcXml += "<inv:HangHoaEntity>";

                foreach (DataColumn dm in dtXml_Detail.Columns)
                {
                    string vcExcelNum = string.Empty;

                    foreach (XmlNode nodeAll in nodeList)
                    {
                        vcExcelNum = nodeAll[dm.ColumnName].InnerText;
                        break;
                    }

                    string vcValue = string.Empty;

                    //Get header value
                    if (vcExcelNum != string.Empty)
                    {
                        vcValue = dt_Detail.Rows[j][vcExcelNum].ToString().Trim();

                        if (dt_Detail.Rows[j][vcExcelNum].GetType() == typeof(string))
                            vcValue = vcValue.Equals(string.Empty) ? string.Empty : "<![CDATA[" + vcValue + "]]>";
                        else if (dt_Detail.Rows[j][vcExcelNum].GetType() == typeof(decimal))
                        {
                            if (dt_Detail.Rows[j][vcExcelNum].ToString().Trim().Equals(string.Empty) || (decimal)dt_Detail.Rows[j][vcExcelNum] == 0)
                            {
                                vcValue = "0";
                            }
                            else
                            {
                                // Same decimal handling as the header: all-zero fractions dropped,
                                // M_NUM_POINT replaced by '.'.
                                string vzIntDec = GetFormat((decimal)dt_Detail.Rows[j][vcExcelNum]);
                                vcValue = vzIntDec.Replace(StartupBase.SysObj.GetOption("M_NUM_SEPARATOR").ToString(), "");
                                vcValue = vzIntDec.Replace(StartupBase.SysObj.GetOption("M_NUM_POINT").ToString(), ".");
                            }
                        }
                    }

                    vcXml += string.Format("<inv:{0}>{1}</inv:{0}>", dm.ColumnName, vcValue);
                }

                vcXml += "</inv:HangHoaEntity>";
            }

            vcXml += "</inv:HangHoas>";

            return vcXml;
        }

        /// <summary>
        /// Builds the cancellation envelope: Authentication header, then HuyHoaDon/hoaDonHuy
        /// holding fields mapped from row 0 of dsData.Tables[0].
        /// </summary>
        private static string CreateSoapCancelInvoice(string userName, string password, DataSet dsData)
        {
            string soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">" +
                          "<soapenv:Header>       " + CreateAuthenticationData(userName, password) + " \n" +
                          "</soapenv:Header>" +
                          "<soapenv:Body>" +
                          "<inv:HuyHoaDon>" +
                          "<inv:hoaDonHuy>" + CreateCancelInvoiceInfo(dsData.Tables[0]) + "" +
                          "</inv:hoaDonHuy>" +
                          "</inv:HuyHoaDon>" +
                          "</soapenv:Body>" +
                          "</soapenv:Envelope>";

            return soap;
        }

        /// <summary>
        /// Same mapping as the invoice header, but the template comes from xmlCancelInvoice. Its
        /// element names are the Invoice table's columns, the mapping text comes from the root
        /// /Invoice node, and key is again skipped.
        /// </summary>
        private static string CreateCancelInvoiceInfo(DataTable dtData)
        {
            string vcXml = string.Empty;

            DataSet dsXml = new DataSet();
            dsXml.ReadXml(xmlCancelInvoice);

            XmlDocument vcDocument = new XmlDocument();
            vcDocument.Load(xmlCancelInvoice);

            DataTable dtXml = dsXml.Tables["Invoice"];
            XmlNodeList nodeList = vcDocument.SelectNodes("/Invoice");
            DataColumnCollection dtColl = null;

            dtColl = dtXml.Columns;

            //Retrive data and create xml
            foreach (DataColumn dm in dtColl)
            {
                string vcExcelNum = string.Empty;

                foreach (XmlNode nodeAll in nodeList)
                {
                    vcExcelNum = nodeAll[dm.ColumnName].InnerText;
                    break;
                }

                if (!dm.ColumnName.Equals("key"))
                {
                    string vcValue = string.Empty;

                    //Get header value
                    if (vcExcelNum != string.Empty)
                    {
                        vcValue = dtData.Rows[0][vcExcelNum].ToString().Trim();

                        if (dtData.Rows[0][vcExcelNum].GetType() == typeof(string))
                            vcValue = vcValue.Equals(string.Empty) ? string.Empty : "<![CDATA[" + vcValue + "]]>";
                        else if (dtData.Rows[0][vcExcelNum].GetType() == typeof(decimal))
                        {
                            if (dtData.Rows[0][vcExcelNum].ToString().Trim().Equals(string.Empty) || (decimal)dtData.Rows[0][vcExcelNum] == 0)
                            {
                                vcValue = "0";
                            }
                            else
                            {
                                string vzIntDec = GetFormat((decimal)dtData.Rows[0][vcExcelNum]);
                                vcValue = vzIntDec.Replace(StartupBase.SysObj.GetOption("M_NUM_SEPARATOR").ToString(), "");
                                vcValue = vzIntDec.Replace(StartupBase.SysObj.GetOption("M_NUM_POINT").ToString(), ".");
                            }
                        }
                    }

                    vcXml += string.Format("<inv:{0}>{1}</inv:{0}>", dm.ColumnName, vcValue);
                }
            }

            return vcXml;
        }

        /// <summary>
        /// Splits decimal.ToString() on ',', so fractions are only trimmed when the current
        /// culture's decimal separator is a comma; otherwise the text comes back unchanged. With a
        /// comma, an integral value loses its fraction: 12.00m gives "12,00", equals its rounded
        /// value 12, and returns "12". A non-integral 12.50m differs from 13, its first fraction
        /// digit '5' is not '0', and "12,50" is returned whole.
        /// </summary>
        private static string GetFormat(decimal vac)
        {
            string itemVal = vac.ToString();
            string[] itemVal1 = itemVal.Split(',');
            if (itemVal1.Count() > 1)
            {
                // Rounding only serves to test whether vac is integral; parsing the rounded text
                // back relies on the same culture.
                if (vac != decimal.Parse(Math.Round(vac, MidpointRounding.AwayFromZero).ToString()))
                {
                    int soSauDauPhay = vac.ToString().Split(',')[1].Length;

                    bool phanSP = false;

                    // phanSP stays true only if every fraction digit is '0', and the loop stops at
                    // the first other digit.
                    foreach (char c in vac.ToString().Split(',')[1].ToCharArray())
                    {
                        if (c.Equals('0')) phanSP = true;
                        else
                        {
                            phanSP = false;
                            break;
                        }
                    }

                    if (phanSP)
                        return itemVal1[0].ToString();
                    else return vac.ToString();
                }
                else return itemVal1[0].ToString();
            }
            else return vac.ToString();
        }

        /// <summary>
        /// Puts userName and password inside CDATA sections, so characters like &lt; and &amp; need
        /// no escaping.
        /// </summary>
        private static string CreateAuthenticationData(string userName, string password)
        {
            string authenticationData = "<inv:Authentication xmlns=\"http://thaison.vn/inv\">" +
                                 "           <inv:userName><![CDATA[" + userName + "]]></inv:userName>" +
                                "           <inv:password><![CDATA[" + password + "]]></inv:password>" +
                                "</inv:Authentication>";

            return authenticationData;
        }
        #endregion // Create Soap Data

        #region GetListInvoice

        /// <summary>
        /// Asks the DanhSachHoaDon operation for the seller's invoices. Table 1 receives those
        /// whose SO_BIEN_LAI equals one of the ';'-separated keys in listFkey and whose SO_HOA_DON
        /// parses to a nonzero integer. Errors become a -200 row in table 0, and an empty reply
        /// returns the structure with no rows.
        /// </summary>
        public static DataSet GetListInvbyFkey(string url, string FromDay, string ToDay, string username, string pass, string listFkey)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            // The extra table 1 columns are added only when DataResStruct has not already created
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

            // Split keeps empty entries: "A;B;" gives A, B and an empty key.
            string[] keys = listFkey.Split(';');

            string methodName = "DanhSachHoaDon";
            DataSet xmlData1 = new DataSet();

            try
            {
                // TuNgay and DenNgay are sent only when given. DateTime.Parse reads them under the
                // current culture and they are reformatted as yyyy-MM-dd, so an unparsable date
                // ends in the -200 path. BenBanMST is the seller tax code from the M_MA_THUE
                // option.
                string xmlData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">" +
                                  "<soapenv:Header>" +
                                  "<inv:Authentication xmlns=\"http://thaison.vn/inv\">" +
                                  "<inv:userName><![CDATA[" + username + "]]></inv:userName>" +
                                  "<inv:password><![CDATA[" + pass + "]]></inv:password>" +
                                  "</inv:Authentication>" +
                                  "</soapenv:Header>" +
                                  "<soapenv:Body>" +
                                  "<inv:DanhSachHoaDon>" +
                                  (FromDay != null && FromDay != string.Empty ? "<inv:TuNgay><![CDATA[" + DateTime.Parse(FromDay).ToString("yyyy-MM-dd") + "]]></inv:TuNgay>" : string.Empty) +
                                  (ToDay != null && ToDay != string.Empty ? "<inv:DenNgay><![CDATA[" + DateTime.Parse(ToDay).ToString("yyyy-MM-dd") + "]]></inv:DenNgay>" : string.Empty) +
                                  "<inv:BenBanMST><![CDATA[" + StartupBase.SysObj.GetOption("M_MA_THUE").ToString().Trim() + "]]></inv:BenBanMST>" +
                                  "</inv:DanhSachHoaDon>" +
                                  "</soapenv:Body>" +
                                  "</soapenv:Envelope>";

                // Posted directly rather than through Invoke, because the reply needs the envelope
                // unwrapping below.
                string url1 = string.Format("{0}?op={1}", url, methodName);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url1);

                req.ContentType = "text/xml;charset=\"utf-8\"";
                req.Accept = "text/xml";
                req.Method = "POST";

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlData);
                using (Stream stm = req.GetRequestStream())
                {
                    doc.Save(stm);
                }

                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        string ResponseXml = rd.ReadToEnd();

                        XmlDocument xml = new XmlDocument();
                        // With no resolver, any DTD or external entity in the reply is not
                        // fetched.
                        xml.XmlResolver = null;
                        xml.LoadXml(ResponseXml.ToString());
                        XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
                        ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                        ns.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        ns.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");

                        // InnerText of the envelope concatenates all its text, and that text is
                        // parsed again as XML below. If no Envelope node is found,
                        // SelectSingleNode returns null and this line throws into the -200 path.
                        string Result = xml.SelectSingleNode("//soap:Envelope", ns).InnerText;

                        if (string.IsNullOrEmpty(Result))
                            return dsRes;

                        StringReader stream1 = new StringReader(Result.ToString());
                        xmlData1.ReadXml(XmlReader.Create(stream1));

                        // Clone copies only the schema, giving an empty table with the reply's
                        // columns to collect accepted rows; it is null when the reply produced no
                        // table.
                        DataTable dsInvoice = xmlData1.Tables.Count > 0 ? xmlData1.Tables[0].Copy().Clone() : null;

                        if (xmlData1.Tables.Count > 0 && xmlData1.Tables[0].Rows.Count > 0)
                        {
                            // Pairs every row with every key and keeps the pairs whose SO_BIEN_LAI
                            // equals the key ordinally; a key listed twice adds its row twice.
                            List<DataRow> lstRecord = xmlData1.Tables[0].AsEnumerable().SelectMany(a => keys, (a, b) => new { row = a, data = b })
                                .Where(a => string.Equals(a.row.Field<string>("SO_BIEN_LAI"), a.data)).Select(a => a.row).ToList();
                            if (lstRecord != null && lstRecord.Any())
                            {
                                foreach (DataRow dr1 in lstRecord)
                                {
                                    DataRow dr = dr1;

                                    int so_hd = 0;
                                    // A missing or non-numeric SO_HOA_DON leaves so_hd at 0 and
                                    // the row is skipped, so only invoices that already carry a
                                    // number count.
                                    int.TryParse(dr["SO_HOA_DON"].ToString(), out so_hd);

                                    if (!so_hd.Equals(0))
                                    {
                                        DataRow dr2 = dsInvoice.NewRow();
                                        dr2.ItemArray = dr.ItemArray;
                                        dsInvoice.Rows.Add(dr2);
                                    }
                                }
                            }

                            if (dsInvoice.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsInvoice.Rows)
                                {
                                    DataRow dr1 = dsRes.Tables[1].NewRow();
                                    // SO_BIEN_LAI is the key the caller sent, so it fills both
                                    // stt_rec and key.
                                    dr1["stt_rec"] = dr["SO_BIEN_LAI"];//client soBL
                                    dr1["key"] = dr["SO_BIEN_LAI"];//client soBL
                                    // int.Parse throws on a missing or non-numeric status, sending
                                    // the whole call to the -200 path.
                                    dr1["tinh_trang_hddt"] = GetStatus(int.Parse(dr["TRANG_THAI_DIEU_CHINH"].ToString()));//trangThaiDieuChinh
                                    dr1["mau_hddt"] = dr["MAU_SO"];
                                    dr1["so_seri_hddt"] = dr["KY_HIEU"];
                                    dr1["so_ct_hddt"] = dr["SO_HOA_DON"];
                                    dsRes.Tables[1].Rows.Add(dr1);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = "-200";
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
                return dsRes;
            }
            return dsRes;
        }

        /// <summary>
        /// Translates the service's adjustment status into the code written to tinh_trang_hddt: 1
        /// becomes 2, 3 becomes 4, 5 becomes 3, 7 becomes 9, and any other value, 11 included,
        /// becomes 0. The result is boxed so it can be assigned straight to a DataRow field.
        /// </summary>
        private static object GetStatus(int p)
        {
            int kq = 0;
            //   Tình trạng điều chỉnh: 1 - điều chỉnh, 11 - Hóa đơn giá trị gia tăng, 3 - Hóa đơn thay thế, 5 - Hóa đơn là giải trình, 7 - Hóa đơn hủy.
            // MasterInvoice.AdjustInvoiceStatus : 2 - - Điều chỉnh, 4 - Thay thế, 3 - Giải trình, 9 - Hủy, 0 -  Khác
            switch (p)
            {
                case 1:
                    kq = 2;
                    break;
                case 3:
                    kq = 4;
                    break;
                case 5:
                    kq = 3;
                    break;
                case 7:
                    kq = 9;
                    break;
                default:
                    kq = 0;
                    break;
            }
            return kq;
        }
        /// <summary>
        /// Duplicate-key probe run before posting: lists invoices with no date bounds for Key
        /// alone. Callers treat table 0 rows as a failed lookup and table 1 rows as the key being
        /// already used.
        /// </summary>
        private static DataSet CheckTrungFkey(string url, string Account, string ACpass, string Key)
        {
            DataSet dsXacThuc = GetListInvbyFkey(url, string.Empty, string.Empty, Account, ACpass, Key);
            return dsXacThuc;
        }


        #endregion
    }
}
