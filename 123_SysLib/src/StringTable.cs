// Stand-in for App.StringTable, the obfuscated string table that SysLib reads its hidden strings from.
// The real class is internal to 663_App and its data blob is not in the source tree, so this one holds
// no strings: every read stops with NotSupportedException. Nothing here decodes anything.
using System;

namespace App
{
    internal static class StringTable
    {
        internal static string ReadString(int index)
        {
            throw new NotSupportedException("the string table is not part of the source");
        }
    }
}
