/*
 * Payload shape: column names per table, plus the invoice row arrays.
 */
using System.Collections.Generic;
using JalroTra;

namespace FA11Einvoice
{	
	public class JsonData
	{
		public Dictionary<string, object> structure = new Dictionary<string, object>();
		public object[] invoices = null;
	}
}
