/*
 * Converts between JSON text and the program's data shapes using Newtonsoft.Json. ToResultSet
 * flattens a JSON object's top-level properties into a ResultSet. ToJSon(DataSet) builds a payload
 * from the "option", "master" and "detail" tables: option rows become top-level name/value pairs,
 * and "data" holds each table's column names under structure plus the invoice rows. When there is
 * more than one master row, ToJSon2 is used instead, which groups detail rows by their Key column.
 * The remaining overloads serialize one object each, compactly except JsonKeyValue3 and
 * JsonInvItem[], which are indented.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using JalroTra;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FA11Einvoice
{
    public class JSon
    {
		/// <summary>
		/// Each value is stored through ToString, so nested objects or arrays are kept as their
		/// JSON text.
		/// </summary>
		public static ResultSet ToResultSet(string json)
		{
			ResultSet result = new ResultSet();
			JObject j1 = JsonConvert.DeserializeObject<JObject>(json);
			foreach (KeyValuePair<string, JToken> item in j1)
			{
				result.Add(item.Key, item.Value.ToString());
			}

			return result;
		}
		
		public static string ToJSon(DataSet ds)
		{
			var options = ds.Tables["option"];
			var master = ds.Tables["master"];
			var detail = ds.Tables["detail"];
			// With a single master row, every detail row belongs to it and no grouping by Key is
			// needed.
			if(master.Rows.Count > 1)
			{
				return ToJSon2(ds);
			}
			// Removes the column from the DataSet's own detail table, so callers no longer see it
			// afterward.
			if (detail.Columns.Contains("Key"))
			{
				detail.Columns.Remove("Key");
				detail.AcceptChanges();
			}
			var data = new JsonData();
			data.structure.Add("master", master.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
			data.structure.Add("detail", detail.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
			var invoices = new List<Dictionary<string, object>>();
			var main = new Dictionary<string, object>();
			main.Add("master", master.Rows[0].ItemArray);
			// Detail becomes an array of row value arrays, in the same column order that structure
			// lists.
			main.Add("detail", detail.Rows.Cast<DataRow>().Select(r => r.ItemArray));
			invoices.Add(main);
			data.invoices = invoices.ToArray();
			var result = new Dictionary<string, object>();
			// Two option rows with the same name make Add throw.
			if (options != null)
			{
				foreach (DataRow row in options.Rows)
				{
					result.Add(row["name"].ToString(), row["value"]);
				}
			}
			result.Add("data", data);
			string jsonData = JsonConvert.SerializeObject(result, Formatting.None);
			return jsonData;
		}

		public static string ToJSon2(DataSet ds)
		{
			var options = ds.Tables["option"];
			var master = ds.Tables["master"];
			var detail = ds.Tables["detail"];
			// The copy supplies column names without Key, while the original keeps Key for the
			// per-master filter below.
			var detail2 = ds.Tables["detail"].Copy();
			detail2.Columns.Remove("Key");
			detail2.AcceptChanges();

			var data = new JsonData();
			data.structure.Add("master", master.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
			data.structure.Add("detail", detail2.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());

			var invoices = new List<object>();
			var detailTable = new DataTable();
			foreach (DataRow r in master.Rows)
			{
                // Compares the trimmed detail Key with the master Key after ".." is removed, so
                // master "..A1" matches detail "A1". CopyToDataTable throws
                // InvalidOperationException when no detail row matches a master row.
                detailTable = detail.AsEnumerable().Where(x => x["Key"].ToString().Trim() == r["Key"].ToString().Trim().Replace("..", "")).CopyToDataTable();
                detailTable.Columns.Remove("Key");
				detailTable.AcceptChanges();
				// Each invoice pairs the master row's values, including its Key column, with its
				// own detail rows' value arrays.
				var invoice = new JsonVoucher(r.ItemArray, detailTable.Rows.Cast<DataRow>().Select(x => x.ItemArray).ToArray());
				invoices.Add(invoice);
			}
			data.invoices = invoices.ToArray();

			var result = new Dictionary<string, object>();
			// The option table is optional, as in the single-master format.
			if (options != null)
			{
				foreach (DataRow row in options.Rows)
				{
					result.Add(row["name"].ToString(), row["value"]);
				}
			}
			result.Add("data", data);
			string jsonData = JsonConvert.SerializeObject(result, Formatting.None);
			return jsonData;
		}
		
		public static string ToJSon(MessageData data)
		{
			string jsonData = JsonConvert.SerializeObject(data, Formatting.None);
			return jsonData;
		}
		
		public static string ToJSon(JsonKeyValue data)
		{
			string jsonData = JsonConvert.SerializeObject(data, Formatting.None);
			return jsonData;
		}
		public static string ToJSon(JsonKeyValue2 data)
		{
			string jsonData = JsonConvert.SerializeObject(data, Formatting.None);
			return jsonData;
		}
		public static string ToJSon(JsonKeyValue3 data)
		{
			string jsonData = JsonConvert.SerializeObject(data, Formatting.Indented);
			return jsonData;
		}
		public static string ToJSon(JsonInvItem data)
		{
			string jsonData = JsonConvert.SerializeObject(data, Formatting.None);
			return jsonData;
		}
		public static string ToJSon(JsonInvItem[] data)
		{
			string jsonData = JsonConvert.SerializeObject(data, Formatting.Indented);
			return jsonData;
		}

		public static string ToJSon(DownloadConvert data)
		{
			string jsonData = JsonConvert.SerializeObject(data, Formatting.None);
			return jsonData;
		}
    }
}
