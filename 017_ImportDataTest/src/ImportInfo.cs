namespace SmetImport
{
    /// <summary>
    /// One import run as C_ImportVoucher.Post reads it: the import code, the posting procedure and
    /// its options, and the workbook it came from.
    /// </summary>
    public class ImportInfo
    {
        public string Ma_Imex { get; set; }
        public string PostProc { get; set; }
        public string CheckTrung { get; set; }
        public string CheckLong { get; set; }
        public string OverWrite { get; set; }
        public string FileName { get; set; }
        public string current_file { get; set; }
    }
}
