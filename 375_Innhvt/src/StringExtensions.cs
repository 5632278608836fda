namespace Innhvt
{
    /// <summary>String helper called by frmNhvt: IsEmpty is true for a null or empty string.</summary>
    internal static class StringExtensions
    {
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
