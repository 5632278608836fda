/*
 * Converts a database value to DateTime, using today's date for null or DBNull.
 */
using System;

namespace ArapLib
{
    public static class FDate
    {
        public static DateTime ToDate(object value)
        {
            return value == null || value is DBNull ? DateTime.Today : (DateTime)value;
        }
    }
}
