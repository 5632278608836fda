using System;

namespace SeldaVia
{
    public class LocInfo
    {
        internal const int XML = 1, LIST = 2;
        public string Mst_inv { get; set; }
        public DateTime? Ngay_ct1 { get; set; }
        public DateTime? Ngay_ct2 { get; set; }
        public string So_hd { get; set; }
        public string Gop_tt_thue { get; set; }//Gộp dòng theo thuế suất
        public string Gop_ht { get; set; }//Gộp theo hình thức
        public string Gop_thue { get; set; }//Gộp HĐXTT có cùng thuế suất
        public string Ma_ms { get; set; }
        /// <summary>
        /// Defaults to XML; takes XML or LIST.
        /// </summary>
        public int Filter_Type = XML;            // xml file

        public LocInfo()
        {
             // Read from settings only when constructed, so later changes to Setting.M_MA_MS don't
             // reach existing instances.
             Ma_ms = Setting.M_MA_MS;          
        }
    }

   
}
