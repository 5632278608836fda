namespace ImportDataTest
{
    /// <summary>
    /// The browse field list of the workbook data being imported, which C_ImportVoucher.8.cs shows
    /// its accumulated-balance errors with.
    /// </summary>
    internal static class C_GetDataExcel
    {
        public static string StrBrowse = string.Empty;
    }
}
