/*
 * Key plus minute number, minute date and reason for JSON. The reason is the constructor's last
 * argument.
 */
using JalroTra;

namespace FA11Einvoice
{
	public class JsonKeyValue2
	{
		public string key;
		public string reason;
		public string minuteNo;
		public string minuteDate;
		
		public JsonKeyValue2(string value, string so_bb, string ngay_bb, string ly_do)
		{
			this.key = value;
			this.reason = ly_do;
			this.minuteNo = so_bb;
			this.minuteDate = ngay_bb;
		}
	}
}
