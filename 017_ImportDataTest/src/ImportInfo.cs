namespace SmetImport
{
    /// <summary>
    /// The settings of one import run that C_ImportVoucher.Post hands to the posting procedure:
    /// the import code, the procedure, the user's choices and the workbook it came from.
    /// </summary>
    public class ImportInfo
    {
        public string Ma_Imex { get; set; }
        public string PostProc { get; set; }
        public string CheckTrung { get; set; }
        public string CheckLong { get; set; }
        public string OverWrite { get; set; }
        /// <summary>The staging table the workbook was uploaded to (NorsaNo reads its ma_nt column).</summary>
        public string TableTemplate { get; set; }
        public string FileName { get; set; }
        public string current_file { get; set; }
    }
}
