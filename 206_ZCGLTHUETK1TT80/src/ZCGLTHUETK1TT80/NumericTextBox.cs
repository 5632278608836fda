/*
 * Extension checks that a NumericTextBox holds a usable year or month, using the same limits the
 * filter form applies when its boxes lose focus.
 */
using System;
using Infragistics.Windows.Editors;
using JalroTra;

namespace ZCGLTHUETK1TT80
{
    /// <summary>
    /// Class chứa các extension dùng cho class NumericTextBox
    /// </summary>
    public static class NumericTextBoxExtensions
    {
        /// <summary>
        /// The DBNull and "0" tests run first, so Convert never sees DBNull; after that 1900 to
        /// 2078 inclusive passes, so 2024 is true and 1899 is false.
        /// </summary>
        public static bool HasValidYearValue(this NumericTextBox textBox)
        {
            return textBox.Value != DBNull.Value && textBox.Value.ToString() != "0" &&
                   Convert.ToInt32(textBox.Value) >= 1900 && Convert.ToInt32(textBox.Value) <= 2078;
        }
        public static bool HasValidMonthValue(this NumericTextBox textBox)
        {
            return textBox.Value != DBNull.Value && textBox.Value.ToString() != "0" &&
                   Convert.ToInt16(textBox.Value) >= 1 && Convert.ToInt16(textBox.Value) <= 12;
        }
    }
}
