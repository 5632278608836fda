/*
 * Wraps a remote e-invoice web service. Each method that calls the service reads the seller tax
 * code from the system option M_MA_THUE and sends it with the caller's credentials, pattern and
 * serial, through Util.Invoke or, for customers, through a typed client. It then turns the reply
 * text into a result DataSet shaped by InvoiceFunc.DataResStruct. In that DataSet, Tables[0]
 * collects error rows and Tables[1] collects success rows keyed by the caller's stt_rec or
 * customer code, so callers must look at both tables. Most success paths do not deserialize the
 * reply; they strip the outer braces and split on ':', ';', '-' and '_' to pull out pattern,
 * serial and number. Failed replies go to one of two tbError overloads, which try Json.NET on the
 * text to find an error message and log it through InvoiceFunc.InsertLogHDDT.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JalroTra;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Data;
using System.IO;
using EvreDex.EInvoice;
using Newtonsoft.Json;

namespace FA11Einvoice
{
    /// <summary>
    /// Holds only static members, so each call builds and returns its own result DataSet and calls
    /// share nothing but the service name below.
    /// </summary>
    class MInvoice2
    {
        /// <summary>
        /// Service name handed to Util.Invoke by each method that calls it; changing it redirects
        /// all of those calls at once.
        /// </summary>
        private static string serviceName0 = "MinvoiceWebService";

        /// <summary>
        /// Sends one invoice XML for creation and, on an "ok" reply, returns a single Tables[1] row
        /// with the issued pattern, serial and zero-padded number under key stt_rec; any other
        /// reply or an exception becomes a Tables[0] row instead.
        /// </summary>
        public static DataSet CreateInvoice(string proxyServer, string url, string xmlInvData, string username, string pass, string pattern, string serial, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            // The rows written below assume these tables already carry columns such as error_code,
            // mess_text, xml_inv, key, mau_hddt, so_seri_hddt and so_ct_hddt.
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string action = "CreateInvoice";

            string dir = url;
            // Read outside the try block, so a failure to get the M_MA_THUE option escapes to the
            // caller instead of becoming an error row.
            String tax_code =StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                object[] param = new object[] { tax_code, username, pass, pattern, serial, xmlInvData };
                object strRes = Util.Invoke(proxyServer, url, serviceName, action, param);
                // A null reply gets tbError's fixed invalid-input message; a blank but non-null
                // reply reaches tbError as "[  ]", an empty JSON array, and is reported as -100
                // with the raw text.
                if ((strRes == null) || string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                    return dsRes;
                }

                // The OK check below depends on the reply using exactly these "{\n" and "\n}"
                // sequences. Trace: "{\n  \"ok\": \"P;S-x_42\"\n}" becomes "  \"ok\":
                // \"P;S-x_42\"".
                string strRes1 = (strRes.ToString().Replace("{\n", ""));
                strRes1 = strRes1.Replace("\n}", "");
                // fise is the text before the first colon, here "\"ok\"" with its quotes; infor is
                // only the text between the first and second colon, so the value must not itself
                // contain a colon.
                string fise = strRes1.Split(':')[0].Trim();
                string infor = strRes1.Split(':')[1].Trim();
                infor = infor.Replace("\"", "");

                // Substring(1, 2) skips the opening quote of the property name, so "\"ok\"" or
                // "\"OK\"" passes; a fise shorter than three characters throws and lands in the
                // catch as -200.
                if (fise.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                {
                    //Create inv OK
                    string split1 = infor.Split(';')[0].Trim();
                    // From infor "P;S-x_42", the part before ';' gives mau_hddt "P", the part
                    // after ';' up to the first '-' gives so_seri_hddt "S", and the piece after
                    // the first '_' in the segment after '-' gives "42".
                    string invoiceCode = infor.Split(';')[1].Split('-')[0];
                    string invoiceNo = infor.Split(';')[1].Split('-')[1].Split('_')[1];

                    DataRow dr = dsRes.Tables[1].NewRow();
                    dr["mau_hddt"] = split1;
                    dr["so_seri_hddt"] = invoiceCode;
                    // PadLeft only lengthens: "42" becomes "0000042", while a number of seven or
                    // more digits is kept as it is.
                    dr["so_ct_hddt"] = invoiceNo.PadLeft(7, '0');
                    // The caller's record id, not anything from the reply, links this success row
                    // back to the source document.
                    dr["key"] = stt_rec;
                    dsRes.Tables[1].Rows.Add(dr);
                }
                else
                {
                    // A non-OK reply leaves Tables[1] empty; tbError decides whether and what
                    // Tables[0] row is written.
                    tbError(ref dsRes, strRes, xmlInvData, action);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the request or in the string splitting, for example a reply
                // with no colon making Split(':')[1] throw, is reported as error_code -200 with
                // the exception message and no xml_inv.
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = -200;
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Sends replacement XML for invoice so_hd; success is reported by a Tables[1] row carrying
        /// only key = stt_rec, with no pattern, serial or number read back.
        /// </summary>
        public static DataSet UpdateInvoice(string proxyServer, string url, string xmlInvData, string username, string pass, string pattern, string serial, string so_hd, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string action = "UpdateInvoice";

            string dir = url;
            String tax_code = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                object[] param = new object[] { tax_code, username, pass, pattern, serial, so_hd, xmlInvData };
                object strRes = Util.Invoke(proxyServer, url, serviceName, action, param);
                if ((strRes == null) || string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                    return dsRes;
                }

                // Unlike CreateInvoice, this checks the raw reply, so it must literally start with
                // "OK" in any case; a one-character reply throws in Substring and is reported as
                // -200.
                if (strRes.ToString().Substring(0, 2).ToUpper().Equals("OK"))
                {
                    DataRow dr = dsRes.Tables[1].NewRow();

                    dr["key"] = stt_rec;
                    dsRes.Tables[1].Rows.Add(dr);
                }
                else
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = -200;
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Pushes each customer row to the service in turn and stops at the first rejection; rows
        /// already accepted stay in Tables[1] with their ma_kh and XML, so a partial result holds
        /// both success and error rows.
        /// </summary>
        public static DataSet UpdateCustomer(string proxyServer, string url, string username, string pass, DataTable data)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);
            try
            {
                string action = "UpdateCustomer";
                string strXml = string.Empty;
                String tax_code = string.Empty;
                // An empty table skips the loop and returns both tables with no rows at all.
                int rowTotal = data.Rows.Count;

                for (int idx = 0; idx < rowTotal; idx++)
                {
                    // Each row becomes its own one-customer XML document built from the
                    // Customers.xml template before being sent.
                    string xmlData = DataTableToXml(data.Rows[idx]);
                    try
                    {
                        // Trace of the XML about to be sent; the file is overwritten for each row
                        // so only the last remains, and any write failure is swallowed so it never
                        // stops the upload.
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "UpdateCustomer.log"), xmlData);
                    }
                    catch (Exception ex) { }
                    string username1 = url;
                    String serviceName1 = serviceName0;
                    tax_code = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
                    object[] param = new object[] { xmlData, tax_code, username, pass, username1};
                    
                    // Bypasses Util.Invoke: a new client is built with Url set to url and called
                    // directly, so proxyServer plays no part here, and url is also sent as the
                    // last argument.
                    object strRes = (new mv2.MinvoiceWebService{ Url = url}).UpdateCustomer(xmlData,tax_code,username,pass,username1);
                    // Success is recognised only by the reply containing this exact Vietnamese
                    // text; a null reply fails the test and tbError reports it as -200 with the
                    // row's XML.
                    if (!string.IsNullOrEmpty((string)strRes) && ((string)strRes).Contains("Cập nhật thành công"))
                    {
                        DataRow dr = dsRes.Tables[1].NewRow();
                        dr["key"] = data.Rows[idx]["ma_kh"];
                        dr["xml_inv"] = xmlData;
                        dsRes.Tables[1].Rows.Add(dr);
                    }
                    else
					{
                        // The same XML fills both xml_inv and the logged payload; break ends the
                        // batch after this first failure.
                        tbError(ref dsRes, strRes, xmlData, xmlData, action);
                        break;
                    }
                }
            }
            catch (Exception ex)
			{
                DataRow drError = dsRes.Tables[0].NewRow();
                drError["error_code"] = -200;
                drError["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(drError);
            }
            return dsRes;
        }

        /// <summary>
        /// Sends an adjusting invoice for so_hd with typeOfAdjustment as the last argument, and
        /// reads the new invoice's pattern, serial and number from the second field of the reply.
        /// </summary>
        public static DataSet AdjustInvoice(string proxyServer, string url, string xmlInvData, string username, string pass, string pattern, string serial, string so_hd, int typeOfAdjustment, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string action = "AdjustInvoice";

            string dir = url;
            String tax_code = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                object[] param = new object[] { tax_code, username, pass, pattern, serial, so_hd, xmlInvData, typeOfAdjustment };
                object strRes = Util.Invoke(proxyServer, url, serviceName, action, param);
                if ((strRes == null) || string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                    return dsRes;
                }
                string strRes1 = (strRes.ToString().Replace("{\n", ""));
                strRes1 = strRes1.Replace("\n}", "");
                string fise = strRes1.Split(':')[0].Trim();
                string infor = strRes1.Split(':')[1].Trim();
                infor = infor.Replace("\"", "");
                if (fise.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                {
                    // The value comes from the second comma-separated field: for "\"ok\": \"1\",\n
                    // \"data\": \"P;S-x_7\"", split1 is the data entry, giving mau "P", seri "S"
                    // and number "7" padded to "0000007". A reply with no comma throws and becomes
                    // -200.
                    string split1 = strRes1.Split(',')[1];
                    string split2 = split1.Split(':')[0].Trim();
                    string split3 = split1.Split(':')[1].Trim();
                    split3 = split3.Replace("\"", "");
                    string split4 = split3.Split(';')[0].Trim();
                    string split5 = split3.Split(';')[1].Split('-')[0];
                    string split6 = split3.Split(';')[1].Split('-')[1].Split('_')[1];


                    DataRow dr = dsRes.Tables[1].NewRow();

                    dr["mau_hddt"] = split4;
                    dr["so_seri_hddt"] = split5;
                    dr["so_ct_hddt"] = split6.PadLeft(7, '0');
                    dr["key"] = stt_rec;
                    dsRes.Tables[1].Rows.Add(dr);
                }
                else
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = -200;
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Issues a replacement for the invoice identified by idOfInvoiceAdjment and parses the
        /// reply exactly as CreateInvoice does, so the returned row describes the new invoice under
        /// stt_rec.
        /// </summary>
        public static DataSet SubstituteInvoice(string proxyServer, string url, string username, string pass, string pattern, string serial, string idOfInvoiceAdjment, string xmlInvData, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string action = "SubstituteInvoice";

            string dir = url;
            String tax_code = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                object[] param = new object[] { tax_code, username, pass, pattern, serial, idOfInvoiceAdjment, xmlInvData };
                object strRes = Util.Invoke(proxyServer, url, serviceName, action, param);
                if ((strRes == null) || string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                    return dsRes;
                }

                string strRes1 = (strRes.ToString().Replace("{\n", ""));
                strRes1 = strRes1.Replace("\n}", "");
                string fise = strRes1.Split(':')[0].Trim();
                string infor = strRes1.Split(':')[1].Trim();
                infor = infor.Replace("\"", "");

                if (fise.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                {
                    //Create inv OK
                    string split1 = infor.Split(';')[0].Trim();
                    string invoiceCode = infor.Split(';')[1].Split('-')[0];
                    string invoiceNo = infor.Split(';')[1].Split('-')[1].Split('_')[1];

                    DataRow dr = dsRes.Tables[1].NewRow();
                    dr["mau_hddt"] = split1;
                    dr["so_seri_hddt"] = invoiceCode;
                    dr["so_ct_hddt"] = invoiceNo.PadLeft(7, '0');
                    dr["key"] = stt_rec;
                    dsRes.Tables[1].Rows.Add(dr);
                }
                else
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = -200;
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Cancels the invoice whose serial and number come from the first row of Data.Tables[0];
        /// an empty table throws before the service is called and is reported as -200.
        /// </summary>
        public static DataSet CancelInvoice(string proxyServer, string url, DataSet Data, string username, string pass, string pattern, string serial, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string action = "CancelInvoice";

            string dir = url;
            String tax_code = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                string invSeri = string.Empty;
                string invNos = string.Empty;
                invSeri = Data.Tables[0].Rows[0]["so_seri_hddt"].ToString().Trim();
                invNos = Data.Tables[0].Rows[0]["so_ct_hddt"].ToString().Trim();
                // The cancel request is a fixed XML envelope: pattern and serial go into CDATA,
                // the number is inserted as is, SoVb and GhiChu are sent empty, and NgayVb is
                // today's local date as yyyy-MM-dd.
                string xml = string.Format("<Invoices><Inv><InvPattern><![CDATA[{0}]]></InvPattern><InvSerial><![CDATA[{1}]]></InvSerial><InvNumber>{2}</InvNumber><SoVb>{3}</SoVb><NgayVb>{4}</NgayVb><GhiChu>{5}</GhiChu></Inv></Invoices>",
                                                                pattern,
                                                                invSeri,
                                                                invNos,
                                                                "",
                                                                DateTime.Now.ToString("yyyy-MM-dd"),
                                                                "");
                // Both serial from the caller and invSeri from the data row (inside the XML) are
                // sent; nothing here compares them.
                object[] param = new object[] { tax_code, username, pass, pattern, serial, xml };
                object strRes = Util.Invoke(proxyServer, url, serviceName, action, param);
                if ((strRes == null) || string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    tbError(ref dsRes, strRes, xml, action);
                    return dsRes;
                }
                string strRes1 = strRes.ToString().Replace("{\n", "");
                strRes1 = strRes1.Replace("\n}", "");
                string fise = strRes1.Split(':')[0].Trim();
                string infor = strRes1.Split(':')[1].Trim();
                infor = infor.Replace("\"", "");
                // Success yields only key = stt_rec; the text in infor is not read further.
                if (fise.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                {
                    DataRow dr = dsRes.Tables[1].NewRow();
                    dr["key"] = stt_rec;
                    dsRes.Tables[1].Rows.Add(dr);
                }
                else
                {
                    tbError(ref dsRes, strRes, xml, action);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = -200;
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Variant of CreateInvoice that also sends signType; its reply is read as plain text that
        /// must begin with "OK", and the part after the first colon is then split the same way.
        /// </summary>
        public static DataSet CreateInvoiceSse(string proxyServer, string url, string xmlInvData, string username, string pass, string pattern, string serial, int signType, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            string serviceName = serviceName0;
            string action = "CreateInvoiceSse";

            string dir = url;
            String tax_code = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                object[] param = new object[] { tax_code, username, pass, pattern, serial, xmlInvData, signType };
                object strRes = Util.Invoke(proxyServer, url, serviceName, action, param);
                if ((strRes == null) || string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                    return dsRes;
                }

                if (strRes.ToString().Substring(0, 2).ToUpper().Equals("OK"))
                {
                    //Create inv OK
                    string str1 = strRes.ToString().Split(':')[1].Trim();
                    string split1 = str1.Split(';')[0].Trim();
                    string invoiceCode = str1.Split(';')[1].Split('-')[0];
                    string invoiceNo = str1.Split(';')[1].Split('-')[1].Split('_')[1];

                    DataRow dr = dsRes.Tables[1].NewRow();
                    dr["mau_hddt"] = split1;
                    dr["so_seri_hddt"] = invoiceCode;
                    dr["so_ct_hddt"] = invoiceNo.PadLeft(7, '0');
                    dr["key"] = stt_rec;
                    dsRes.Tables[1].Rows.Add(dr);
                }
                else
                {
                    tbError(ref dsRes, strRes, xmlInvData, action);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = -200;
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }

        /// <summary>
        /// Fetches invoice so_hd as a base64 PDF and hands the bytes to ShowPdf with FKey as the
        /// suggested name; the returned text is empty both on success and on any non-null reply
        /// that is not "ok".
        /// </summary>
        public static string DownloadPdfBase64(string proxyServer, string url, string FKey, string username, string pass, string pattern, string serial, string file_name, string so_hd, string stt_rec)
        {
            string rs_err = string.Empty;

            String serviceName = serviceName0;
            string action = "DownloadPdfBase64";

            string dir = url;
            String tax_code = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            object[] param = new object[] { tax_code, username, pass, pattern, serial, so_hd };
            // No try block here, so network, split and base64 errors propagate to the caller
            // instead of being returned as text.
            object strRes = Util.Invoke(proxyServer, url, serviceName, action, param);
            if ((strRes != null) && !string.IsNullOrEmpty(strRes.ToString().Trim()))
            {
                string strRes1 = (strRes.ToString().Replace("{\n", ""));
                strRes1 = strRes1.Replace("\n}", "");
                strRes1 = strRes1.Replace("http://", "");

                string fise = strRes1.Split(':')[0].Trim();
                string infor = strRes1.Split(':')[1].Trim();
                infor = infor.Replace("\"", "");

                if (fise.ToString().Substring(1, 2).ToUpper().Equals("OK"))
                {
                    // Any character outside the base64 alphabet, other than white space, left in
                    // infor after quotes are removed makes FromBase64String throw.
                    Byte[] bytes = Convert.FromBase64String(infor);
                    ShowPdf(bytes, FKey);
                }
            }
            else if (strRes == null)
            {
                rs_err = "Dữ liệu đầu vào không hợp lệ!";
            }
            return rs_err;
        }

        /// <summary>
        /// Asks the user where to save the PDF bytes, writes them there and opens the saved file;
        /// cancelling the dialog writes nothing.
        /// </summary>
        public static void ShowPdf(Byte[] bytes, string file_name)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            // Quotes and dots become underscores: key "A.1" becomes "A_1", then the current date
            // in the culture's short pattern, with '/' turned into '-', is appended in brackets.
            file_name = file_name.Replace('"', '_').Replace(".", "_");
            saveFileDialog.FileName = file_name + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
            saveFileDialog.Filter = "PDF|*.pdf";
            saveFileDialog.Title = "Save a file";
            // ValidateNames is true unless changed, so this reset runs only if the dialog was set
            // not to validate names.
            if (!saveFileDialog.ValidateNames)
                saveFileDialog.FileName = "";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    System.IO.File.WriteAllBytes(saveFileDialog.FileName, bytes);
                    if (System.IO.File.Exists(saveFileDialog.FileName))
                    {
                        // Process.Start on a file path opens it with the application registered
                        // for .pdf files.
                        Process.Start(saveFileDialog.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the service's record for so_hd and returns one Tables[1] row with its id, key,
        /// pattern, serial, number and a mapped status, stamped with the caller's stt_rec.
        /// </summary>
        public static DataSet GetInvoice(string proxyServer, string url, string username, string pass, string pattern, string serial, string so_hd, string stt_rec)
        {
            DataSet dsRes = new DataSet();
            dsRes = InvoiceFunc.DataResStruct(dsRes);

            String serviceName = serviceName0;
            string action = "GetInvoice";

            string dir = url;
            String tax_code = StartupBase.SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                // Each column is added only if it is missing, so the switch below can write to any
                // of them.
                if (!dsRes.Tables[1].Columns.Contains("key")) dsRes.Tables[1].Columns.Add("key", typeof(System.String));
                if (!dsRes.Tables[1].Columns.Contains("id")) dsRes.Tables[1].Columns.Add("id", typeof(System.String));
                if (!dsRes.Tables[1].Columns.Contains("stt_rec")) dsRes.Tables[1].Columns.Add("stt_rec", typeof(System.String));
                if (!dsRes.Tables[1].Columns.Contains("tinh_trang_hddt")) dsRes.Tables[1].Columns.Add("tinh_trang_hddt", typeof(System.String));
                if (!dsRes.Tables[1].Columns.Contains("mau_hddt")) dsRes.Tables[1].Columns.Add("mau_hddt", typeof(System.String));
                if (!dsRes.Tables[1].Columns.Contains("so_seri_hddt")) dsRes.Tables[1].Columns.Add("so_seri_hddt", typeof(System.String));
                if (!dsRes.Tables[1].Columns.Contains("so_ct_hddt")) dsRes.Tables[1].Columns.Add("so_ct_hddt", typeof(System.String));

                object[] param = new object[] { tax_code, username, pass, pattern, serial, so_hd };
                object strRes = Util.Invoke(proxyServer, url, serviceName, action, param);
                if ((strRes == null) || string.IsNullOrEmpty(strRes.ToString().Trim()))
                {
                    tbError(ref dsRes, strRes, "", action);
                    return dsRes;
                }

                string strRes1 = (strRes.ToString().Replace("{\n", ""));
                strRes1 = strRes1.Replace("\n}", "");
                string fise = strRes1.Split(':')[0].Trim();
                // As in CreateInvoice, a leading quote is expected, so "\"ok\"" passes this test.
                string fise1 = fise.ToString().Substring(1, 2).ToUpper();
                if (fise1.Equals("OK"))
                {

                    // The reply is read again through JSon.ToResultSet and the values of all its
                    // entries are joined into one string, which is then split into "name: value"
                    // pairs.
                    ResultSet rs = JSon.ToResultSet(strRes.ToString());
                    var sb = new StringBuilder();
                    foreach (var entry in rs)
                    {
                        sb.Append(entry.Value);
                    }
                    string str1 = sb.ToString();
                    str1 = str1.ToString().Replace("{", "");
                    str1 = str1.Replace("\n}", "");
                    // Splitting on ',' then ':' assumes no value holds a comma or colon; an item
                    // without a colon throws, so the result becomes -200 and no row is added.
                    string[] arrInvData = str1.Split(',');

                    DataRow dr = dsRes.Tables[1].NewRow();
                    foreach (string strInvData in arrInvData)
                    {
                        string _key = strInvData.Split(':')[0].Replace("\"", "").Trim();
                        string _data = strInvData.Split(':')[1].Replace("\"", "").Trim();
                        // stt_rec is written on every pair, so it is set even when no pair matches
                        // the switch.
                        dr["stt_rec"] = stt_rec;

                        switch (_key)
                        {
                            case "key":
                                dr["key"] = _data;
                                break;
                            case "id":
                                dr["id"] = _data;
                                break;
                            case "inv_invoiceNumber":
                                dr["so_ct_hddt"] = _data;
                                break;
                            case "trang_thai_hd":
                                // Service status codes 1, 5, 21 and 19 map to local status "2", 13
                                // to "9" and 11 to "3"; any other code leaves tinh_trang_hddt
                                // unset.
                                switch (_data)
                                {
                                    case "1":
                                    case "5":
                                    case "21":
                                    case "19":
                                        dr["tinh_trang_hddt"] = "2";
                                        break;
                                    case "13":
                                        dr["tinh_trang_hddt"] = "9";
                                        break;
                                    case "11":
                                        dr["tinh_trang_hddt"] = "3";
                                        break;
                                }
                                break;
                            case "mau_so":
                                dr["mau_hddt"] = _data;
                                break;
                            case "ky_hieu":
                                dr["so_seri_hddt"] = _data;
                                break;
                        }
                    }
                    dsRes.Tables[1].Rows.Add(dr);
                }
                else if(fise.ToUpper().Contains("ERROR_"))
                {
                    DataRow dr = dsRes.Tables[1].NewRow();
                    dr["stt_rec"] = stt_rec.TrimStart('.');
                    dr["tinh_trang_hddt"] = "0";
                    dr["mau_hddt"] = "";
                    dr["so_seri_hddt"] = "";
                    dr["so_ct_hddt"] = "";
                    dsRes.Tables[1].Rows.Add(dr);
                }
                else
                {
                    // Any other reply goes to tbError with an empty payload for the log.
                    tbError(ref dsRes, strRes, "", action);
                }
            }
            catch (Exception ex)
            {
                DataRow dr = dsRes.Tables[0].NewRow();
                dr["error_code"] = -200;
                dr["mess_text"] = ex.Message;
                dsRes.Tables[0].Rows.Add(dr);
            }
            return dsRes;
        }
        /// <summary>
        /// Turns a failed reply into a Tables[0] row that also records xml in xml_inv, and logs the
        /// service's error text with json_xml and action.
        /// </summary>
        private static void tbError(ref DataSet dsRes, object strRes, string xml, string json_xml, string action)
        {
            DataRow drError = dsRes.Tables[0].NewRow();
            DataRow drSuccess = dsRes.Tables[1].NewRow();
            if (strRes == null)
            {
                drError["error_code"] = -200;
                drError["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
                drError["xml_inv"] = xml;
                dsRes.Tables[0].Rows.Add(drError);
                return;
            }
            try
            {
                // Wrapping the reply in brackets lets Json.NET read a single object as a one-row
                // DataTable whose columns are its property names; {"error":"X"} gives a column
                // error holding "X".
                DataTable tb = (DataTable)JsonConvert.DeserializeObject("[" + strRes + "]", typeof(DataTable));
                if (tb.Rows.Count > 0)
                {
                    if (tb.Columns.Contains("ok"))
                    {
                        drSuccess["key"] = 10;
                        drSuccess["xml_inv"] = "OK";
                    }
                    // Only a column named error counts here; a parsed row without it adds no row
                    // to either table.
                    if (tb.Columns.Contains("error"))
                    {
                        drError["error_code"] = 11;
                        drError["mess_text"] = "(MInvoice) - " + tb.Rows[0]["error"] + "!";
                        drError["xml_inv"] = xml;
                        dsRes.Tables[0].Rows.Add(drError);
                        InvoiceFunc.InsertLogHDDT("", json_xml, action, tb.Rows[0]["error"].ToString());
                    }
                }
                else
                {
                    // An empty array, as from a blank reply, gives -100 with the raw reply text.
                    drError["error_code"] = -100;
                    drError["mess_text"] = "(MInvoice) - " + strRes + "!";
                    drError["xml_inv"] = xml;
                    dsRes.Tables[0].Rows.Add(drError);
                }
            }
            catch (Exception ex)
            {
                // Text that is not valid JSON, such as a plain message, is reported as code 11
                // with the raw reply and is not logged.
                drError["error_code"] = 11;
                drError["mess_text"] = "(MInvoice) - " + strRes + "!";
                drError["xml_inv"] = xml;
                dsRes.Tables[0].Rows.Add(drError);
            }
        }
        /// <summary>
        /// Works like the overload above but writes no xml_inv, and accepts any column whose name
        /// contains "ERROR" in any case, such as error or Error_Message.
        /// </summary>
        private static void tbError(ref DataSet dsRes, object strRes, string json_xml, string action)
        {
            DataRow drError = dsRes.Tables[0].NewRow();
            DataRow drSuccess = dsRes.Tables[1].NewRow();
            if (strRes == null)
            {
                drError["error_code"] = -200;
                drError["mess_text"] = "Dữ liệu đầu vào không hợp lệ!";
                dsRes.Tables[0].Rows.Add(drError);
                return;
            }
            try
            {
                DataTable tb = (DataTable)JsonConvert.DeserializeObject("[" + strRes + "]", typeof(DataTable));
                if (tb.Rows.Count > 0)
                {
                    if (tb.Columns.Contains("ok"))
                    {
                        drSuccess["key"] = 10;
                        drSuccess["xml_inv"] = "OK";
                    }
                    bool isError = false;
                    string colErr = string.Empty;
                    // Columns are scanned in order and the first matching name wins; its value in
                    // the first row becomes both the message and the log text.
                    for (int i = 0; i < tb.Columns.Count; i++)
                    {
                        colErr = tb.Columns[i].ColumnName;
                        if (colErr.ToUpper().Contains("ERROR"))
                        {
                            isError = true;
                            break;
                        }
                    }
                    if (isError)
                    {
                        drError["error_code"] = 11;
                        drError["mess_text"] = "(MInvoice) - " + tb.Rows[0][colErr] + "!";
                        dsRes.Tables[0].Rows.Add(drError);
                        InvoiceFunc.InsertLogHDDT("", json_xml, action, tb.Rows[0][colErr].ToString());
                    }
                }
                else
                {
                    drError["error_code"] = -100;
                    drError["mess_text"] = "(MInvoice) - " + strRes + "!";
                    dsRes.Tables[0].Rows.Add(drError);
                }
            }
            catch (Exception ex)
            {
                drError["error_code"] = 11;
                drError["mess_text"] = "(MInvoice) - " + strRes + "!";
                dsRes.Tables[0].Rows.Add(drError);
            }
        }
        /// <summary>
        /// Builds a one-customer XML string by mapping template element names to columns of Data,
        /// using the first Customer entry of Template\Invoice\M-Invoice2\Customers.xml beside the
        /// assembly that defines StartupBase.
        /// </summary>
        private static string DataTableToXml(DataRow Data)
        {
            string result = string.Empty;
            //Lấy thông tin các cột trong theo mẫu từ Customers.xml
            string fileName = @"Customers.xml";
            string startupPath = Path.GetDirectoryName(typeof(StartupBase).Assembly.Location);
            startupPath = Path.Combine(startupPath
                        , Path.Combine(@"Template\Invoice\M-Invoice2", fileName));

            DataSet ds = new DataSet();
            // The same file is read twice: the DataSet gives the list of output element names, and
            // the XmlDocument gives the source column named by each.
            ds.ReadXml(startupPath);

            DataTable tbCustomer = ds.Tables[0];

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(startupPath);

            //Gán giá trị vào XML
            result += @"<Customers>";
            XmlNodeList nodeList = xmlDocument.SelectNodes("/Customers/Customer");
            result += @"<Customer>";
            foreach (DataColumn col in tbCustomer.Columns)
            {
                string strCurrCol = string.Empty;
                foreach (XmlNode node in nodeList)
                {
                    // Only the first Customer node is consulted; if it lacks an element for this
                    // column, node[...] is null and the exception leaves the method.
                    strCurrCol = node[col.ColumnName].InnerText;
                    break;
                }
                string strCol = string.Empty;
                if (strCurrCol != string.Empty)
                {
                    // With template element <Name>ten_kh</Name> and row value " A ", this writes
                    // <Name><![CDATA[A]]></Name>; an empty mapping or value writes an empty
                    // element, and a source column missing from Data throws.
                    strCol = Data[strCurrCol].ToString().Trim();
                    strCol = strCol.Equals(string.Empty) ? string.Empty : "<![CDATA[" + strCol + "]]>";
                }
                result += string.Format("<{0}>{1}</{0}>", col.ColumnName, strCol);
            }
            result += @"</Customer>";
            result += @"</Customers>";
            return result;
        }
    }
}
