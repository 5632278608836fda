/*
 * Orders trimmed strings so that those starting with A, B, C or D sort before all others,
 * comparing them by the text after the letter first.
 */
using System.Collections;
using System.Linq;

namespace COdynamicTH1_COL
{
    /// <summary>
    /// để không sử dụng hỗn hợp alpha đầu và số
    /// </summary>
    class StringBrowseCompare : IComparer
    {
        static string[] Prefix = { "A", "B", "C", "D" };
        public int Compare(object x, object y)
        {
            string s1 = x.ToString().Trim();
            string s2 = y.ToString().Trim();
            if (Prefix.Contains(s1.Substring(0, 1)) && Prefix.Contains(s2.Substring(0, 1)))
            {
                // The first letter moves to the end, so "B12" and "A12" become "12B" and "12A";
                // the rest of the text decides first and the letter only breaks ties.
                s1 = s1.Substring(1) + s1.Substring(0, 1);
                s2 = s2.Substring(1) + s2.Substring(0, 1);
                return s1.CompareTo(s2);
            }
            else if (Prefix.Contains(s1.Substring(0, 1))) return -1;
            else if (Prefix.Contains(s2.Substring(0, 1))) return 1;
            return s1.CompareTo(s2);
        }
    }
}
