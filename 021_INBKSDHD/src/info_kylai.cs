namespace INBKSDHD
{
    /// <summary>
    /// The invoice picked in the browse, kept by DataGrid_RecordActivated for re-signing (ký lại)
    /// and for enabling the toolbar by its e-invoice status.
    /// </summary>
    class info_kylai
    {
        public string stt_rec { get; set; }
        public string ma_ct { get; set; }
        public string ma_qs { get; set; }
        public string ma_dvcs { get; set; }
        /// <summary>The invoice template (mau_hddt).</summary>
        public string pattern { get; set; }
        public string so_seri { get; set; }
        public string so_ct { get; set; }
        public int tinh_trang_hddt { get; set; }
    }
}
