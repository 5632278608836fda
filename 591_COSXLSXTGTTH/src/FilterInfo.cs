/*
 * Holds the filter choices (year, period, unit, copy flag, date range and record key) shared
 * through StartUp.filterInfo.
 */
using System;

namespace COSXLSX.TGTTH
{
    public class FilterInfo
    {
        public int Nam { get; set; }
        public int Ky { get; set; }
        public bool IsCopy { get; set; }
        public string Ma_dvcs { get; set; }
        public DateTime Ngay_ct1 { get; set; }
        public DateTime Ngay_ct2 { get; set; }
        public string Stt_rec { get; set; }
    }
}
