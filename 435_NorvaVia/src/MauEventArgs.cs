/* System */
using System;
using System.Data;

namespace NorvaVia
{
    public class MauEventArgs : EventArgs
	{
		public DataRowView Data { get; set; }
		public string Ma_mau_copy { get; set; }

		/// <summary>
		/// Stores both arguments as given, with no null checks, so either property may be null.
		/// </summary>
		public MauEventArgs(DataRowView r, string ma_mau_copy)
		{
			Data = r;
			Ma_mau_copy = ma_mau_copy;
		}
	}
}
