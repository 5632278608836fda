namespace glthuebk2TT119
{
    /// <summary>
    /// Setters store values as given; no field is validated, trimmed or required.
    /// </summary>
    public class inforInvoice
    {
        private string sTT_REC;
        public string stt_rec
        {
            get { return sTT_REC; }
            set { sTT_REC = value; }
        }
        private string tEN_CTY;
        public string ten_cty
        {
            get { return tEN_CTY; }
            set { tEN_CTY = value; }
        }
        private string mA_HDDT;
        public string ma_hddt
        {
            get { return mA_HDDT; }
            set { mA_HDDT = value; }
        }
        /// <summary>
        /// All three fields stay null until assigned.
        /// </summary>
        public inforInvoice()
        {

        }
    }
}
