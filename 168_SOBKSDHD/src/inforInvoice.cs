namespace SOBKSDHD
{
    /// <summary>Keys of the activated e-invoice row, set by the grid's activation handler and read by the download and e-mail buttons.</summary>
    public class inforInvoice
    {
        public string stt_rec { get; set; }
        public string ten_cty { get; set; }
        public string ma_hddt { get; set; }
    }

    /// <summary>The activated invoice as the re-sign (ky_lai) reads it: its voucher, book, unit, pattern, serial, number and e-invoice state.</summary>
    public class info_kylai
    {
        public string stt_rec { get; set; }
        public string ma_ct { get; set; }
        public string ma_qs { get; set; }
        public string ma_dvcs { get; set; }
        public string pattern { get; set; }
        public string so_seri { get; set; }
        public string so_ct { get; set; }
        public int tinh_trang_hddt { get; set; }
    }
}
