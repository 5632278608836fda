using System;
using System.Linq;

namespace Insoctpxd
{
    /// <summary>
    /// Start values of the voucher as the other programs open it: the price-difference run passes
    /// CLGIA and the stock-count difference job CLKK after the menu id and the stt_rec list (as
    /// 398_INSocthda's and 200_INSOCTPND's App read them); while so opened the flag is "1".
    /// </summary>
    internal static class App
    {
        public static string IS_CAL_FROM_CL_GIA = Environment.GetCommandLineArgs().Skip(1).Any(a => a.Trim().ToUpper() == "CLGIA") ? "1" : "0";
        public static string IS_CAL_FROM_CL_KK = Environment.GetCommandLineArgs().Skip(1).Any(a => a.Trim().ToUpper() == "CLKK") ? "1" : "0";
    }
}
