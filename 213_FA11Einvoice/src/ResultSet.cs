/*
 * A string-keyed dictionary holding a parsed response. Success, Code and Message return their
 * value as a string, or "" when the key is absent. ReadData parses Message as a JSON object, and
 * ReadTable parses it as a JSON array into a DataTable.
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
	public class ResultSet : Dictionary<string, object>
	{
		public string Success
		{
			get
			{
				if (this.Any(x => x.Key == "Success")) return (this["Success"].ToString());
				return "";
			}
		}
		public string Code
		{
			get
			{
				if (this.Any(x => x.Key == "Code")) return this["Code"].ToString();
				return "";
			}
		}
		public string Message
		{
			get
			{
				if (this.Any(x => x.Key == "Message")) return this["Message"].ToString();
				return "";
			}
		}

		/// <summary>
		/// Returns an empty MessageData when Message is empty. Keys other than sessionKey, data and
		/// data2 are ignored, and a MessageData2 is returned only when data2 was present.
		/// </summary>
		public MessageData ReadData()
		{
			var result = new MessageData2();
			if (this.Message == "") return new MessageData();
			JObject json = JsonConvert.DeserializeObject<JObject>(this.Message);
			foreach (KeyValuePair<string, JToken> item in json)
			{
				switch (item.Key)
				{
					case "sessionKey":
						result.sessionKey = item.Value.ToString();
						break;

					case "data":
						var data = new DataTable("data");
						data = JsonConvert.DeserializeObject<DataTable>(item.Value.ToString());
						result.data = data;
						break;
					case "data2":
						result.data2 = item.Value.ToString();
						break;
				}
			}
			if (result.data2 == null) return Convert(result);
			return result;
		}

		public static MessageData Convert(MessageData2 data2)
		{
			if (data2 == null) return new MessageData();
			return new MessageData()
			{
				sessionKey = data2.sessionKey,
				data = data2.data
			};
		}
		
		public DataTable ReadTable()
		{
			var result = new DataTable("data");
			// Only a Message that starts with "[" is parsed. Otherwise an empty table named "data"
			// is returned.
			if (Message == "" || !Message.StartsWith("[")) return result;
			result = JsonConvert.DeserializeObject<DataTable>(Message);
			return result;
		}
	}
}
