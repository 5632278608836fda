/*
 * Maps .NET types to SqlDbType and renders values and whole DataTables as literal SQL script text.
 * GetDbType reads a fixed dictionary that the static constructor fills once, falling back to
 * NVarChar. Scripts.ToStr turns one value into a SQL literal, either from a SqlDbType or from a
 * .NET type. The three Get...StringCommand methods call the Type overload for each cell, build one
 * statement per DataRow, remove identical statements with Distinct, and join the rest with
 * newlines.
 */
using DalnoLio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalsaNex
{
    public sealed class SqlHelper
    {
        /// <summary>
        /// Filled once in the static constructor and only read afterwards. DateTime maps to
        /// SmallDateTime and double to Decimal, not to DateTime or Float.
        /// </summary>
        static Dictionary<Type, SqlDbType> typeMap;
        static SqlHelper()
        {
            typeMap = new Dictionary<Type, SqlDbType>();

            typeMap[typeof(string)] = SqlDbType.NVarChar;
            typeMap[typeof(char[])] = SqlDbType.NVarChar;
            typeMap[typeof(byte)] = SqlDbType.TinyInt;
            typeMap[typeof(short)] = SqlDbType.SmallInt;
            typeMap[typeof(int)] = SqlDbType.Int;
            typeMap[typeof(long)] = SqlDbType.BigInt;
            typeMap[typeof(byte[])] = SqlDbType.Image;
            typeMap[typeof(bool)] = SqlDbType.Bit;
            typeMap[typeof(DateTime)] = SqlDbType.SmallDateTime;
            typeMap[typeof(decimal)] = SqlDbType.Decimal;
            typeMap[typeof(float)] = SqlDbType.Real;
            typeMap[typeof(double)] = SqlDbType.Decimal;
            typeMap[typeof(TimeSpan)] = SqlDbType.Time;
        }

        /// <summary>
        /// Types that are not keys fall back to NVarChar, for example Guid. int? is a different
        /// Type from int, so it falls back as well.
        /// </summary>
        public static SqlDbType GetDbType(Type type)
        {
            if (typeMap.ContainsKey(type))
                return typeMap[type];

            return SqlDbType.NVarChar;
        }

        public static SqlDbType GetDbType<T>()
        {
            return GetDbType(typeof(T));
        }

        public class Scripts
        {
            /// <summary>
            /// Chuyển một object có type là SqlDBType sang string theo chuẩn SQL.
            /// </summary>
            /// <param name="type"></param>
            /// <param name="value"></param>
            /// <returns></returns>
            public static string ToStr(SqlDbType type, object value)
            {
                // null and DBNull give the NULL literal before the type switch, so each case below
                // receives a real value.
                if (value == null || value == DBNull.Value)
                    return "NULL";

                switch (type)
                {
                    case SqlDbType.VarChar:
                    case SqlDbType.Char:
                        // VarChar and Char values are quoted with single quotes doubled; NChar and
                        // NVarChar also get the N prefix for Unicode literals.
                        return "'" + string.Format("{0}", value).Replace("'", "''") + "'";
                    case SqlDbType.NChar:
                    case SqlDbType.NVarChar:
                        return "N'" + string.Format("{0}", value).Replace("'", "''") + "'";
                    case SqlDbType.SmallDateTime:
                        // SmallDateTime keeps only the date as 'yyyyMMdd', while DateTime adds the
                        // time of day.
                        return string.Format("'{0:yyyyMMdd}'", value);
                    case SqlDbType.DateTime:
                        return string.Format("'{0:yyyyMMdd HH:mm:ss}'", value);
                    case SqlDbType.Bit:
                        if (value == null || value == DBNull.Value)
                            return "0";
                        // A bool gives 1 or 0. A 16, 32 or 64-bit integer gives 1 only when equal
                        // to 1, so 2 gives 0. Any other type, such as the string "1", gives 0.
                        switch (Type.GetTypeCode(value.GetType()))
                        {
                            case TypeCode.Boolean:
                                return ((bool)value) ? "1" : "0";
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                            case TypeCode.Int64:
                                return Convert.ToInt64(value) == 1 ? "1" : "0";
                            default:
                                return "0";
                        }
                    case SqlDbType.BigInt:
                    case SqlDbType.Int:
                    case SqlDbType.SmallInt:
                    case SqlDbType.TinyInt:
                        return string.Format("{0}", value);
                    case SqlDbType.Decimal:
                    case SqlDbType.Float:
                    case SqlDbType.Money:
                    case SqlDbType.Real:
                    case SqlDbType.SmallMoney:
                        // double and decimal use the number format of Sys.StdCultureInfo, so the
                        // decimal separator does not follow the thread culture. Other numeric
                        // types use string.Format with the current culture.
                        switch (Type.GetTypeCode(value.GetType()))
                        {
                            case TypeCode.Double:
                                return ((double)value).ToString(Sys.StdCultureInfo.NumberFormat);
                            case TypeCode.Decimal:
                                return ((decimal)value).ToString(Sys.StdCultureInfo.NumberFormat);
                            default:
                                return string.Format("{0}", value);
                        }
                    case SqlDbType.Binary:
                        // Bytes become hex with no separators, so {0x01, 0xAB} gives 0x01AB. Types
                        // with no case, such as UniqueIdentifier, fall through to quoted text.
                        return "0x" + BitConverter.ToString((Byte[])value).Replace("-", "");
                }

                return "'" + string.Format("{0}", value).Replace("'", "''") + "'";
            }
            /// <summary>
            /// Chuyển một object có type thuộc kiểu .net sang string theo chuẩn SQL.
            /// </summary>
            /// <param name="type"></param>
            /// <param name="value"></param>
            /// <returns></returns>
            public static string ToStr(Type type, object value)
            {
                if (value == null || value == DBNull.Value)
                    return "NULL";

                // The switch uses the declared column type, not the runtime type of the value.
                // Byte and Single have no case and end as quoted text, for example 1.5 becomes
                // '1.5'.
                TypeCode typecode = Type.GetTypeCode(type);
                switch (typecode)
                {
                    case TypeCode.String:
                        return "N'" + string.Format("{0}", value).Replace("'", "''") + "'";
                    case TypeCode.DateTime:
                        // DateTime columns keep only the date, so any time of day is lost in the
                        // literal.
                        return string.Format("'{0:yyyyMMdd}'", value);
                    case TypeCode.Boolean:
                        if (value == null || value == DBNull.Value)
                            return "0";
                        return ((bool)value) ? "1" : "0";
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                        return string.Format("{0}", value);
                    case TypeCode.Double:
                        return ((double)value).ToString(Sys.StdCultureInfo.NumberFormat);
                    case TypeCode.Decimal:
                        return ((decimal)value).ToString(Sys.StdCultureInfo.NumberFormat);
                }

                // byte[] has TypeCode.Object, so it is checked after the switch.
                if (type == typeof(Byte[]))
                    return "0x" + BitConverter.ToString((Byte[])value).Replace("-", "");

                return "'" + string.Format("{0}", value).Replace("'", "''") + "'";
            }

            /// <summary>
            /// Chuyển đổi bảng dữ liệu thành một chuỗi DELETE theo chuẩn SQL.
            /// </summary>
            public static string GetDeleteStringCommand(DataTable tbl, string tablename, string keyfields)
            {
                var rs = "";
                // Returns an empty string when any argument is missing.
                if (tbl == null || string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(keyfields))
                    return rs;

                var filterfields = keyfields.Split(';');
                var sqls = tbl.Rows
                    .Cast<DataRow>()
                    .Select(a =>
                    {
                        // Each key name must be a column of tbl. For keys "Id;Line" a row gives
                        // "DELETE T WHERE Id = 1 AND Line = N'A';". Names are not bracketed.
                        var where = string.Join(" AND ", filterfields.Select(b =>
                        {
                            var col = tbl.Columns[b];
                            return string.Format("{0} = {1}", b, ToStr(col.DataType, a[col]));
                        }));
                        return string.Format("DELETE {0} WHERE {1};", tablename, where);
                    }).Distinct().ToArray();

                rs = string.Join("\n", sqls);

                return rs;
            }

            /// <summary>
            /// Chuyển đổi bảng dữ liệu thành một chuỗi INSERT theo chuẩn SQL. sử dụng dấu ";" nếu truyền vào các fields
            /// </summary>
            public static string GetInsertStringCommand(DataTable tbl, string tablename, string insertfields)
            {
                string rs = "";
                if (tbl == null || string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(insertfields))
                    return rs;

                // Listed names that tbl lacks are dropped, and the rest keep their listed order
                // for both the column list and each row's values.
                var valuefields = insertfields.Split(';').Where(a => tbl.Columns.Contains(a)).ToArray();
                var fields = string.Join(", ", valuefields);

                var sqls = tbl.Rows
                    .Cast<DataRow>()
                    .Select(a =>
                    {
                        var values = string.Join(", ", valuefields.Select(b =>
                        {
                            var col = tbl.Columns[b];
                            return string.Format("{0}", ToStr(col.DataType, a[col]));
                        }));

                        // For example "INSERT INTO T(Id, Name) VALUES (1, N'A');". Fully duplicate
                        // rows collapse to one statement.
                        return string.Format("INSERT INTO {0}({1}) VALUES ({2});", tablename, fields, values);
                    }).Distinct().ToArray();

                rs = string.Join("\n", sqls);

                return rs;
            }

            /// <summary>
            /// Chuyển đổi bảng dữ liệu thành một chuỗi UPDATE theo chuẩn SQL.
            /// </summary>
            public static string GetUpdateStringCommand(DataTable tbl, string tablename, string keyfields, string updatefields)
            {
                string rs = "";
                if (tbl == null || string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(keyfields))
                    return rs;

                var filterfields = keyfields.Split(';');
                // Key names are used unfiltered, while update names are limited to columns of tbl.
                var valuefields = updatefields.Split(';').Where(a => tbl.Columns.Contains(a)).ToArray();
                var sqls = tbl.Rows
                    .Cast<DataRow>()
                    .Select(a =>
                    {
                        var where = string.Join(" AND ", filterfields.Select(b =>
                        {
                            var col = tbl.Columns[b];
                            return string.Format("{0} = {1}", b, ToStr(col.DataType, a[col]));
                        }));

                        var values = string.Join(", ", valuefields.Select(b =>
                        {
                            var col = tbl.Columns[b];
                            return string.Format("{0} = {1}", b, ToStr(col.DataType, a[col]));
                        }));

                        // For example "UPDATE T SET Name = N'A' WHERE Id = 1;". Key columns listed
                        // in updatefields are also SET to their current row values.
                        return string.Format("UPDATE {0} SET {1} WHERE {2};", tablename, values, where);
                    }).Distinct().ToArray();
                rs = string.Join("\n", sqls);

                return rs;
            }
        }
    }
}
