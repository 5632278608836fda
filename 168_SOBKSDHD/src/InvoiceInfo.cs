namespace SOBKSDHD
{
    /// <summary>Keys of the activated e-invoice row, read by the toolbar handlers.</summary>
    class inforInvoice
    {
        public string stt_rec { get; set; }
        public string ten_cty { get; set; }
        public string ma_hddt { get; set; }
    }

    /// <summary>The activated e-invoice row as the re-sign (ky_lai) step needs it.</summary>
    class info_kylai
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
