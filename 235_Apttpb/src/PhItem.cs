/*
 * Holds four string keys and compares items by value, so items with equal keys count as one entry
 * in hash sets, dictionaries or Distinct.
 */
using System.Collections.Generic;

namespace Apttpb
{
    public class PhItem
    {
        public string Stt_rec { get; set; }
        public string Ma_dvcs { get; set; }
        public string Ma_kh { get; set; }
        public string Tk { get; set; }

        public PhItem(string stt_rec, string ma_dvcs, string ma_kh, string tk)
        {
            Stt_rec = stt_rec;
            Ma_dvcs = ma_dvcs;
            Ma_kh = ma_kh;
            Tk = tk;
        }
    }

    public class PhItemComparer : IEqualityComparer<PhItem>
    {
        public bool Equals(PhItem x, PhItem y)
        {
            return (x.Stt_rec == y.Stt_rec && x.Ma_dvcs == y.Ma_dvcs
                && x.Ma_kh == y.Ma_kh && x.Tk == y.Tk);
        }

        public int GetHashCode(PhItem obj)
        {
            // Equal items join to the same text, such as "1-A-B-C", and so hash alike; a null
            // field formats as empty.
            string code = string.Format("{0}-{1}-{2}-{3}", obj.Stt_rec, obj.Ma_dvcs, obj.Ma_kh, obj.Tk);
            return code.GetHashCode();
        }
    }
}
