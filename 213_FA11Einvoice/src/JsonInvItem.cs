/*
 * A key and period pair that JSon.ToJSon serializes.
 */
using JalroTra;

namespace FA11Einvoice
{
	public class JsonInvItem
	{
		public string key;
		public string period;
		
		public JsonInvItem(string key, string period)
		{
			this.key = key;
			this.period = period;
		}
	}
}
