/*
 * Converts a database value to a date, returning today for null or DBNull.
 */
using System;

namespace ArapLib
{
    public static class FDate
    {
        public static DateTime ToDate(Object value)
        {
            return value == null || value is DBNull ? DateTime.Today : (DateTime)value;
        }
    }
}
