/*
 * WPF validation rule that leaves the ID field optional: blank input passes, anything else must be
 * exactly twelve digits.
 */
using System.Windows.Controls;           // để dùng ValidationRule, ValidationResult
using System.Globalization;                // để dùng CultureInfo
using System.Text.RegularExpressions;      // nếu dùng regex

namespace SOCTPN4
{
    public class CMNDValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Non-string values become empty, so they pass.
            var s = value as string ?? "";
            if (string.IsNullOrWhiteSpace(s)) return ValidationResult.ValidResult;
            // Anchors make the whole text count, so an eleven-digit entry fails.
            if (!Regex.IsMatch(s, @"^\d{12}$"))
                return new ValidationResult(false, "Nếu nhập, CMND/CCCD phải có đúng 12 chữ số.");
            return ValidationResult.ValidResult;
        }
    }
}
