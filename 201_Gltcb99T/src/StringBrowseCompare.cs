// Written for 201_Gltcb99T from its twin 136_Gltca99T/src/StringBrowseCompare.cs (internal there, so it cannot be referenced; StartUp.GetStringBrowse sorts the pivot fields with it).
using System;
using System.Collections;
using System.Linq;

namespace Gltcb99T
{
    /// <summary>
    /// Keys starting with A–D sort before all other keys.
    /// </summary>
    internal class StringBrowseCompare : IComparer
    {
        #region IComparer Members

        private static string[] Prefix = new string[] { "A", "B", "C", "D" };

        public int Compare(object x, object y)
        {
            string key1 = x.ToString().Trim();
            string key2 = y.ToString().Trim();

            if (Prefix.Contains(key1.Substring(0, 1)) && Prefix.Contains(key2.Substring(0, 1)))
            {
                // The number is padded to three digits and the letter moved last, so keys order by
                // number first and then by letter: "B5" becomes "005B", which sorts before "A12"
                // ("012A").
                key1 = key1.Substring(1).PadLeft(3, '0') + key1.Substring(0, 1);
                key2 = key2.Substring(1).PadLeft(3, '0') + key2.Substring(0, 1);
                // so sánh
                int result = key1.CompareTo(key2);
                return result;
            }
                
            if(Prefix.Contains(key1.Substring(0, 1)))
                return -1;

            if (Prefix.Contains(key2.Substring(0, 1)))
                return 1;

            return key1.CompareTo(key2);
        }


        #endregion
    }
}
