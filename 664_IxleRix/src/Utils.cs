using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using System.IO;
using System.Net;

namespace IxleRix
{
    /// <summary>
    /// Chứa các hàm xử lý chung
    /// <example>
    /// Lớp chứa hàm xử lý chung
    /// </example>
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Path of the field-mapping template that CreateInvoiceInfo reads. It is static and
        /// shared, so each public method must set it immediately before calling CreateSoapData, or
        /// the previous call's template is used.
        /// </summary>
        private static string xmlInvoice = string.Empty;
        private static string xmlCancelInvoice = string.Empty;

        /// <summary>
        /// Nhận lệnh
        /// </summary>
        /// <param name="url">Đường dẫn web service</param>
        /// <param name="methodName">Tên hàm trên web service tương ứng</param>
        /// <param name="xmlData">Xml truyền lên web service qua soap</param>
        private static DataSet Invoke(string url, string methodName, string xmlData)
        {
            try
            {
                DataSet ds = new DataSet();

                // The SOAP method is appended as ?op=name on the service URL.
                url = string.Format("{0}?op={1}", url, methodName);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url ?? "");
                webRequest.ContentType = "text/xml;charset=\"utf-8\"";
                webRequest.Accept = "text/xml";
                webRequest.Method = "POST";

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlData);

                using (Stream stream = webRequest.GetRequestStream())
                {
                    xmlDoc.Save(stream);
                }

                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string soapResult = rd.ReadToEnd();
                        StringReader reader = new StringReader(soapResult.ToString());

                        // ReadXml turns the nested response elements into tables named after the
                        // elements, such as XuatHoaDonDienTuResult or MsgError.
                        ds.ReadXml(reader);
                    }
                }
                return ds;
            }
            catch (Exception ex)
            {
                string message = ex.Message;

                // Any failure, whether in network, HTTP or XML parsing, returns null. Callers then
                // return an empty DataSet.
                return null;
            }
        }
        /// <summary>
        /// Hàm xuất hóa đơn điện tử
        /// </summary>
        /// <param name="url">Đường dẫn phương thức Web Service</param>
        /// <param name="userName">Tài khoản xác thực</param>
        /// <param name="password">Mật khẩu xác thực</param>
        /// <param name="dsData">Dữ liệu xuất hóa đơn điện tử, gồm 2 table: t_so: thông tin master, t_so1: thông tin detail</param>
        /// <returns>Trả về kết quả thực hiện cùng thông tin liên quan đến hóa đơn hoặc thông báo lỗi theo field MsgError</returns>
        public static DataSet XuatHoaDonDienTu(string url, string userName, string password, DataSet dsData)
        {

            DataSet dsRes = new DataSet();

            string fileXML = "Invoices.xml";

            // Templates are located under the folder of the assembly holding StartupBase, not
            // under the working directory.
            string currentDirectory = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);

            xmlInvoice = Path.Combine(currentDirectory, Path.Combine("Template\\Invoice\\ThaiSon", fileXML));

            string methodName = "XuatHoaDonDienTu";

            // xmlInvoice must already point to the template before this call.
            string xml = CreateSoapData(userName, password, dsData,methodName);

            DataSet ds = new DataSet();

            ds = Invoke(url, methodName, xml);


            if (ds != null)
            {
                string nameResult = "XuatHoaDonDienTuResult";
                // The first row of the first input table must hold stt_rec, which is echoed back
                // in the result.
                if (ds.Tables.Contains(nameResult))
                {
                    //XuatHoaDonDienTuResult
                    dsRes.Tables.Add(GetDataRes(ds, nameResult, dsData.Tables[0].Rows[0]["stt_rec"].ToString()));
                }

                if (ds.Tables.Contains("MsgError"))
                {
                    // The table is copied because a DataTable can belong to only one DataSet.
                    dsRes.Tables.Add(ds.Tables["MsgError"].Copy());
                }
            }

            return dsRes;
        }
        /// <summary>
        /// Hàm huy hoa đơn điện tử
        /// </summary>
        /// <param name="url">Đường dẫn phương thức Web Service</param>
        /// <param name="userName">Tài khoản xác thực</param>
        /// <param name="password">Mật khẩu xác thực</param>
        /// <param name="dsData">Dữ liệu huy hóa đơn điện tử, gồm 1 table: t_so: thông tin hóa đơn gốc</param>
        /// <returns>Trả về kết quả thực hiện cùng thông tin liên quan đến hóa đơn hoặc thông báo lỗi theo field MsgError</returns>
        public static DataSet HuyHoaDon(string url, string userName, string password, DataSet dsData)
        {
            DataSet dsRes = new DataSet();

            string fileXML = "CancelInvoices.xml";

            string currentDirectory = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);

            xmlCancelInvoice = Path.Combine(currentDirectory, Path.Combine("Template\\Invoice\\ThaiSon", fileXML));

            string methodName = "HuyHoaDon";

            // The cancel request reads xmlCancelInvoice, which is set just above.
            string xml = CreateSoapCancelInvoice(userName, password, dsData);

            DataSet ds = new DataSet();

            ds = Invoke(url, methodName, xml);


            if (ds != null)
            {
                string nameResult = "HuyHoaDonResult";
                if (ds.Tables.Contains(nameResult))
                {
                    dsRes.Tables.Add(GetDataRes(ds, nameResult, dsData.Tables[0].Rows[0]["stt_rec"].ToString()));
                }

                if (ds.Tables.Contains("MsgError"))
                {
                    dsRes.Tables.Add(ds.Tables["MsgError"].Copy());
                }
            }

            return dsRes;
        }

        /// <summary>
        /// Hàm thay thế hoa đơn điện tử
        /// </summary>
        /// <param name="url">Đường dẫn phương thức Web Service</param>
        /// <param name="userName">Tài khoản xác thực</param>
        /// <param name="password">Mật khẩu xác thực</param>
        /// <param name="dsData">Dữ liệu xuất hóa đơn thay thế, gồm 2 table: t_so: thông tin master, t_so1: thông tin detail</param>
        /// <returns>Trả về kết quả thực hiện cùng thông tin liên quan đến hóa đơn hoặc thông báo lỗi theo field MsgError</returns>
        public static DataSet ThayTheHoaDon(string url, string userName, string password, DataSet dsData)
        {
            DataSet dsRes = new DataSet();

            string fileXML = "ReplaceInvoices.xml";

            string currentDirectory = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);

            xmlInvoice = Path.Combine(currentDirectory, Path.Combine("Template\\Invoice\\ThaiSon", fileXML));

            // Replacing calls the same service method as issuing. Only the template differs.
            string methodName = "XuatHoaDonDienTu";

            string xml = CreateSoapData(userName, password, dsData, methodName);

            DataSet ds = new DataSet();

            ds = Invoke(url, methodName, xml);


            if (ds != null)
            {
                string nameResult = "XuatHoaDonDienTuResult";
                if (ds.Tables.Contains(nameResult))
                {
                    //XuatHoaDonDienTuResult
                    dsRes.Tables.Add(GetDataRes(ds, nameResult, dsData.Tables[0].Rows[0]["stt_rec"].ToString()));
                }

                if (ds.Tables.Contains("MsgError"))
                {
                    dsRes.Tables.Add(ds.Tables["MsgError"].Copy());
                }
            }

            return dsRes;
        }

        /// <summary>
        /// Hàm điều chỉnh hóa đơn điện tử
        /// </summary>
        /// <param name="url">Đường dẫn phương thức Web Service</param>
        /// <param name="userName">Tài khoản xác thực</param>
        /// <param name="password">Mật khẩu xác thực</param>
        /// <param name="dsData">Dữ liệu xuất hóa đơn , gồm 2 table: t_so: thông tin master, t_so1: thông tin detail</param>
        /// <returns>Trả về kết quả thực hiện cùng thông tin liên quan đến hóa đơn hoặc thông báo lỗi theo field MsgError</returns>
        public static DataSet DieuChinhHoaDon(string url, string userName, string password, DataSet dsData)
        {
            DataSet dsRes = new DataSet();

            string fileXML = "AdjustInvoices.xml";

            string currentDirectory = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);

            xmlInvoice = Path.Combine(currentDirectory, Path.Combine("Template\\Invoice\\ThaiSon", fileXML));

            // Adjusting also calls XuatHoaDonDienTu, using the adjust template.
            string methodName = "XuatHoaDonDienTu";

            string xml = CreateSoapData(userName, password, dsData, methodName);

            DataSet ds = new DataSet();

            ds = Invoke(url, methodName, xml);


            if (ds != null)
            {
                string nameResult = "XuatHoaDonDienTuResult";
                if (ds.Tables.Contains(nameResult))
                {
                    //XuatHoaDonDienTuResult
                    dsRes.Tables.Add(GetDataRes(ds, nameResult, dsData.Tables[0].Rows[0]["stt_rec"].ToString()));
                }

                if (ds.Tables.Contains("MsgError"))
                {
                    dsRes.Tables.Add(ds.Tables["MsgError"].Copy());
                }
            }

            return dsRes;
        }

        /// <summary>
        /// Hàm xuất hóa đơn cũ
        /// </summary>
        /// <param name="url">Đường dẫn phương thức Web Service</param>
        /// <param name="userName">Tài khoản xác thực</param>
        /// <param name="password">Mật khẩu xác thực</param>
        /// <param name="dsData">Dữ liệu xuất hóa đơn cũ, gồm 2 table: t_so: thông tin master, t_so1: thông tin detail</param>
        /// <returns>Trả về kết quả thực hiện cùng thông tin liên quan đến hóa đơn hoặc thông báo lỗi theo field MsgError</returns>
        public static DataSet ImportThongTinHoaDon(string url, string userName, string password, DataSet dsData)
        {
            DataSet dsRes = new DataSet();

            string fileXML = "Invoices.xml";

            string currentDirectory = Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location);

            xmlInvoice = Path.Combine(currentDirectory, Path.Combine("Template\\Invoice\\ThaiSon", fileXML));

            // Importing reuses the issue template but calls the ImportThongTinHoaDon method.
            string methodName = "ImportThongTinHoaDon";

            string xml = CreateSoapData(userName, password, dsData, methodName);

            DataSet ds = new DataSet();

            ds = Invoke(url, methodName, xml);


            if (ds != null)
            {
                string nameResult = "ImportThongTinHoaDonResult";
                if (ds.Tables.Contains(nameResult))
                {
                    dsRes.Tables.Add(GetDataRes(ds, nameResult, dsData.Tables[0].Rows[0]["stt_rec"].ToString()));
                }

                if (ds.Tables.Contains("MsgError"))
                {
                    dsRes.Tables.Add(ds.Tables["MsgError"].Copy());
                }
            }

            return dsRes;
        }



        /// <summary>
        /// Tải hóa đơn
        /// </summary>
        /// <param name="url">Đường dẫn phương thức Web Service</param>
        /// <param name="ma_hddt">Mã hóa đơn điện tử</param>
        /// <example>
        /// <code>
        /// Utils.DownHoaDon(url, txtMa_HDDT.Text);
        /// </code>
        /// </example>

        public static void DownHoaDon(string url, string ma_hddt)
        {
            Uri uri = new Uri(url);
            string urlCurrent = uri.PathAndQuery;
            string urlHome = uri.ToString().Replace(urlCurrent, "");
            string downLink = string.Format("{0}/downloadfile.aspx?mhd={1}", urlHome, Uri.EscapeDataString(ma_hddt ?? string.Empty));

            // Starting a URL opens it in the default browser. Nothing is downloaded by this code
            // itself.
            System.Diagnostics.Process.Start(downLink);
        }

        /// <summary>
        /// Xử lý chuyển data thành xml gửi lên web service thông qua method Soap
        /// </summary>
        /// <param name="userName">Tài khoản xác thực</param>
        /// <param name="password">Mật khẩu xác thực</param>
        /// <param name="dsData">Dữ liệu xuất hóa đơn điện tử, gồm 2 table: t_so: thông tin master, t_so1: thông tin detail</param>
        /// <param name="ActionNode">Tên thẻ node gọi method</param>
        private static string CreateSoapData(string userName, string password, DataSet dsData, string ActionNode)
        {
            // ActionNode is used as the body element name in the inv namespace, so it must match
            // the service method.
            string xml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\"> <soapenv:Header>"
                         + CreateAuthenticationData(userName, password)
                         + "</soapenv:Header><soapenv:Body><inv:" + ActionNode + ">"
                         + "   <inv:hoaDonEntity>" + CreateInvoiceInfo(dsData) + "   </inv:hoaDonEntity></inv:" + ActionNode + "></soapenv:Body></soapenv:Envelope>";

            return xml;
        }

        /// <summary>
        /// Chuẩn bị data để xử lý tạo thành xml
        /// </summary>
        /// <param name="dsData">Dữ liệu xuất hóa đơn điện tử, gồm 2 table: t_so: thông tin master, t_so1: thông tin detail</param>
        private static string CreateInvoiceInfo(DataSet dsData)
        {
            string result = string.Empty;

            DataSet dsxml = new DataSet();

            // The template is read twice: as a DataSet to list the columns in order, and as an
            // XmlDocument to read each alias text.
            dsxml.ReadXml(xmlInvoice);

            XmlDocument doc = new XmlDocument();
            doc.Load(xmlInvoice);


            DataTable dtMasterXml = dsxml.Tables["Master"];
            DataTable dtMaster = dsData.Tables[0];
            DataTable dtDetail = dsData.Tables[1];

            XmlNodeList nodeMasterList = doc.SelectNodes("/Invoice/Master");

            DataColumnCollection Dumcol = null;

            Dumcol = dtMasterXml.Columns;

            foreach (DataColumn dcol in Dumcol)
            {
                string nameColAlias = string.Empty;

                foreach (XmlNode node in nodeMasterList)
                {
                    // Only the first matching template node is read. The text of the child element
                    // named like the column gives the source column in the data row. The column
                    // name itself becomes the outgoing element name.
                    nameColAlias = node[dcol.ColumnName].InnerText;
                    break;
                }

                // The template's "key" column is never sent to the service.
                if (!dcol.ColumnName.Equals("key"))
                {
                    string valueCol = string.Empty;

                    // An empty alias sends an empty element for that field.
                    if (nameColAlias != string.Empty)
                    {
                        valueCol = dtMaster.Rows[0][nameColAlias].ToString().Trim();

                        // Non-empty strings are wrapped in CDATA so characters such as & and <
                        // pass through. An empty string stays an empty element.
                        if (dtMaster.Rows[0][nameColAlias].GetType() == typeof(System.String))

                            valueCol = valueCol.Equals(string.Empty) ? string.Empty : "<![CDATA[" + valueCol + "]]>";

                        else if (dtMaster.Rows[0][nameColAlias].GetType() == typeof(System.Decimal))
                        {
                            // Zero or blank decimals are sent as "0" without formatting.
                            if (dtMaster.Rows[0][nameColAlias].ToString().Trim().Equals(string.Empty) || (Decimal)dtMaster.Rows[0][nameColAlias] == 0)
                            {
                                valueCol = "0";
                            }
                            else
                            {
                                string format = GetFormat((Decimal)dtMaster.Rows[0][nameColAlias]);


                                valueCol = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_SEPARATOR").ToString(), "");
                                valueCol = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_POINT").ToString(), ".");
                            }
                        }
                    }

                    result += string.Format("<inv:{0}>{1}</inv:{0}>", dcol.ColumnName, valueCol);
                }

            }

            result += "<inv:HangHoas>";

            DataTable dtDetailXml = dsxml.Tables["Detail"];
            nodeMasterList = doc.SelectNodes("/Invoice/Detail");
            Dumcol = null;
            Dumcol = dtDetail.Columns;

            // One HangHoaEntity is written per detail row, with fields in the order of the
            // template's Detail columns.
            int rows = dtDetail.Rows.Count;

            for (int i = 0; i < rows; i++)
            {
                result += "<inv:HangHoaEntity>";
                foreach (DataColumn dcol in dtDetailXml.Columns)
                {
                    string nameColAlias = string.Empty;

                    foreach (XmlNode node in nodeMasterList)
                    {
                        nameColAlias = node[dcol.ColumnName].InnerText;
                        break;
                    }

                    string valueCol = string.Empty;
                    // This uses the same alias rules as the master fields, applied to row i of the
                    // detail table.
                    if (nameColAlias != string.Empty)
                    {
                        valueCol = dtDetail.Rows[i][nameColAlias].ToString().Trim();

                        if (dtDetail.Rows[i][nameColAlias].GetType() == typeof(System.String))

                            valueCol = valueCol.Equals(string.Empty) ? string.Empty : "<![CDATA[" + valueCol + "]]>";

                        else if (dtDetail.Rows[i][nameColAlias].GetType() == typeof(System.Decimal))
                        {
                            if (dtDetail.Rows[i][nameColAlias].ToString().Trim().Equals(string.Empty) || (decimal)dtDetail.Rows[i][nameColAlias] == 0)
                            {
                                valueCol = "0";
                            }
                            else
                            {


                                string format = GetFormat((Decimal)dtDetail.Rows[i][nameColAlias]);

                                valueCol = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_SEPARATOR").ToString(), "");
                                valueCol = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_POINT").ToString(), ".");
                            }
                        }
                    }

                    result += string.Format("<inv:{0}>{1}</inv:{0}>", dcol.ColumnName, valueCol);
                }
                result += "</inv:HangHoaEntity>";
            }
            result += "</inv:HangHoas>";

            return result;
        }

        /// <summary>
        /// Xử lý chuyển data thành xml huy hóa đơn điện tử gửi lên web service thông qua method Soap
        /// </summary>
        /// <param name="userName">Tài khoản xác thực</param>
        /// <param name="password">Mật khẩu xác thực</param>
        /// <param name="dsData">Dữ liệu xuất hóa đơn điện tử, gồm 1 table: t_so</param>
        private static string CreateSoapCancelInvoice(string userName, string password, DataSet dsData)
        {
            // The cancel body is fixed as HuyHoaDon/hoaDonHuy, whatever methodName the caller
            // passes to Invoke.
            string xml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\"><soapenv:Header>       "
                            + CreateAuthenticationData(userName, password) + " \n"
                            + "</soapenv:Header><soapenv:Body><inv:HuyHoaDon><inv:hoaDonHuy>"
                            + CreateCancelInvoiceInfo(dsData.Tables[0])

                            + "</inv:hoaDonHuy></inv:HuyHoaDon></soapenv:Body></soapenv:Envelope>";

            return xml;
        }

        /// <summary>
        /// Hàm chuẩn bị dữ liệu để xử lý tạo xml
        /// </summary>
        /// <param name="dtData">Dữ liệu xuất hóa đơn điện tử, gồm 1 table: t_so</param>
        private static string CreateCancelInvoiceInfo(DataTable dtData)
        {
            string result = string.Empty;

            DataSet dsxml = new DataSet();

            dsxml.ReadXml(xmlCancelInvoice);

            XmlDocument doc = new XmlDocument();
            doc.Load(xmlCancelInvoice);


            // The cancel template has a single Invoice table, and values are taken from the first
            // row of dtData only.
            DataTable dtInvoice = dsxml.Tables["Invoice"];

            XmlNodeList nodeMasterList = doc.SelectNodes("/Invoice");

            DataColumnCollection Dumcol = null;


            Dumcol = dtInvoice.Columns;

            foreach (DataColumn dcol in Dumcol)
            {
                string nameColAlias = string.Empty;

                foreach (XmlNode node in nodeMasterList)
                {
                    nameColAlias = node[dcol.ColumnName].InnerText;
                    break;
                }

                // Here too, the "key" column is skipped.
                if (!dcol.ColumnName.Equals("key"))
                {
                    string valueCol = string.Empty;

                    if (nameColAlias != string.Empty)
                    {
                        valueCol = dtData.Rows[0][nameColAlias].ToString().Trim();

                        if (dtData.Rows[0][nameColAlias].GetType() == typeof(System.String))

                            valueCol = valueCol.Equals(string.Empty) ? string.Empty : "<![CDATA[" + valueCol + "]]>";

                        else if (dtData.Rows[0][nameColAlias].GetType() == typeof(System.Decimal))
                        {
                            if (dtData.Rows[0][nameColAlias].ToString().Trim().Equals(string.Empty) || (Decimal)dtData.Rows[0][nameColAlias] == 0)
                            {
                                valueCol = "0";
                            }
                            else
                            {
                                string format = GetFormat((Decimal)dtData.Rows[0][nameColAlias]);


                                valueCol = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_SEPARATOR").ToString(), "");
                                valueCol = format.Replace(JalroTra.StartupBase.SysObj.GetOption("M_NUM_POINT").ToString(), ".");
                            }
                        }
                    }

                    result += string.Format("<inv:{0}>{1}</inv:{0}>", dcol.ColumnName, valueCol);
                }

            }

            return result;
        }

        /// <summary>
        /// Hàm chuyển đổi kiểu Số liệu thành kiểu chuỗi
        /// </summary>
        /// <param name="vac">Số</param>
        /// <returns>Chuỗi</returns>
        private static string GetFormat(decimal vac)
        {
            string v = vac.ToString();
            // This splits on ',', so it relies on the current culture writing the decimal point as
            // a comma. Where the point is '.', there is only one part and vac.ToString() is
            // returned unchanged, e.g. "12.50".
            string[] words = v.Split(',');

            if (words.Count() > 1)
            {
                // A value that equals its own rounding keeps only the integer part, e.g. 12,00
                // gives "12". Other values keep their full text, e.g. 12,50 gives "12,50".
                if (vac != decimal.Parse(Math.Round(vac, MidpointRounding.AwayFromZero).ToString()))
                {
                    int m = (vac.ToString()).Split(',')[1].Length;

                    bool flat = false;
                    char[] entlen = (vac.ToString()).Split(',')[1].ToCharArray();


                    // A flag is set only when every digit after the comma is '0'.
                    foreach (Char ch in entlen)
                    {
                        if (ch == '0')
                            flat = true;
                        else
                        {
                            flat = false;
                            break;
                        }
                    }


                    if (flat)
                        return words[0].ToString();
                    else
                        return vac.ToString();

                }
                return words[0].ToString();
            }
            else
            {
                return vac.ToString();
            }
        }

        /// <summary>
        /// Xử lý chuyển username và password thành xml
        /// </summary>
        /// <param name="userName">Tài khoản xác thực</param>
        /// <param name="password">Mật khẩu xác thực</param>
        private static string CreateAuthenticationData(string userName, string password)
        {
            // Credentials go in the SOAP header inside CDATA so that special characters are not
            // parsed as markup.
            string result = "<inv:Authentication xmlns=\"http://thaison.vn/inv\">"
                            +"           <inv:userName><![CDATA[" + userName + "]]></inv:userName>"
                            +"           <inv:password><![CDATA[" + password + "]]></inv:password></inv:Authentication>";

            return result;
        }
        /// <summary>
        /// Xử lý kết quả trả về result
        /// </summary>
        /// <param name="name">Tên node result</param>
        /// <returns>DataTable</returns>
        private static DataTable GetDataRes(DataSet dsin, string name, string stt_rec)
        {

            DataTable dt = new DataTable();

            dt.TableName = name;

            // These column names are the local field names that callers read back.
            dt.Columns.Add("stt_rec");
            dt.Columns.Add("mau_hddt");
            dt.Columns.Add("so_seri_hddt");
            dt.Columns.Add("so_ct_hddt");
            dt.Columns.Add("ma_hddt");
            DataRow dataRow = dt.NewRow();

            dataRow["stt_rec"] = stt_rec;
            // Only the first row of the result table is read. A column missing from the response
            // becomes an empty string.
            dataRow["mau_hddt"] = dsin.Tables[name].Columns.Contains("MauSo") ?  dsin.Tables[name].DefaultView[0]["MauSo"] : string.Empty;
            dataRow["so_seri_hddt"] = dsin.Tables[name].Columns.Contains("KyHieu")  ? dsin.Tables[name].DefaultView[0]["KyHieu"] : string.Empty;
            dataRow["so_ct_hddt"] = dsin.Tables[name].Columns.Contains("SoHoaDon")  ? dsin.Tables[name].DefaultView[0]["SoHoaDon"] : string.Empty;
            dataRow["ma_hddt"] = dsin.Tables[name].Columns.Contains("MaEinvoice")  ? dsin.Tables[name].DefaultView[0]["MaEinvoice"] : string.Empty;
            dt.Rows.Add(dataRow);
            return dt;
        }

        /// <summary>
        /// Hàm lấy danh sách hóa đơn theo danh sách fkey
        /// </summary>
        /// <param name="url">Đường dẫn phương thức Web Service</param>
        /// <param name="tu_ngay">Từ ngày cần tìm</param>
        /// <param name="den_ngay">Đến ngày cần tìm</param>
        /// <param name="username">Tài khoản</param>
        /// <param name="pass">Mật khẩu</param>
        /// <param name="listFkey">Danh sách fkey cần lấy, mỗi fkey phân tách nhau bởi ";"</param>
        public static DataSet GetListInvbyFkey(string url, DateTime tu_ngay, DateTime den_ngay, string username, string pass, string listFkey)
        {
            DataSet dsRes = new DataSet();
            // The output always has these five columns, even when nothing matches.
            DataTable dtRes = new DataTable();

            dtRes.Columns.Add("stt_rec");
            dtRes.Columns.Add("tinh_trang_hddt");
            dtRes.Columns.Add("mau_hddt");
            dtRes.Columns.Add("so_seri_hddt");
            dtRes.Columns.Add("so_ct_hddt");


            // Keys are separated by ';' and compared exactly, including case and any surrounding
            // spaces.
            string[] keys = listFkey.Split(';');

            string method = "DanhSachHoaDon";
            DataSet _dsRes = new DataSet();

            string xml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:inv=\"http://thaison.vn/inv\">"
                                + "<soapenv:Header><inv:Authentication xmlns=\"http://thaison.vn/inv\"><inv:userName><![CDATA[" + username + "]]></inv:userName><inv:password><![CDATA[" + pass + "]]></inv:password></inv:Authentication></soapenv:Header>"
                                + "<soapenv:Body><inv:DanhSachHoaDon><inv:TuNgay><![CDATA[" + tu_ngay.ToString("yyyy-MM-dd") + "]]></inv:TuNgay><inv:DenNgay><![CDATA[" + den_ngay.ToString("yyyy-MM-dd") + "]]></inv:DenNgay><inv:BenBanMST><![CDATA[" + JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString().Trim() + "]]></inv:BenBanMST></inv:DanhSachHoaDon></soapenv:Body></soapenv:Envelope>";


            url = string.Format("{0}?op={1}", url, method);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url ?? "");
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);

            using (Stream stream = webRequest.GetRequestStream())
            {
                xmlDoc.Save(stream);
            }

            using (WebResponse webResponse = webRequest.GetResponse())
            {
                using (StreamReader rd = new StreamReader(webResponse.GetResponseStream()))
                {
                    string soapResult = rd.ReadToEnd();
                    XmlDocument xdoc = new XmlDocument();
                    // With no resolver, DTDs and external entities in the response are not fetched
                    // while parsing.
                    xdoc.XmlResolver = null;
                    xdoc.LoadXml(soapResult.ToString());
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xdoc.NameTable);
                    nsmgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                    nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    nsmgr.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");
                    // The service returns its data as XML text escaped inside the SOAP envelope.
                    // InnerText unescapes it so the result can be read as a DataSet.
                    var n = xdoc.SelectSingleNode("//soap:Envelope", nsmgr).InnerText;

                    StringReader reader = new StringReader(n.ToString());
                    _dsRes.ReadXml(reader);

                    // Copy().Clone() gives an empty table with the same columns as the service
                    // result, ready to hold only the matching rows.
                    DataTable dtd = _dsRes.Tables.Count > 0 ? _dsRes.Tables[0].Copy().Clone() : new DataTable();

                    if (_dsRes.Tables.Count > 0 && _dsRes.Tables[0].Rows.Count > 0)
                    {
                        // This acts as a cross join of rows and keys. A row is kept when
                        // SO_BIEN_LAI equals any key, so a key repeated in the list copies the row
                        // twice. A segment left empty by ";;" only matches an empty SO_BIEN_LAI.
                        List<DataRow> dataRows = (from row in _dsRes.Tables[0].AsEnumerable()
                                                  from s in keys
                                                  where string.Equals(row.Field<string>("SO_BIEN_LAI"), s)

                                                  select row).ToList();

                        foreach (DataRow dtRow in dataRows)
                        {
                            DataRow dr = dtRow;
                            DataRow rowNew = dtd.NewRow();
                            rowNew.ItemArray = dr.ItemArray;

                            dtd.Rows.Add(rowNew);
                        }

                        if (dtd.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dtd.Rows)
                            {
                                var nr = dtRes.NewRow();
                                // SO_BIEN_LAI carries the local stt_rec that was sent as the key,
                                // which links each status back to its voucher.
                                nr["stt_rec"] = dr["SO_BIEN_LAI"];
                                // Int32.Parse throws if TRANG_THAI_DIEU_CHINH is empty or not a
                                // whole number.
                                nr["tinh_trang_hddt"] = GetStatus(Int32.Parse(dr["TRANG_THAI_DIEU_CHINH"].ToString()));
                                nr["mau_hddt"] = dr["MAU_SO"];
                                nr["so_seri_hddt"] = dr["KY_HIEU"];
                                nr["so_ct_hddt"] = dr["SO_HOA_DON"];
                                dtRes.Rows.Add(nr);
                            }
                        }
                    }
                }
            }


            dsRes.Tables.Add(dtRes);
            // The result table takes the name that SmTokenKey.FASTEInvoiceSignToken.tbNameRes
            // expects.
            dsRes.Tables[0].TableName = SmTokenKey.FASTEInvoiceSignToken.tbNameRes;

            return dsRes;
        }

        /// <summary>
        /// Maps the service's adjustment status to the local tinh_trang_hddt code. Any unlisted
        /// value becomes 0. For example, service status 5 gives 3.
        /// </summary>
        private static object GetStatus(int p)
        {
            switch (p)
            {
                case 1:
                    return 2;
                case 3:
                    return 4;
                case 5:
                    return 3;
                case 7:
                    return 9;
                default:
                    return 0;
            }
        }
    }
}
