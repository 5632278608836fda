/*
 * Reads option M_MA_MS once, trimmed, on first use of Setting.
 */
using DalnoLio;
using static DalnoLio.Sys.Env;

namespace  SeldaVia
{
    internal sealed class Setting
    {
        internal static readonly string M_MA_MS = Sys.Option["M_MA_MS"].ToString().Trim();
    }
}
