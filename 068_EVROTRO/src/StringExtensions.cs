/*
 * Checks a string against each entry of a comma-separated list, ignoring case.
 */
using System;

namespace EVROTRO
{
    public static class StringExtensions
    {
        public static bool IsEqual(this string source, string targets)
        {
            targets = targets.Trim();
            foreach (string target in targets.Split(','))
            {
                // Entries are trimmed but source is not: "ab" matches "x, AB ", " ab" does not.
                if (source.Equals(target.Trim(), StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;

        }
    }
}
