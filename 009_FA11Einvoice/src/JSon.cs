/*
 * Converts between JSON text and the program's data containers for e-invoice exchange. ToResultSet
 * flattens a JSON object's top-level properties into a ResultSet. ToJSon(DataSet) and ToJSon2
 * build a payload from the "option", "master" and "detail" tables: option rows become top-level
 * properties, and a "data" entry holds the column names under "structure" and the invoice rows
 * under "invoices". ToJSon handles a single master row and hands several rows to ToJSon2, which
 * groups detail rows under each master by their "Key" column. The remaining overloads serialize a
 * given object as indented JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using System.Windows;

using JalroTra;

namespace FA11Einvoice
{
    public class JSon
    {
        /// <summary>
        /// 입력받은 json형식을 ResultSet에 반환
        /// </summary>
        public static ResultSet ToResultSet(string json)
        {
            ResultSet rs = new ResultSet();

            JObject jObject = JsonConvert.DeserializeObject<JObject>(json);

            Dictionary<string, string> dic = new Dictionary<string, string>();

            // Each top-level value is stored as its JToken text, so nested objects or arrays
            // arrive as JSON strings rather than being flattened further.
            foreach (KeyValuePair<string, JToken> pair in jObject)
            {
                rs.Add(pair.Key, pair.Value.ToString());
            }
            return rs;
        }

        public static string ToJSon(DataSet ds)
        {
            DataTable option = ds.Tables["option"];
            DataTable master = ds.Tables["master"];
            DataTable detail = ds.Tables["detail"];
            // Any master row count above one takes the grouped path, so the code below sends
            // exactly one invoice.
            if (master.Rows.Count > 1)
                return ToJSon2(ds);

            // 만약 자료에 Key 필드가 있으면 지우고 
            if (detail.Columns.Contains("Key"))
            {
                // Removes "Key" from the caller's own detail table, so the table stays changed
                // after this call.
                detail.Columns.Remove("Key");
                detail.AcceptChanges();
            }

            JsonData jdata = new JsonData();

            jdata.structure.Add("master", master.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            jdata.structure.Add("detail", detail.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());

            List<Dictionary<string, object>> invoices = new List<Dictionary<string, object>>();
            Dictionary<string, object> invoice = new Dictionary<string, object>();
            // Only the first master row is sent, so master needs at least one row.
            invoice.Add("master", master.Rows[0].ItemArray);
            invoice.Add("detail", detail.Rows.Cast<DataRow>().Select(r => r.ItemArray));

            invoices.Add(invoice);
            jdata.invoices = invoices.ToArray();


            Dictionary<string, object> values = new Dictionary<string, object>();

            // Option names become dictionary keys, so a duplicate name, or one equal to "data",
            // makes an Add throw.
            if (option != null)
                foreach (DataRow dr in option.Rows)
                    values.Add(dr["name"].ToString(), dr["value"]);

            values.Add("data", jdata);

            string obj = JsonConvert.SerializeObject(values, Formatting.Indented);
            return obj;
        }
        #region 데이터 묶음을 json으로 전송
        public static string ToJSon2(DataSet ds)
        {
            DataTable option = ds.Tables["option"];
            DataTable master = ds.Tables["master"];
            DataTable detail = ds.Tables["detail"];
            // Works on a copy so the column list omits "Key" while the original detail table keeps
            // it for matching below.
            DataTable tempdetail = ds.Tables["detail"].Copy();

            // Key 필드 지우고 
            tempdetail.Columns.Remove("Key");
            tempdetail.AcceptChanges();

            JsonData jdata = new JsonData();

            jdata.structure.Add("master", master.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            jdata.structure.Add("detail", tempdetail.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());

            List<object> invoices = new List<object>();  // 전체
            DataTable dtd = new DataTable();
            foreach (DataRow dr in master.Rows)
            {
                // Matches trimmed keys after dropping "..", so a master Key of "A1.." pairs with
                // detail Key "A1". CopyToDataTable throws when nothing matches, so every master
                // row needs at least one detail row.
                dtd = detail.AsEnumerable().Where(x => x["Key"].ToString().Trim() == dr["Key"].ToString().Trim().Replace("..", "")).CopyToDataTable();

                dtd.Columns.Remove("Key");
                dtd.AcceptChanges();

                JsonVoucher invoice = new JsonVoucher(dr.ItemArray, dtd.Rows.Cast<DataRow>().Select(x => x.ItemArray).ToArray());
                invoices.Add(invoice);
            }

            jdata.invoices = invoices.ToArray();


            Dictionary<string, object> values = new Dictionary<string, object>();

            if (option != null)
                foreach (DataRow dr in option.Rows)
                    values.Add(dr["name"].ToString(), dr["value"]);

            values.Add("data", jdata);

            string obj = JsonConvert.SerializeObject(values, Formatting.Indented);
            return obj;
        }
        #endregion

        /// <summary>
        /// These overloads differ only in the declared parameter type and serialize the whole
        /// object.
        /// </summary>
        public static string ToJSon(MessageData data)
        {
            string obj = JsonConvert.SerializeObject(data, Formatting.Indented);
            return obj;
        }

        public static string ToJSon(JsonKeyValue data)
        {
            string obj = JsonConvert.SerializeObject(data, Formatting.Indented);
            return obj;
        }

        public static string ToJSon(JsonInvItem data)
        {
            string obj = JsonConvert.SerializeObject(data, Formatting.Indented);
            return obj;
        }

        public static string ToJSon(DownloadConvert data)
        {
            string obj = JsonConvert.SerializeObject(data, Formatting.Indented);
            return obj;
        }
    }
}
