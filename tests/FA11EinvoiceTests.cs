using System;
using System.Data;
using System.Linq;
using ArapLib;
using FA11Einvoice;
using InvtLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class FA11EinvoiceTests
    {
        private static DataSet Invoices(params string[] masterKeys)
        {
            var ds = new DataSet();
            var option = ds.Tables.Add("option");
            option.Columns.Add("name");
            option.Columns.Add("value");
            option.Rows.Add("invoiceForm", "01GTKT0/001");
            var master = ds.Tables.Add("master");
            master.Columns.Add("Key");
            master.Columns.Add("buyer");
            foreach (string key in masterKeys)
                master.Rows.Add(key, "buyer " + key);
            var detail = ds.Tables.Add("detail");
            detail.Columns.Add("Key");
            detail.Columns.Add("item");
            detail.Rows.Add("A1", "pen");
            detail.Rows.Add("B2", "ink");
            detail.Rows.Add("A1", "pad");
            return ds;
        }

        private static readonly object templateLock = new object();

        // The ThaiSon template beside the StartupBase assembly: each element names the column it takes.
        internal static void WriteThaiSonTemplate()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(JalroTra.StartupBase).Assembly.Location), "Template", "Invoice", "ThaiSon", "Invoices.xml");
            lock (templateLock)
            {
                if (System.IO.File.Exists(path))
                    return;
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, "<Invoices><Inv><key></key><Invoice><CusName>ten_kh</CusName><Total>t_tt</Total><Note></Note>" +
                    "<Products><Product><ProdName>ten_vt</ProdName></Product></Products></Invoice></Inv></Invoices>");
            }
        }

        [Fact]
        public void InvoiceXmlTakesItsElementsAndColumnsFromTheProvidersTemplate()
        {
            WriteThaiSonTemplate();
            var data = new DataSet();
            var master = data.Tables.Add("Master");
            master.Columns.Add("stt_rec");
            master.Columns.Add("ten_kh");
            master.Columns.Add("t_tt", typeof(decimal));
            master.Columns.Add("ghi_chu");
            master.Rows.Add("A0001", "Công ty <A&B>", 1250.5m, "not in the template");
            var detail = data.Tables.Add("Detail");
            detail.Columns.Add("stt_rec");
            detail.Columns.Add("ten_vt");
            detail.Rows.Add("A0001", "pen");
            detail.Rows.Add("B0002", "ink");

            var invoice = System.Xml.Linq.XElement.Parse(InvoiceFunc.GenerateInvoicesXML((int)enumNhaCungCap.ThaiSon, data, true, 0)).Element("Inv").Element("Invoice");

            Assert.Equal(new[] { "CusName", "Total", "Note", "Products" }, invoice.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("Công ty <A&B>|1250.5|", invoice.Element("CusName").Value + "|" + invoice.Element("Total").Value + "|" + invoice.Element("Note").Value);
            Assert.Equal(new[] { "pen" }, invoice.Element("Products").Elements("Product").Select(p => p.Element("ProdName").Value));
        }

        [Fact]
        public void ProviderErrorsGoToTheErrorLog()
        {
            long start = System.IO.File.Exists(SmErrorLib.ErrorLog.LogFile) ? new System.IO.FileInfo(SmErrorLib.ErrorLog.LogFile).Length : 0;

            InvoiceFunc.InsertLogHDDT("-3", "<Invoices/>", "ImportAndPublish", "bad xml");

            string added = System.IO.File.ReadAllText(SmErrorLib.ErrorLog.LogFile).Substring((int)start);
            Assert.Contains("[ImportAndPublish] -3 bad xml", added);
            Assert.Contains("<Invoices/>", added);
        }

        [Fact]
        public void CryptoDesDecryptsWhatItEncrypted()
        {
            string text = "Mật khẩu hóa đơn 123";

            string encrypted = CryptoDES.Encrypt(text);

            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, CryptoDES.Decrypt(encrypted));
        }

        [Fact]
        public void CryptoDesDecryptsAnEmptyValueToEmpty()
        {
            Assert.Equal("", CryptoDES.Decrypt(""));
            Assert.Equal("", CryptoDES.Decrypt(null));
        }

        [Fact]
        public void CryptoDesHashIsLowercaseMd5Hex()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CryptoDES.GetHashCode("abc"));
        }

        [Fact]
        public void OneInvoiceJsonHasOptionsDataStructureAndRowsWithoutKey()
        {
            JObject json = JObject.Parse(JSon.ToJSon(Invoices("A1")));

            Assert.Equal("01GTKT0/001", (string)json["invoiceForm"]);
            Assert.Equal(new[] { "Key", "buyer" }, json["data"]["structure"]["master"].ToObject<string[]>());
            Assert.Equal(new[] { "item" }, json["data"]["structure"]["detail"].ToObject<string[]>());
            Assert.Equal(new[] { "A1", "buyer A1" }, json["data"]["invoices"][0]["master"].ToObject<string[]>());
            Assert.Equal(3, json["data"]["invoices"][0]["detail"].Count());
        }

        [Fact]
        public void BatchJsonGivesEachInvoiceTheDetailsOfItsKeyWithoutDots()
        {
            JObject json = JObject.Parse(JSon.ToJSon(Invoices("..A1", "..B2")));

            var invoices = json["data"]["invoices"];
            Assert.Equal(2, invoices.Count());
            Assert.Equal(new[] { "pen", "pad" }, invoices[0]["detail"].Select(d => (string)d[0]).ToArray());
            Assert.Equal(new[] { "ink" }, invoices[1]["detail"].Select(d => (string)d[0]).ToArray());
        }

        [Fact]
        public void ServiceReplyKeepsACommaInsideAQuotedValue()
        {
            DataTable reply = SInvoice.JsonStringToDataTable("{\"errorCode\":\"E01\",\"description\":\"Sai mau, sai ky hieu\"}");

            Assert.Equal("E01", reply.Rows[0]["errorCode"]);
            Assert.Equal("Sai mau, sai ky hieu", reply.Rows[0]["description"]);
        }

        [Fact]
        public void ResultSetReadsAbsentFieldsAsEmpty()
        {
            ResultSet result = JSon.ToResultSet("{\"Success\":\"1\",\"Message\":\"[{\\\"a\\\":1}]\"}");

            Assert.Equal("1", result.Success);
            Assert.Equal("", result.Code);
            Assert.Equal(1, result.ReadTable().Rows.Count);
        }

        [Fact]
        public void ResultSetReadsOnlyAnArrayMessageAsATable()
        {
            ResultSet result = JSon.ToResultSet("{\"Message\":\"{\\\"a\\\":1}\"}");

            Assert.Equal(0, result.ReadTable().Rows.Count);
        }

        [Fact]
        public void RowsBecomeCommaSeparatedObjectsOfStrings()
        {
            var table = new DataTable();
            table.Columns.Add("a", typeof(int));
            table.Columns.Add("b");
            table.Rows.Add(1, "x");
            table.Rows.Add(2, "y");

            Assert.Equal("{\"a\":\"1\",\"b\":\"x\"},{\"a\":\"2\",\"b\":\"y\"}", FInvoice.DataTableToJSONWithStringBuilder(table));
            Assert.Equal("", FInvoice.DataTableToJSONWithStringBuilder(table.Clone()));
        }

        [Fact]
        public void ResultStructHasTheErrorTableFirstAndTheResultTableSecond()
        {
            DataSet ds = InvoiceFunc.DataResStruct(new DataSet());

            Assert.Equal(2, ds.Tables.Count);
            Assert.True(ds.Tables[0].Columns.Contains("error_code") && ds.Tables[0].Columns.Contains("mess_text"));
            Assert.True(ds.Tables[1].Columns.Contains("key") && ds.Tables[1].Columns.Contains("so_ct_hddt") && ds.Tables[1].Columns.Contains("xml_inv"));
        }

        [Fact]
        public void LoadTakesTheAccountFromTheFirstRow()
        {
            var ds = new DataSet();
            var t = ds.Tables.Add();
            foreach (string c in new[] { "dich_vu_hddt", "url_hddt1", "url_hddt2", "url_hddt3", "ten_tk_hddt", "mk_tk_hddt", "user_hddt", "pass_hddt", "ten_tk", "mk_tk" })
                t.Columns.Add(c);
            t.Rows.Add("5", "u1", "u2", "u3", "acc", "accpass", "user", "pass", "customer", "netkey");

            EInfo.Load(ds);

            Assert.Same(ds, EInfo.dsInfor);
            Assert.Equal((int)enumNhaCungCap.Minvoice, EInfo.Partner);
            Assert.Equal("u1|u2|u3", EInfo.urlService + "|" + EInfo.urlVNPT_Business + "|" + EInfo.urlPortalService);
            Assert.Equal("acc|accpass|user|pass", EInfo.serviceUser + "|" + EInfo.servicePass + "|" + EInfo.username + "|" + EInfo.password);
            Assert.Equal("customer|netkey", EInfo.CustomerID + "|" + EInfo.networkKey);
        }
    }

    public class ArapLibTests
    {
        [Fact]
        public void MissingNumberIsZeroAndTextIsParsed()
        {
            Assert.Equal(0m, FNum.ToDec(null));
            Assert.Equal(0m, FNum.ToDec(DBNull.Value));
            Assert.Equal(12m, FNum.ToDec("12"));
        }

        [Fact]
        public void MissingDateIsToday()
        {
            Assert.Equal(DateTime.Today, FDate.ToDate(DBNull.Value));
            Assert.Equal(new DateTime(2024, 2, 29), FDate.ToDate(new DateTime(2024, 2, 29)));
        }
    }

    public class InvtLibTests
    {
        [Fact]
        public void CodeItemTakesWarehouseItemProjectAndLotInOrder()
        {
            var item = new FuncTon13.CodeItem("K1", "VT1", "VV1", "LOT1");

            Assert.Equal("K1|VT1|VV1|LOT1", item.GetString("ma_kho") + "|" + item.GetString("ma_vt") + "|" + item.GetString("ma_vv") + "|" + item.GetString("lot_nbr"));
        }

        [Fact]
        public void CodeItemWithFewerThanFourValuesStaysEmpty()
        {
            var item = new FuncTon13.CodeItem("K1", "VT1");

            Assert.Equal("", item.GetString("ma_kho"));
            Assert.Equal("", item["ma_vt"]);
        }

        [Fact]
        public void SetValuesOfUnequalLengthsSetsNothing()
        {
            var item = new FuncTon13.CodeItem();

            item.SetValues(new[] { "a", "b" }, new object[] { 1 });

            Assert.Equal("", item.GetValue("a"));
        }

        [Fact]
        public void ReplaceActionHandsBackTheInvoiceXmlItSent()
        {
            var data = new DataSet();
            var master = data.Tables.Add("Master");
            master.Columns.Add("stt_rec");
            master.Columns.Add("ten_kh");
            master.Columns.Add("t_tt", typeof(decimal));
            master.Rows.Add("A0001", "Công ty <A&B>", 1250.5m);
            var detail = data.Tables.Add("Detail");
            detail.Columns.Add("stt_rec");
            detail.Columns.Add("ten_vt");
            detail.Rows.Add("A0001", "pen");
            detail.Rows.Add("B0002", "ink");

            // ThaiSon (2) at an address nothing answers: the call fails, and the result still
            // carries the XML the action built.
            FA11EinvoiceTests.WriteThaiSonTemplate();
            DataSet result = EInvoice.EIReplace(2, "", "http://127.0.0.1:9/", "", "", "acc", "", "user", "", "1/001", "AA/22E", "1",
                null, data, 0, 0, false, "", "", "", "V", "", "");

            Assert.NotEmpty(result.Tables[0].Rows);
            var xml = System.Xml.Linq.XElement.Parse(result.Tables[0].Rows[0]["xml_inv"].ToString());
            var inv = xml.Element("Inv");
            Assert.Equal("Invoices", xml.Name.LocalName);
            Assert.Equal("A0001", inv.Element("key").Value);
            Assert.Equal("Công ty <A&B>", inv.Element("Invoice").Element("CusName").Value);
        }
    }
}
