namespace LorlaNor.IFArgument
{
    /// <summary>
    /// The settings of one import run that the import modules' C_ImportVoucher.Post reads
    /// (137_NorsaNo, 017_ImportDataTest, which import it as SmLib4.IFArgument): the import code,
    /// the file and the template table it fills, the posting procedure and the run's check and
    /// overwrite options, passed to that procedure as they are.
    /// </summary>
    public class ImportInfo
    {
        /// <summary>The import code (ma_imex), matched against the codes with notice errors.</summary>
        public string Ma_Imex { get; set; }

        /// <summary>The file imported, shown with current_file in the error list.</summary>
        public string FileName { get; set; }

        /// <summary>The file being read at the moment, shown in the error list.</summary>
        public string current_file { get; set; }

        /// <summary>The posting procedure Post runs (its group number 2 after the upload).</summary>
        public string PostProc { get; set; }

        /// <summary>The table the data goes to, whose ma_nt column drives the currency checks.</summary>
        public string TableTemplate { get; set; }

        /// <summary>"1" overwrites existing data (@over_write / chep_de).</summary>
        public string OverWrite { get; set; }

        /// <summary>The long-value check option (@check_long).</summary>
        public string CheckLong { get; set; }

        /// <summary>The duplicate check option (@check_trung).</summary>
        public string CheckTrung { get; set; }
    }
}
