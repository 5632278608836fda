/*
 * Reads the M_MA_MS option once, trimmed, when Setting is first used.
 */
using JalroTra;
using System;

namespace TordaZo
{
    sealed class Setting
    {
        internal static readonly string M_MA_MS = Sys.Option["M_MA_MS"].ToString().Trim();
    }
}
