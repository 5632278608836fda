// Stand-in for EmbeddedAssemblies.StringTable, the obfuscated string table the updater reads its strings
// from. The class and its data are not in the source tree, so this one holds no strings: every read stops
// with NotSupportedException. Nothing here decodes anything.
using System;

namespace EmbeddedAssemblies
{
    internal static class StringTable
    {
        internal static string Get(int index)
        {
            throw new NotSupportedException("EmbeddedAssemblies.StringTable is not part of the source");
        }
    }
}
