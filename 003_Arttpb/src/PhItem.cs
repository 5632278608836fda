/*
 * Plain holder for the four strings stt_rec, ma_dvcs, ma_kh and tk, set together by the
 * constructor and readable and writable one by one.
 */
namespace Arttpb
{
	public class PhItem
	{
		private string stt_rec;
		private string ma_dvcs;
		private string ma_kh;
		private string tk;

		public string Stt_rec
		{
			get { return stt_rec; }
			set { stt_rec = value; }
		}

		public string Ma_dvcs
		{
			get { return ma_dvcs; }
			set { ma_dvcs = value; }
		}

		public string Ma_kh
		{
			get { return ma_kh; }
			set { ma_kh = value; }
		}

		public string Tk
		{
			get { return tk; }
			set { tk = value; }
		}

		public PhItem(string stt_rec, string ma_dvcs, string ma_kh, string tk)
		{
			this.Stt_rec = stt_rec;
			this.Ma_dvcs = ma_dvcs;
			this.Ma_kh = ma_kh;
			this.Tk = tk;
		}
	}
}
