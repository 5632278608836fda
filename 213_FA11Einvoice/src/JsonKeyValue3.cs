/*
 * Builds comma-joined keys and dates from every row of the Master table. Each stt_rec becomes
 * "..X", and each ngay_hd is parsed and written as yyyyMMdd, so two rows give keys "..A,..B" with
 * their dates in the same order. The minute fields stay empty.
 */
using System;
using System.Linq;
using System.Data;
using JalroTra;

namespace FA11Einvoice
{
	public class JsonKeyValue3
	{
		public string key;
		public string date;
		public string reason;
		public string minuteNo;
		public string minuteDate;
		
		public JsonKeyValue3(DataSet data, string ly_do)
		{
			var a = data.Tables["Master"].Rows.Cast<DataRow>().Select(x => new string[] { 
				string.Format("..{0}", x.Field<string>("stt_rec").ToString()),
				DateTime.Parse(x.Field<string>("ngay_hd").ToString()).ToString("yyyyMMdd")
			}).ToArray();
			key = string.Join(",", a.Select(x=> x[0]).ToArray());
			date = string.Join(",", a.Select(x=>x[1]).ToArray());
			reason = ly_do;
			minuteNo = "";
			minuteDate = "";
		}
	}
}
