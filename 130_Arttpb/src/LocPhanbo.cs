/*
 * Builds the filter used to allocate a voucher's payment, mapping the untyped date and account
 * slots of IPhanbo onto typed properties. The two Create overloads fill it with either an open
 * date range or a single day.
 */
using System;

namespace Arttpb
{
	/// <summary>
	/// The voucher whose payment another module allocates through StartUp.Pb_tt(LocPhanbo). It is
	/// the IPhanbo filter of that call: the dates, account, customer and unit below.
	/// </summary>
	public class LocPhanbo : IPhanbo
	{
		public DateTime Ngay_ct1 { get; set; }
		public DateTime Ngay_ct2 { get; set; }
		public string Stt_rec { get; set; }
		public object Tk { get; set; }
		public string Ma_kh { get; set; }
		public string Ma_dvcs { get; set; }
		public string Ma_nt { get; set; }
		public string TitleView { get; set; }

		/// <summary>
		/// The setter unboxes to DateTime, so a non-DateTime value throws InvalidCastException and
		/// null throws NullReferenceException.
		/// </summary>
		object IPhanbo.M_NGAY_CT1 { get { return Ngay_ct1; } set { Ngay_ct1 = (DateTime)value; } }
		object IPhanbo.M_NGAY_CT2 { get { return Ngay_ct2; } set { Ngay_ct2 = (DateTime)value; } }
		object IPhanbo.M_TK { get { return Tk; } set { Tk = value; } }
		string IPhanbo.Ma_Dvcs { get { return Ma_dvcs; } set { Ma_dvcs = value; } }


		public static LocPhanbo Create(string stt_rec, string ma_dvcs, string ma_kh, string tk, string ma_nt)
		{
			var r = new LocPhanbo();

			// These defaults span 1900-01-01 to 2079-06-06, so this overload does not narrow
			// results by date.
			r.Ngay_ct1 = new DateTime(1900, 1, 1);
			r.Ngay_ct2 = new DateTime(2079, 6, 6);
			r.Stt_rec = stt_rec;
			r.Ma_dvcs = ma_dvcs;
			r.Ma_kh = ma_kh;
			r.Tk = tk;
			r.Ma_nt = ma_nt;

			return r;
		}

		public static LocPhanbo Create(string stt_rec, string ma_dvcs, string ma_kh, string tk, string ma_nt, DateTime ngay)
		{
			var r = Create(stt_rec, ma_dvcs, ma_kh, tk, ma_nt);

			// Setting both ends to the same day narrows the range to that one date, replacing the
			// defaults.
			r.Ngay_ct1 = ngay;
			r.Ngay_ct2 = ngay;

			return r;
		}
	}
}
