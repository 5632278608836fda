using System;

namespace JalroTra
{
    /// <summary>
    /// Members of StartupBase that the modules call and 647's StartupBase.cs lacks.
    /// </summary>
    public partial class StartupBase
    {
        /// <summary>
        /// Voucher code (ma_ct) of the module that is running; a voucher module sets it in Run.
        /// </summary>
        public static string Ma_ct = string.Empty;

        /// <summary>
        /// The module's own database connection, kept here by a start that opens one.
        /// </summary>
        public static System.Data.SqlClient.SqlConnection M_cnn;

        /// <summary>
        /// Only the exact code "V" counts as Vietnamese.
        /// </summary>
        public static bool IsVie
        {
            get { return M_LAN == "V"; }
        }

        /// <summary>
        /// Looks a text up by its key in the program's string table, which is not part of the
        /// source; the call stops here.
        /// </summary>
        public static string t(string key)
        {
            throw new NotSupportedException("The string table behind StartupBase.t is not part of the source.");
        }
    }
}
