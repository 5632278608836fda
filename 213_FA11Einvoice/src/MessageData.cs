/*
 * Session key and table parsed from a response. MessageData2 adds a raw data2 string.
 */
using System.Data;
using JalroTra;

namespace FA11Einvoice
{
	public class MessageData
	{
		public string sessionKey;
		public DataTable data;
	}
	
	public class MessageData2 : MessageData
	{
		public string data2;
	}
}
