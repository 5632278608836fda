/*
 * Converts a database value to decimal, returning zero for null or DBNull.
 */
using System;

namespace ArapLib
{
    public static class FNum
    {
        public static decimal ToDec(Object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToDecimal(value);
        }
    }
}
