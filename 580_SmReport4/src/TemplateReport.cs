namespace SmReport4
{
    /// <summary>
    /// One report template's settings (a dmbc row), held as public fields with no checks; the v4
    /// twin of SmReport.TemplateReport.
    /// </summary>
    public class TemplateReport
    {
        public string ma_file, mau, nhom_bc, lan, report, caption, caption2, title, subreport, refreport;
        public int status, def, nd51;
        public string mau_ttqd;
        public int hidden;
        public decimal so_lien, stt, sl_dong;
        public int pre_show;
        // v4: the template needs a signature, is a batch-print (is_rptlt) template, groups items.
        public int is_signature;
        public int inlt;
        public bool is_gopvt;
    }
}
