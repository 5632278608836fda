/*
 * Wraps a single value as a JSON object with one key field.
 */
using JalroTra;

namespace FA11Einvoice
{
	public class JsonKeyValue
	{
		public string key;
		
		public JsonKeyValue(string value)
		{
			this.key = value;
		}
	}
}
