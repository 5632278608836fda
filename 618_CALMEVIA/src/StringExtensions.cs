/*
 * Checks whether a string equals any entry of a comma-separated list, ignoring case and spaces
 * around entries.
 */
namespace CALMEVIA
{
    /// <summary>
    /// 字串的擴充方法類別
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// 判斷
        /// </summary>
        public static bool IsEqual(this string source, string targets)
        {
            targets = targets.Trim();

            foreach (string w in targets.Split(','))
            {
                // For example "abc" matches "x, ABC"; empty entries from ",," match only an empty
                // source.
                if (source.Equals(w.Trim(), System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }
    }
}
