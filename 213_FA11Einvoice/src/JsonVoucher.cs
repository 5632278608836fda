/*
 * One invoice: the master row's values and its detail rows' value arrays.
 */
using JalroTra;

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
}
