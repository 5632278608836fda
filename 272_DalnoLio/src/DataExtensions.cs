using System;

namespace DalnoLio
{
    /// <summary>
    /// The extension forms the v4 modules call (row["t_tien"].ToDec(),
    /// (tien * ty_gia).Round(Sys.Var.M_ROUND)).
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>The value as a decimal; null and DBNull give 0.</summary>
        public static decimal ToDec(this object value)
        {
            return Sys.Data.ToDec(value);
        }

        /// <summary>The value as an int; null, DBNull and text that is no number give 0 (135 Func.cs:812).</summary>
        public static int TryToInt(this object value)
        {
            return Sys.Data.TryToInt(value);
        }

        /// <summary>
        /// Rounds half away from zero, as amounts are rounded. A negative digits count rounds to
        /// tens, hundreds...: 1250m.Round(-2) gives 1300.
        /// </summary>
        public static decimal Round(this decimal value, int digits)
        {
            if (digits >= 0) return Math.Round(value, Math.Min(digits, 28), MidpointRounding.AwayFromZero);
            decimal factor = 1;
            for (int i = 0; i < -digits; i++) factor *= 10;
            return Math.Round(value / factor, MidpointRounding.AwayFromZero) * factor;
        }
    }
}
