/*
 * Holds service results as a key-value dictionary and unpacks its Message entry, which carries
 * JSON, into either a session key plus a DataTable or a bare DataTable. The other classes are
 * plain field holders with no logic.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FA11Einvoice
{
    public class JsonVoucher
    {
        public object[] master;
        public object[] detail;
        public JsonVoucher(object[] master, object[] detail)
        {
            this.master = master;
            this.detail = detail;
        }
    }

    public class JsonInvItem {
        public string key;
        public string period;
        public JsonInvItem(string key, string period) {
            this.key = key;
            this.period = period;
        }
    }

    public class JsonData
    {
        public Dictionary<string, Object> structure = new Dictionary<string, object>();
        public Object[] invoices = null;

        public JsonData()
        {

        }
    }

    public class MessageData
    {
        public string sessionKey;
        public DataTable data;
        public MessageData()
        {
        }
    }

    public class DownloadConvert
    {
        public string key;
        public string convertName;

        public DownloadConvert(string key, string convertName)
        {
            this.key = key;
            this.convertName = convertName;
        }
    }

    // Class chứa dữ liệu trạng thavs trả về từ service
    public class ResultSet: Dictionary<string, Object>
    {
        public string Success
        {
            get
            {
                // Here and in Code and Message, a missing key yields an empty string, but a key
                // present with a null value makes ToString throw NullReferenceException.
                if (this.Any(x => x.Key == "Success"))
                    return this["Success"].ToString();
                else
                    return "";
            }
        }
        public string Code
        {
            get
            {
                if (this.Any(x => x.Key == "Code"))
                    return this["Code"].ToString();
                else
                    return "";
            }
        }
        public string Message
        {
            get
            {
                if (this.Any(x => x.Key == "Message"))
                    return this["Message"].ToString();
                else
                    return "";
            }
        }

        public MessageData ReadData()
        {
            MessageData r = new MessageData();
            // Without a Message, the result keeps a null sessionKey and null data.
            if (this.Message == "")
                return r;
            // Message must be a JSON object or deserialization throws; keys other than sessionKey
            // and data are ignored.
            JObject obj = JsonConvert.DeserializeObject<JObject>(this.Message);
            foreach (KeyValuePair<string, JToken> vals in obj)
            {
                switch (vals.Key)
                {
                    case "sessionKey":
                        r.sessionKey = vals.Value.ToString();
                        break;
                    case "data":
                        DataTable dt = new DataTable("data");
                        // The data value must be a JSON array of row objects; for example
                        // [{"id":1},{"id":2}] gives a table with one id column and two rows.
                        dt = (DataTable)(JsonConvert.DeserializeObject(vals.Value.ToString(), typeof(DataTable)));
                        r.data = dt;
                        break;
                }
            }
            return r;
        }

        public DataTable ReadTable()
        {
            DataTable dt = new DataTable("data");
            // Only a Message starting with "[" is parsed, so a leading space or a JSON object
            // yields an empty table named "data" rather than an exception.
            if (this.Message == "" || !this.Message.StartsWith("["))
                return dt;

            dt = JsonConvert.DeserializeObject<DataTable>(this.Message);
            return dt;
        }
    }
}
