/*
 * Converts a database value to decimal, treating null or DBNull as zero.
 */
using System;

namespace ArapLib
{
    public static class FNum
    {
        public static decimal ToDec(object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToDecimal(value);
        }
    }
}
