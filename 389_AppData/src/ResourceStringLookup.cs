using System;

namespace App.Data
{
    /// <summary>
    /// Stand-in for the tool's hidden-string table (every message, column and file name of the
    /// upgrade reads it by number). The table is not part of the source: its reader throws, so
    /// the upgrade stops at the first string it needs.
    /// </summary>
    internal static class ResourceStringLookup
    {
        internal static string GetString(int id)
        {
            throw new NotSupportedException("ResourceStringLookup.GetString(" + id + "): the string table is not part of the source.");
        }
    }
}
