using System;
using System.Globalization;
using System.Windows.Data;

namespace JalroTra
{
    /// <summary>
    /// Converts the given values to "0" followed by the groups 1, 2 and 3 that are not among them.
    /// </summary>
    public sealed class GroupValidConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members
        /// <summary>
        /// Returns "0,1,2,3" when no value is given; otherwise "0" and the groups not given.
        /// </summary>
        public object Convert(object[] values, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            // Nulls are skipped, so {"2", null} gives "0,1,3". When all of 1, 2 and 3 are given,
            // the result is "0," with a trailing comma.
            if (values == null) return "0,1,2,3";
            string[] _default = new string[] { "1", "2", "3" };
            // Values are compared by their ToString text, so an int 2 matches the group "2".
            var para = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(values, x => x != null), y => y.ToString()));
            if (!System.Linq.Enumerable.Any(para))
                return "0,1,2,3";
            string result = "0," + string.Join(",",System.Linq.Enumerable.ToArray( System.Linq.Enumerable.Where(_default, a => System.Linq.Enumerable.All(para, b => a != b))));
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
                                        object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
