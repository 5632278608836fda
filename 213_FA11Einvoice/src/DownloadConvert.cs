/*
 * Holds a key and a conversion name that JSon.ToJSon serializes as-is.
 */
using JalroTra;

namespace FA11Einvoice
{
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
}
