using System;

namespace App.Data
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// The value as text; null and DBNull give "".
        /// </summary>
        internal static string ToStringEx(this object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }
    }
}
