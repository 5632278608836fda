// Orders the pivot columns of the report (StartUp.cs:367), as the family's StringBrowseCompare (362_COTKTH2SS, 601_GltcdT), which are internal to their modules.
using System;
using System.Collections;
using System.Linq;

namespace TrialBalance
{
    /// <summary>
    /// Sorts codes that start with A, B, C or D ahead of all other codes.
    /// </summary>
    class StringBrowseCompare : IComparer
    {
        private static string[] Prefix = { "A", "B", "C", "D" };

        public int Compare(object x, object y)
        {
            string a = x.ToString().Trim(),
                    b = y.ToString().Trim();
            if (Prefix.Contains(a.Substring(0, 1)) && Prefix.Contains(b.Substring(0, 1)))
            {
                // Moves the leading letter to the end, so codes compare by their body first and by
                // prefix last: "B12" and "A12" become "12B" and "12A".
                a = a.Substring(1) + a.Substring(0, 1);
                b = b.Substring(1) + b.Substring(0, 1);
                return a.CompareTo(b);
            }
            if (Prefix.Contains(a.Substring(0, 1))) return -1;
            if (Prefix.Contains(b.Substring(0, 1))) return 1;
            return a.CompareTo(b);
        }
    }
}
