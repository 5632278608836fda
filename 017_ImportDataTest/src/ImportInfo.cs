namespace SmetImport
{
    /// <summary>
<<<<<<< HEAD
    /// One import run as C_ImportVoucher.Post reads it: the import code, the posting procedure and
    /// its options, and the workbook it came from.
=======
    /// The settings of one import run that C_ImportVoucher.Post hands to the posting procedure:
    /// the import code, the procedure, the user's choices and the workbook it came from.
>>>>>>> e7ca92987db761479ff0516310eb2e01dee410e1
    /// </summary>
    public class ImportInfo
    {
        public string Ma_Imex { get; set; }
        public string PostProc { get; set; }
        public string CheckTrung { get; set; }
        public string CheckLong { get; set; }
        public string OverWrite { get; set; }
<<<<<<< HEAD
=======
        /// <summary>The staging table the workbook was uploaded to (NorsaNo reads its ma_nt column).</summary>
        public string TableTemplate { get; set; }
>>>>>>> e7ca92987db761479ff0516310eb2e01dee410e1
        public string FileName { get; set; }
        public string current_file { get; set; }
    }
}
