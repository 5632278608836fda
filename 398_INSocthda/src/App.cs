using System;
using System.Linq;

namespace INSocthda
{
    /// <summary>
    /// Start values of the invoice program. The price-difference run (Ingiaxlcl) opens this voucher
    /// with the arguments: menu id, the quoted stt_rec list and CLGIA; while so opened,
    /// IS_CAL_FROM_CL_GIA is "1" and StartUp loads just the listed vouchers.
    /// </summary>
    internal static class App
    {
        public static string IS_CAL_FROM_CL_GIA = Environment.GetCommandLineArgs().Skip(1).Any(a => a.Trim() == "CLGIA") ? "1" : "0";
    }
}
