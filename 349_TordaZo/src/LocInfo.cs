/*
 * Plain holder of selection values; each new instance starts Ma_ms at the M_MA_MS option value
 * read by Setting.
 */
using System;
namespace TordaZo
{
    public class LocInfo
    {
        public string Mst_inv { get; set; }
        public DateTime? Ngay_ct1 { get; set; }
        public DateTime? Ngay_ct2 { get; set; }
        public string So_hd { get; set; }

        public string Gop_tt_thue { get; set; }
        public string Gop_ht { get; set; }
        public string Gop_thue { get; set; }

        public string Ma_ms { get; set; }

        
        public LocInfo()
        {
            Ma_ms = Setting.M_MA_MS;
        }
    }
}
