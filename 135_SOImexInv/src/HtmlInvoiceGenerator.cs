/*
 * Builds an HTML invoice from a DataSet, serves it on a local port and opens it in the browser,
 * and turns invoice JSON into DataSets and DataTables. GenerateInvoiceHtml loads an embedded
 * template, inlines an embedded background image and replaces {{name}} tokens: header fields come
 * from table 0, line rows from table 1 and tax-rate rows from an optional table 2. InvoiceHelper
 * passes that HTML to HtmlServer, which answers every request with it from an HttpListener on a
 * random free loopback port in 5000–5999. JsonData copies deserialized field values into columns
 * that have the same name. A parse error is swallowed, so callers get whatever rows were added
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Xaml;
using LorlaNor;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Themes;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalnoLio;
using static DalnoLio.Sys;
using SmErrorLib;
using SOImexInv.JData;
using WinForms = System.Windows.Forms;
using System.Windows.Media.Animation;
using Path = System.IO.Path;

namespace SOImexInv
{
    public class HtmlInvoiceGenerator
    {
        /// <summary>
        /// Reads the whole manifest resource into memory and returns it as base64. The server
        /// answers every path with the same HTML, so a background image referenced as a separate
        /// file could not be fetched and has to be inlined as a data URI. A resource name that does
        /// not match throws FileNotFoundException.
        /// </summary>
        private static string ConvertEmbeddedImageToBase64(string resourceName)
        {

            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream resourceStream = assembly.GetManifestResourceStream(resourceName))
            {
                if (resourceStream == null)
                    throw new FileNotFoundException($"Resource '{resourceName}' not found.");

                using (var ms = new MemoryStream())
                {
                    resourceStream.CopyTo(ms);
                    byte[] imageBytes = ms.ToArray();
                    return Convert.ToBase64String(imageBytes);
                }
            }
        }

        /// <summary>
        /// Reads the whole template resource into one string. A missing resource throws
        /// FileNotFoundException, which DisplayInvoice logs.
        /// </summary>
        private static string LoadHtmlTemplate()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = "SOImexInv.Html.TCT.html";

            using (Stream resourceStream = assembly.GetManifestResourceStream(resourceName))
            {
                if (resourceStream == null)
                    throw new FileNotFoundException($"Resource '{resourceName}' not found.");

                using (StreamReader reader = new StreamReader(resourceStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// Requires at least two tables, and row 0 of table 0 must have every column read below.
        /// Otherwise an exception propagates to the caller. String.Replace swaps every occurrence
        /// of a token, and a token the template lacks changes nothing.
        /// </summary>
        public static string GenerateInvoiceHtml(DataSet dataSet)
        {
            string htmlTemplate = LoadHtmlTemplate();
            string embeddedImagePath = "SOImexInv.Html.viewinvoice-bg.jpg";
            string base64Image = ConvertEmbeddedImageToBase64(embeddedImagePath);
            // Only the exact unquoted text url(viewinvoice-bg.jpg) is matched, so a quoted
            // url('...') in the template would keep pointing at the file.
            htmlTemplate = htmlTemplate.Replace("url(viewinvoice-bg.jpg)", $"url(data:image/jpeg;base64,{base64Image})");

            DataTable mainTable = dataSet.Tables[0];
            // Text fields are HTML-encoded so characters such as & or < in names and addresses do
            // not break the markup.
            htmlTemplate = htmlTemplate.Replace("{{kh_mau_hd0}}", WebUtility.HtmlEncode(mainTable.Rows[0]["kh_mau_hd0"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{so_seri0}}", WebUtility.HtmlEncode(mainTable.Rows[0]["so_seri0"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{so_ct0}}", WebUtility.HtmlEncode(mainTable.Rows[0]["so_ct0"].ToString()));
            string ngay_ct0;
            // TryParse uses the current culture. The quoted words are emitted literally, with day
            // and month zero-padded to two digits. An empty or unparsable value leaves the token
            // replaced by an empty string.
            ngay_ct0 = DateTime.TryParse(mainTable.Rows[0]["ngay_ct0"].ToString(), out DateTime dt)
                ? dt.ToString("'Ngày' dd 'tháng' MM 'năm' yyyy", new CultureInfo("vi-VN"))
                : "";
            htmlTemplate = htmlTemplate.Replace("{{ngay_ct0}}", ngay_ct0);
            htmlTemplate = htmlTemplate.Replace("{{ten_dv_ban}}", WebUtility.HtmlEncode(mainTable.Rows[0]["ten_dv_ban"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{mst_ban}}", WebUtility.HtmlEncode(mainTable.Rows[0]["mst_ban"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{dia_chi_ban}}", WebUtility.HtmlEncode(mainTable.Rows[0]["dia_chi_ban"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{dien_thoai_ban}}", WebUtility.HtmlEncode(mainTable.Rows[0]["dien_thoai_ban"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{tk_nh_ban}}", WebUtility.HtmlEncode(mainTable.Rows[0]["tk_nh_ban"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{ten_tk_nh_ban}}", WebUtility.HtmlEncode(mainTable.Rows[0]["ten_tk_nh_ban"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{ten_dv_mua}}", WebUtility.HtmlEncode(mainTable.Rows[0]["ten_dv_mua"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{nguoi_mua}}", WebUtility.HtmlEncode(mainTable.Rows[0]["nguoi_mua"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{mst_mua}}", WebUtility.HtmlEncode(mainTable.Rows[0]["mst_mua"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{dia_chi_mua}}", WebUtility.HtmlEncode(mainTable.Rows[0]["dia_chi_mua"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{tk_nh_mua}}", WebUtility.HtmlEncode(mainTable.Rows[0]["tk_nh_mua"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{ten_tk_nh_mua}}", WebUtility.HtmlEncode(mainTable.Rows[0]["ten_tk_nh_mua"].ToString()));
            htmlTemplate = htmlTemplate.Replace("{{hinh_thuc_tt}}", WebUtility.HtmlEncode(mainTable.Rows[0]["hinh_thuc_tt"].ToString()));
            DataTable detailsTable = dataSet.Tables[1];


            // Rows are numbered from 1 in table order. The third cell of each row is always
            // written empty.
            string detailsHtml = "";
            int index = 1;
            foreach (DataRow row in detailsTable.Rows)
            {
                // Quantity and unit price go through FormatNumber, so whole values lose their
                // decimals. Discount and amount always use the M_IP_TIEN format. The tax rate is
                // shown with no decimals and a % sign.
                detailsHtml += $"<tr>\r\n<td class=\"tx-center\">{index++}</td><td class=\"tx-left\"><span>{WebUtility.HtmlEncode(row["tinh_chat"].ToString().Trim())}</span></td><td class=\"tx-left\" style=\"max-width: 200px;word-wrap: break-word;\"></td><td class=\"tx-left\">{WebUtility.HtmlEncode(row["ten_vt_inv"].ToString().Trim())}</td><td class=\"tx-left\">{WebUtility.HtmlEncode(row["dvt_inv"].ToString().Trim())}</td><td class=\"tx-center\">{FormatNumber(DalnoLio.Sys.Data.ToDec(row["so_luong"]), DalnoLio.Sys.Option.M_IP_SL)}</td><td class=\"tx-center\">{FormatNumber(DalnoLio.Sys.Data.ToDec(row["gia0"]), DalnoLio.Sys.Option.M_IP_GIA)}</td><td class=\"tx-center\">{DalnoLio.Sys.Data.ToDec(row["ck"]).ToString(DalnoLio.Sys.Option.M_IP_TIEN)}</td><td class=\"tx-center\">\r\n<HHDVu>{DalnoLio.Sys.Data.ToDec(row["thue_suati"]).ToString("#,0;-#,0")}%</HHDVu>\r\n</td><td class=\"tx-center\">{DalnoLio.Sys.Data.ToDec(row["tien0"]).ToString(DalnoLio.Sys.Option.M_IP_TIEN)}</td>\r\n</tr>";
            }

            htmlTemplate = htmlTemplate.Replace("{{DetailsTable}}", detailsHtml);

            #region thuế suất

            // With only two tables this block is skipped, and the literal {{DetailsTaxTable}}
            // token stays in the output.
            if (dataSet.Tables.Count > 2)
            {
                DataTable detailsTaxTable = dataSet.Tables[2];

                index = 1;
                detailsHtml = "";
                foreach (DataRow row in detailsTaxTable.Rows)
                {
                    // Each tax-rate row holds the rate, its taxable amount and its tax, in that
                    // order.
                    detailsHtml += $"<tr>\r\n<td class=\"tx-center\">\r\n<LTSuat>{row["thue_suat"].ToDec().ToString("#,0;-#,0")}%</LTSuat>\r\n</td><td class=\"tx-center\">{row["tien"].ToDec().ToString(DalnoLio.Sys.Option.M_IP_TIEN)}</td><td class=\"tx-center\">{row["thue"].ToDec().ToString(DalnoLio.Sys.Option.M_IP_TIEN)}</td>\r\n</tr>";
                }

                htmlTemplate = htmlTemplate.Replace("{{DetailsTaxTable}}", detailsHtml);
            }
            #endregion

            htmlTemplate = htmlTemplate.Replace("{{t_tien0}}", mainTable.Rows[0]["t_tien0"].ToDec().ToString(DalnoLio.Sys.Option.M_IP_TIEN));
            htmlTemplate = htmlTemplate.Replace("{{t_thue}}", mainTable.Rows[0]["t_thue"].ToDec().ToString(DalnoLio.Sys.Option.M_IP_TIEN));
            htmlTemplate = htmlTemplate.Replace("{{t_ck}}", mainTable.Rows[0]["t_ck"].ToDec().ToString(DalnoLio.Sys.Option.M_IP_TIEN));
            htmlTemplate = htmlTemplate.Replace("{{t_tt}}", mainTable.Rows[0]["t_tt"].ToDec().ToString(DalnoLio.Sys.Option.M_IP_TIEN));
            htmlTemplate = htmlTemplate.Replace("{{t_tt_text}}", LorlaNor.DocSo.Read(StartupBase.SysObj.GetOption("M_READ_LAN").ToString().Trim(), StartUp.Dmnt.Rows,
                mainTable.Rows[0]["ma_nt"].ToString().Trim().Equals("") ? "VND" : mainTable.Rows[0]["ma_nt"].ToString().Trim(),
                Convert.ToDouble(mainTable.Rows[0]["t_tt"].ToString()),
                StartupBase.SysObj.GetOption("M_READ_FC").ToString().Trim().Equals("0") ? false : true));
            return htmlTemplate;
        }

        /// <summary>
        /// number % 1 is zero only for whole values. For example, 1200.00 becomes "1,200" under an
        /// en-US style culture, while 12.5 and -3.25 use the caller's format.
        /// </summary>
        private static string FormatNumber(decimal number, string format)
        {
            return (number % 1 == 0 ? number.ToString("#,0;-#,0") : number.ToString(format));
        }
    }

    public static class HtmlServer
    {
        /// <summary>
        /// Each call creates a new listener on a new port, and nothing here stops it, so it keeps
        /// serving until the process ends. The returned task is already completed, so awaiting it
        /// does not wait for any request.
        /// </summary>
        public static Task StartServerAsync(string htmlContent)
        {
            // Determine a random available port
            int availablePort = FindAvailablePort();
            // Start HTTP server
            HttpListener listener = new HttpListener();
            // The prefix names only localhost. Another process could take the port between the
            // check and Start, in which case Start throws to the caller.
            listener.Prefixes.Add($"http://localhost:{availablePort}/");
            listener.Start();

            Console.WriteLine($"[INFO] Server is running at http://localhost:{availablePort}/");

            // Serve the content asynchronously
            Task.Run(async () =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        // Requests are handled one at a time: the loop waits for the next one only
                        // after the current response is written.
                        var context = await listener.GetContextAsync();
                        var response = context.Response;

                        // ContentLength64 is set before writing so the response is sent with a
                        // fixed length rather than chunked. Disposing the output stream closes the
                        // response.
                        byte[] buffer = Encoding.UTF8.GetBytes(htmlContent);
                        response.ContentLength64 = buffer.Length;
                        response.ContentType = "text/html; charset=utf-8";

                        using (var output = response.OutputStream)
                        {
                            await output.WriteAsync(buffer, 0, buffer.Length);
                        }
                    }
                }
                catch (HttpListenerException)
                {
                    // Listener stopped or disposed
                }
                catch (Exception ex)
                {
                    // Any exception other than HttpListenerException ends the loop after this
                    // message, and the page is no longer served.
                    Console.WriteLine($"[ERROR] {ex.Message}");
                }
            });

            // Open browser to the dynamic port
            Process.Start(new ProcessStartInfo
            {
                FileName = $"http://localhost:{availablePort}/",
                UseShellExecute = true
            });

            // The browser launch above runs synchronously before this return, so the page may be
            // requested before or after the method returns.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Random.Next's upper bound is exclusive, so candidates are 5000–5999. The loop only ends
        /// when a free port is found.
        /// </summary>
        private static int FindAvailablePort()
        {
            Random random = new Random();
            int port;
            do
            {
                port = random.Next(5000, 6000);
            } while (!IsPortAvailable(port));

            return port;
        }

        /// <summary>
        /// Binds a TcpListener on the loopback address to test the port. Any exception counts as
        /// busy. The finally block stops the probe so the port is free again for the HttpListener.
        /// </summary>
        private static bool IsPortAvailable(int port)
        {
            TcpListener listener = null;
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                listener?.Stop();
            }
        }
    }

    public static class InvoiceHelper
    {
        /// <summary>
        /// Errors from building the HTML or starting the server go to ErrorLog.CatchMessage. Errors
        /// inside the background request loop never reach this catch.
        /// </summary>
        public static void DisplayInvoice(DataSet dataSet)
        {
            try
            {
                // Step 1: Generate HTML content
                string htmlContent = HtmlInvoiceGenerator.GenerateInvoiceHtml(dataSet);

                // Step 2: Start the server and open the browser
                HtmlServer.StartServerAsync(htmlContent);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }

    class JsonData
    {
        /// <summary>
        /// Every public field of each Invoice is visited. Null values are skipped, and a value
        /// whose name matches a column is stored directly. Two other names get special handling.
        /// One outer try wraps everything: an error (for example a null datas array) stops
        /// processing, and the row being built at that moment is not added.
        /// </summary>
        public static DataSet ToDataSet(string data)
        {

            DataSet ds = InitDataSet();
            DataTable tbl = ds.Tables[0];
            DataTable tblCt = ds.Tables[1];
            DataRow dr = null;
            DataRow drCt = null;




            try
            {
                FieldInfo[] fi = typeof(Invoice).GetFields();
                FieldInfo[] fiCt = typeof(TaxRate).GetFields();


                InvoiceCollection inv = JsonConvert.DeserializeObject<InvoiceCollection>(data);

                foreach (Invoice d in inv.datas)
                {
                    dr = tbl.NewRow();

                    foreach (FieldInfo f in fi)
                    {
                        string key = f.Name;
                        object v = f.GetValue(d);

                        if (v == null)
                        {
                            continue;
                        }

                        if (tbl.Columns.Contains(key))
                        {
                            dr[key] = v;
                        }
                        else
                        {
                            switch (key)
                            {
                                // Every TaxRate gets a child row carrying the parent invoice id,
                                // so it can be matched to its header row. Only fields whose names
                                // exist in the child table are copied.
                                case "thttltsuat":
                                    int stt = 1;
                                    TaxRate[] ct = (TaxRate[])v;
                                    for (int i = 0; i < ct.Length; i++)
                                    {
                                        TaxRate detail = ct[i];
                                        drCt = tblCt.NewRow();
                                        drCt["id"] = d.id;
                                        drCt["stt"] = stt;

                                        foreach (FieldInfo s in fiCt)
                                        {
                                            if (s == null)
                                            {
                                                continue;
                                            }

                                            var column = s.Name;

                                            var field = s.GetValue(detail);

                                            if (!tblCt.Columns.Contains(column))
                                            {
                                                continue;
                                            }

                                            drCt[column] = field;
                                        }

                                        tblCt.Rows.Add(drCt);
                                    }
                                    break;
                                // The field's string form is parsed as a Signing object, and the
                                // signer's name is taken between "CN=" and the first ", S=". For
                                // example, "CN=AB, S=CD" gives cnIndex 0 and commaIndex 5, so
                                // Substring(3, 2) is "AB". The continue statements move on to the
                                // next field. Bad JSON is swallowed by the inner catch, and the
                                // rest of the row is kept.
                                case "nbcks":
                                    try
                                    {
                                        if (v == null || string.IsNullOrEmpty(v.ToString()))
                                        {
                                            continue;
                                        }
                                        if (!tbl.Columns.Contains("cks_nguoi_ban"))
                                        {
                                            continue;
                                        }

                                        var signing = JsonConvert.DeserializeObject<Signing>(v.ToString());
                                        string subject = signing.Subject.ToString();
                                        int cnIndex = subject.IndexOf("CN=");
                                        int commaIndex = subject.IndexOf(", S=");

                                        if (!(cnIndex != -1 && commaIndex != -1 && commaIndex > cnIndex))
                                        {
                                            continue;
                                        }

                                        subject = subject.Substring(cnIndex + 3, commaIndex - cnIndex - 3);

                                        dr["cks_nguoi_ban"] = subject;
                                        if (tbl.Columns.Contains("ngay_ks_ban")) dr["ngay_ks_ban"] = signing.SigningTime;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    break;
                            }
                        }
                    }

                    // When no payment method was set, the first ttkhac entry named HTTToan or "HT
                    // thanh toán" (case-insensitive) supplies it. This runs after the field loop,
                    // so it also replaces a value that was set to an empty string.
                    if (string.IsNullOrEmpty(d.thtttoan) && d.ttkhac?.Length > 0)
                    {
                        var item = d.ttkhac.FirstOrDefault(o =>
                            "HTTToan".Equals(o.ttruong, StringComparison.OrdinalIgnoreCase) ||
                            "HT thanh toán".Equals(o.ttruong, StringComparison.OrdinalIgnoreCase));

                        if (item != null)
                            dr["thtttoan"] = item.dlieu;
                    }

                    tbl.Rows.Add(dr);


                }





            }
            catch (Exception)
            {
            }

            return ds;
        }

        /// <summary>
        /// DataColumn(name) defaults to string type, so all columns hold strings. Table 0 holds
        /// invoice headers and table 1 holds tax-rate rows linked by id. A field is only filled
        /// when its name matches a column here exactly.
        /// </summary>
        private static DataSet InitDataSet()
        {
            DataSet dataSet = new DataSet();

            string[] cols = "nbmst;khmshdon;khhdon;shdon;mhdon;dvtte;hdon;hsgoc;thtttoan;id;nbdchi;nbten;nky;nmdchi;nmmst;nmten;ntao;ntnhan;ncnhat;tchat;tdlap;tgia;tgtcthue;tgtthue;ttcktmai;tgtttbchu;tgtttbso;tgtphi;thdon;tthai;ttxly;mkhang;cks_nguoi_ban;ngay_ks_ban".Split(';');

            DataTable tbl = new DataTable();
            tbl.Columns.AddRange(cols.Select(x => new DataColumn(x)).ToArray());
            dataSet.Tables.Add(tbl);

            cols = "id;stt;tsuat;thtien;tthue;gttsuat".Split(';');

            DataTable tblCt = new DataTable();
            tblCt.Columns.AddRange(cols.Select(x => new DataColumn(x)).ToArray());
            dataSet.Tables.Add(tblCt);

            return dataSet;
        }

        /// <summary>
        /// Builds a standalone table of goods-line and fee columns. ToDetailTable writes every
        /// InvCt field without checking, so these columns must cover all of them.
        /// </summary>
        internal static DataTable InitDataDetail()
        {
            DataSet dataSet = new DataSet();

            string[] cols = "idhdon;stt;dgia;dvtinh;ltsuat;sluong;stbchu;stckhau;tchat;ten;thtcthue;thtien;nbten;tlckhau;tsuat;tthue".Split(';');

            DataTable tbl = new DataTable();
            tbl.Columns.AddRange(cols.Select(x => new DataColumn(x)).ToArray());

            return tbl;
        }

        /// <summary>
        /// Evaluates a JSON path against the parsed text and returns the token's string form.
        /// Objects and arrays come back as JSON text. Invalid JSON or a missing token (a null that
        /// fails on ToString) both return an empty string.
        /// </summary>
        internal static string SelectToken(string jsondata, string key)
        {
            try
            {
                JObject json = JObject.Parse(jsondata);

                var unit = json.SelectToken(key).ToString();

                return unit;
            }
            catch (Exception)
            {


            }

            return "";
        }

        /// <summary>
        /// Fills the caller's table with one row per goods line from hdhhdvu, then appends fee rows
        /// from thttlphi. Fees are only collected during the field loop and added afterward, so
        /// they always number after the goods rows whatever the field order. A missing column
        /// throws, and the swallowed exception leaves the rows added so far.
        /// </summary>
        public static void ToDetailTable(string data, DataTable tbl)
        {
            DataRow dr = null;
            try
            {
                PhiDetail[] details = null;

                FieldInfo[] fi = typeof(InvDetail).GetFields();
                FieldInfo[] fiCt = typeof(InvCt).GetFields();

                InvDetail inv = JsonConvert.DeserializeObject<InvDetail>(data);

                foreach (FieldInfo f in fi)
                {
                    string key = f.Name;
                    object v = f.GetValue(inv);

                    if (v == null)
                    {
                        continue;
                    }

                    switch (key)
                    {
                        case "thttlphi":
                            details = (PhiDetail[])v;
                            break;
                        case "hdhhdvu":


                            InvCt[] cts = (InvCt[])v;

                            foreach (InvCt invCt in cts)
                            {
                                dr = tbl.NewRow();

                                foreach (FieldInfo s in fiCt)
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }

                                    var column = s.Name;

                                    var field = s.GetValue(invCt);

                                    dr[column] = field;
                                }

                                tbl.Rows.Add(dr);
                            }

                            break;
                    }
                }

                if (details == null)
                {
                    return;
                }

                // The highest stt already in the table, including rows present before this call,
                // is parsed with TryToInt. DefaultIfEmpty(0) makes an empty table give 0, so fees
                // start at 1. With goods numbered 1–3, two fees get 4 and 5.
                var stt = tbl.Rows.Cast<DataRow>().Select(x => x["stt"].TryToInt()).DefaultIfEmpty(0).Max();

                var so = stt + 1;

                foreach (var item in details)
                {
                    // A fee with a null or empty amount is skipped without using up a number.
                    if (item.tphi == null || item.tphi == string.Empty)
                    {
                        continue;
                    }

                    dr = tbl.NewRow();

                    dr["idhdon"] = inv.id;
                    dr["stt"] = so++;
                    dr["ten"] = item.tlphi;
                    // The amount text is stored after passing through Func.ConvertFromDetail with
                    // decimal as the target type.
                    dr["thtien"] = Func.ConvertFromDetail(null, typeof(decimal), item.tphi);

                    tbl.Rows.Add(dr);
                }
            }
            catch (Exception)
            {


            }
        }


    }
}
