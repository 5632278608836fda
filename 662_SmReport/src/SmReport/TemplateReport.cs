/*
 * Holds one report template's settings as public fields, with no behaviour of its own.
 */
namespace SmReport
{
    public class TemplateReport
    {
        public string ma_file, mau, nhom_bc, lan, report, caption, caption2, title, subreport, refreport;
        public int status, def, nd51;
        public string mau_ttqd;
        public int hidden;
        public decimal so_lien, stt, sl_dong;
        public int pre_show;
    }
}
