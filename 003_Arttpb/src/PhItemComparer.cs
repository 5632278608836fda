/*
 * Treats two `PhItem` values as equal when `Stt_rec`, `Ma_dvcs`, `Ma_kh` and `Tk` all match. It
 * hashes those four fields joined by hyphens, so equal items hash alike.
 */
using System.Collections.Generic;

namespace  Arttpb
{
   public class PhItemComparer:IEqualityComparer<PhItem>
    {
       public bool Equals(PhItem x, PhItem y)
       {
           return x.Stt_rec == y.Stt_rec && 
               x.Ma_dvcs == y.Ma_dvcs &&
               x.Ma_kh == y.Ma_kh &&
               x.Tk == y.Tk;
       }

       public int GetHashCode(PhItem obj)
       {
           string str = string.Format("{0}-{1}-{2}-{3}", obj.Stt_rec, obj.Ma_dvcs, obj.Ma_kh, obj.Tk);

           return str.GetHashCode();
       }
    }
}
