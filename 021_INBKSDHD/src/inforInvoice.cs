namespace INBKSDHD
{
    /// <summary>
    /// Keys of the activated e-invoice row, set by the grid's activation handler and read by the
    /// toolbar handlers (download, conversion, re-mail).
    /// </summary>
    class inforInvoice
    {
        public string stt_rec { get; set; }
        public string ten_cty { get; set; }
        public string ma_hddt { get; set; }
    }
}
