/*
 * Builds and runs parameterized INSERT, UPDATE and DELETE statements for one DataRow against SQL
 * Server, choosing each parameter's SqlDbType from column types read out of
 * information_schema.columns. Each write method first calls GetSqlTableFieldList to load
 * name/datatype/length rows for the target table. It then matches the row's columns, or the key
 * list, against those rows, so a name the table lacks is left out of the statement. The finished
 * command goes to Sql.ExcuteNonQuery; a SqlException is logged through ErrorLog and the method
 * returns 0. SetNotNullValue fills empty values by type before an insert, and SqlString renders a
 * command as script text.
 */
using DalnoLio;
using SmErrorLib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace ZalsaNex
{
    /// <summary>
    /// All members are static and keep no state between calls, so every write re-reads the table's
    /// schema.
    /// </summary>
    public class ListFunc
    {
        /// <summary>
        /// Thực thi insert 1 row
        /// </summary>
        /// <param name="SqlTableName">Tên bảng</param>
        /// <param name="newRow">row mới cần insert</param>
        /// <param name="NonUpdateColumns">chuỗi tên cột cách nhau dấu ";" không được insert-để trống để đặt default</param>
        public static int inserRowInDataBase(string SqlTableName, DataRow newRow, string NonUpdateColumns)
        {
            int result = 1;

            try
            {
                string iColumn = string.Empty;
                string sqlW = "INSERT INTO " + SqlTableName + "(";
                string sqlW2 = string.Empty;
                string sqlV = string.Empty;
                // Names are compared exactly, with no trimming or case folding, so "A; B" skips
                // "A" and " B". With an empty argument the list is one empty string, which matches
                // no column.
                string[] Ses = NonUpdateColumns.Split(';');

                //Get Data Type
                DataTable TableFields = GetSqlTableFieldList(SqlTableName);
                SqlCommand cmd = new SqlCommand();

                /* Alter DBNull to NotNull */
                SetNotNullValue(ref newRow, TableFields);

                // SetNotNullValue has already run on newRow, so empty text and numeric values are
                // now "" or 0 and other empty types are DBNull. The schema rows are materialised
                // once here for the per-column lookups below.
                var tableRows = TableFields.Rows.Cast<DataRow>().ToArray();
                for (int i = 0; i < newRow.Table.Columns.Count; i++)
                {
                    iColumn = newRow.Table.Columns[i].ColumnName;
                    bool isSkip = false;

                    // Linear scan of the skip list that stops at the first match; a column is
                    // skipped if its name appears anywhere in the list.
                    for (int j = 0; isSkip == false && j < Ses.Count(); j++)
                    {
                        if (iColumn == Ses[j]) isSkip = true;
                    }

                    if (!isSkip)
                    {
                        // This lookup is case-sensitive, unlike FindColumnRows used by update and
                        // delete. A row column "id" against a table column "ID" finds nothing here
                        // and is left out of the insert.
                        var tableRow = tableRows.FirstOrDefault(x => x["name"].ToString() == iColumn);
                        if (tableRow != null)
                        {
                            switch (tableRow["datatype"].ToString().ToUpper())
                            {
                                // The continue here applies to the enclosing for loop, not the
                                // switch. An empty date column is therefore dropped from both the
                                // column list and the VALUES list, and the server applies the
                                // column's default or NULL. Only the date part is sent, so any
                                // time of day is cut off.
                                case "SMALLDATETIME":
                                    if ((newRow[iColumn] == DBNull.Value) || (newRow[iColumn] == null))
                                        continue;
                                    else
                                        cmd.Parameters.Add("@" + iColumn, SqlDbType.SmallDateTime).Value = ((DateTime)newRow[iColumn]).Date;
                                    break;
                                case "DATETIME":
                                    // A DBNull datetime is dropped from the statement in the same
                                    // way; otherwise the full value is sent. The (DateTime) cast
                                    // throws InvalidCastException for a non-date value, and the
                                    // catch below does not handle it.
                                    if ((newRow[iColumn] == DBNull.Value) || (newRow[iColumn] == null))
                                        continue;
                                    else
                                        cmd.Parameters.Add("@" + iColumn, SqlDbType.DateTime).Value = (DateTime)newRow[iColumn];
                                    break;
                                case "NUMERIC":
                                case "DECIMAL":
                                    // The value is passed unconverted. After SetNotNullValue, an
                                    // empty decimal has already become 0.
                                    cmd.Parameters.Add("@" + iColumn, SqlDbType.Decimal).Value = newRow[iColumn];
                                    break;
                                case "VARBINARY":
                                case "BINARY":
                                case "IMAGE":
                                    // Binary values keep their byte[] form, because the default
                                    // branch's ToString would turn an array into its type name.
                                    // GetSqlDBType("image") parses to SqlDbType.Image.
                                    cmd.Parameters.Add("@" + iColumn, GetSqlDBType(tableRow["datatype"].ToString())).Value = newRow[iColumn];
                                    break;
                                default:
                                    // Every other type is sent as text, for example "nvarchar"
                                    // becomes SqlDbType.NVarChar with value.ToString(). A DBNull
                                    // left here becomes "". Enum.Parse inside GetSqlDBType throws
                                    // ArgumentException for a type name with no SqlDbType member.
                                    cmd.Parameters.Add("@" + iColumn, GetSqlDBType(tableRow["datatype"].ToString())).Value = newRow[iColumn].ToString();
                                    break;
                            }

                            sqlW2 = sqlW2 + (string.IsNullOrEmpty(sqlW2) ? "[" : "],[") + iColumn;
                            sqlV = sqlV + (string.IsNullOrEmpty(sqlV) ? "" : ",") + "@" + iColumn;
                        }
                    }
                }

                sqlW += sqlW2;

                sqlW += "]) VALUES(";
                sqlW += sqlV;
                sqlW += ")";

                cmd.CommandText = sqlW;
                // The result is whatever Sql.ExcuteNonQuery returns.
                result = Sql.ExcuteNonQuery(cmd);

            }
            catch (SqlException sqlE)
            {
                // Only SqlException is caught. Cast and Enum.Parse exceptions reach the caller.
                result = 0;
                ErrorLog.CatchMessage(sqlE);
            }

            return result;
        }

        /// <summary>
        /// Thực thi insert 1 row-newRow:dòng mới cần insert
        /// </summary>
        /// <param name="SqlTableName">Tên bảng</param>
        /// <param name="newRow">data row insert</param>
        public static int inserRowInDataBase(string SqlTableName, DataRow newRow)
        {
            // An empty skip string gives a list holding only "", so every column the schema knows
            // is inserted.
            return inserRowInDataBase(SqlTableName, newRow, "");
        }

        /// <summary>
        /// Thực thi update một record trong table với key cho trước
        /// </summary>
        /// <param name="SqlTableName">Tên table hoặc câu lệnh join, phải có đầy đủ các trường được dùng trong tham số </param>
        /// <param name="SqlTableKey">Field key</param>
        /// <param name="OldRow">Giá trị key cần để update</param>
        /// <param name="EditRow">thông tin update (Tên Field và giá trị cần update)</param>
        /// <param name="NonUpdateColumns">Chuỗi tên các field không cần update, ngăn cách nhau bởi dấu chấm phẩy</param>
        public static int updateRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow, DataRow EditRow, string NonUpdateColumns)
        {
            // Same result rule as the insert: ExcuteNonQuery's return value on success, or 0 when
            // a SqlException is caught.
            int result = 1;
            try
            {
                string iColumn = string.Empty;
                string sqlW = "update " + SqlTableName + " set ";
                string sqlW2 = string.Empty;
                string[] Ses = NonUpdateColumns.Split(';');
                bool isSkip;

                //Get Data Type
                DataTable TableFields = GetSqlTableFieldList(SqlTableName);
                SqlCommand cmd = new SqlCommand();

                // Unlike the insert, SetNotNullValue is not applied here, so DBNull values reach
                // the parameter switch as they are.
                for (int i = 0; i < EditRow.Table.Columns.Count; i++)
                {
                    iColumn = EditRow.Table.Columns[i].ColumnName;
                    isSkip = false;

                    for (int j = 0; j < Ses.Count() && !isSkip; j++)
                    {
                        if (iColumn == Ses[j]) isSkip = true;
                    }

                    if (!isSkip)
                    {
                        //check column is exists
                        DataRow[] CheckCol = FindColumnRows(TableFields, iColumn);
                        // FindColumnRows ignores case, so "qty" matches "Qty". The SQL text uses
                        // the DataRow's spelling, and only the first schema match is read.
                        if (CheckCol.Count() > 0)
                        {
                            // For columns Name and Qty this builds "[Name]=@Name,[Qty]=@Qty". The
                            // parameter name reuses the column name.
                            sqlW2 = sqlW2 + (string.IsNullOrEmpty(sqlW2) ? "[" : ",[") + iColumn + "]=@" + iColumn;

                            switch (CheckCol[0]["datatype"].ToString().ToUpper())
                            {
                                case "SMALLDATETIME":
                                    // A smalldatetime value is sent as eight-character yyyyMMdd
                                    // text, and the server converts it. DBNull is kept, which sets
                                    // the column to NULL.
                                    cmd.Parameters.Add("@" + iColumn, SqlDbType.VarChar, 8).Value = (EditRow[iColumn] != DBNull.Value) ? string.Format("{0:yyyyMMdd}", EditRow[iColumn]) : (object)DBNull.Value;
                                    break;
                                case "DATETIME":
                                    // The value is passed as is; DBNull sets NULL.
                                    cmd.Parameters.Add("@" + iColumn, SqlDbType.DateTime, 8).Value = (EditRow[iColumn] != DBNull.Value) ? EditRow[iColumn] : (object)DBNull.Value;
                                    break;
                                case "NUMERIC":
                                case "DECIMAL":
                                    // Decimal and int values, including DBNull, are passed
                                    // unconverted.
                                    cmd.Parameters.Add("@" + iColumn, SqlDbType.Decimal).Value = EditRow[iColumn];
                                    break;
                                case "INT":
                                    cmd.Parameters.Add("@" + iColumn, SqlDbType.Int).Value = EditRow[iColumn];
                                    break;
                                default:
                                    // Other types go as text, so a DBNull in a text column is
                                    // written as "" rather than NULL, unlike the date branches
                                    // above.
                                    cmd.Parameters.Add("@" + iColumn, GetSqlDBType(CheckCol[0]["datatype"].ToString())).Value = EditRow[iColumn].ToString();
                                    break;
                            }
                        }
                    }
                }

                sqlW += sqlW2;
                // SqlTableKey may hold several names separated by ';'. For "Id;Line" the tail
                // becomes " where Id=@Idold and Line=@Lineold". The "old" suffix keeps key
                // parameters apart from SET parameters of the same column, so a key column can
                // itself be updated. Key names are not bracketed.
                string[] SqlTableKeyS = SqlTableKey.Split(';');
                sqlW += " where";

                //Get Key for table
                for (int i = 0; i < SqlTableKeyS.Count(); i++)
                {
                    // " and" goes before every key after the first.
                    if (i > 0)
                        sqlW += " and";

                    DataRow[] CheckCol = FindColumnRows(TableFields, SqlTableKeyS[i]);
                    if (CheckCol.Count() > 0)
                    {
                        sqlW = sqlW + " " + SqlTableKeyS[i] + "=@" + SqlTableKeyS[i] + "old";
                        switch (CheckCol[0]["datatype"].ToString().ToUpper())
                        {
                            case "SMALLDATETIME":
                                cmd.Parameters.Add("@" + SqlTableKeyS[i] + "old", SqlDbType.VarChar, 8).Value = (OldRow[SqlTableKeyS[i]] != DBNull.Value) ? String.Format("{0:yyyyMMdd}", OldRow[SqlTableKeyS[i]]) : (object)DBNull.Value;
                                break;
                            case "DATETIME":
                                cmd.Parameters.Add("@" + SqlTableKeyS[i] + "old", SqlDbType.DateTime, 8).Value = (OldRow[SqlTableKeyS[i]] != DBNull.Value) ? OldRow[SqlTableKeyS[i]] : (object)DBNull.Value;
                                break;
                            case "NUMERIC":
                            case "DECIMAL":
                                cmd.Parameters.Add("@" + SqlTableKeyS[i] + "old", SqlDbType.Decimal).Value = OldRow[SqlTableKeyS[i]];
                                break;
                            case "INT":
                                cmd.Parameters.Add("@" + SqlTableKeyS[i] + "old", SqlDbType.Int).Value = OldRow[SqlTableKeyS[i]];
                                break;
                            default:
                                // Unlike the SET default branch, key values here keep their
                                // original object form and are not turned into text.
                                cmd.Parameters.Add("@" + SqlTableKeyS[i] + "old", GetSqlDBType(CheckCol[0]["datatype"].ToString())).Value = OldRow[SqlTableKeyS[i]];
                                break;
                        }
                    }
                }

                cmd.CommandText = sqlW;

                result = Sql.ExcuteNonQuery(cmd);

            }
            catch (SqlException sqlE)
            {
                result = 0;
                ErrorLog.CatchMessage(sqlE);
            }
            return result;
        }

        /// <summary>
        /// Thực thi update một record trong table với key cho trước
        /// </summary>
        /// <param name="SqlTableName">Tên table hoặc câu lệnh join, phải có đầy đủ các trường được dùng trong tham số </param>
        /// <param name="SqlTableKey">Field key</param>
        /// <param name="OldRow">Giá trị key cần để update</param>
        /// <param name="editRow">thông tin update (Tên Field và giá trị cần update)</param>
        public static int updateRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow, DataRow editRow)
        {
            // With no exclusions, every EditRow column the schema knows is SET, including the key
            // columns, which get the value from EditRow.
            return updateRowInDatabaseByKey(SqlTableName, SqlTableKey, OldRow, editRow, "");
        }

        /// <summary>
        /// Thực thi delete một record trong table với key cho trước
        /// </summary>
        /// <param name="SqlTableName">Tên table</param>
        /// <param name="SqlTableKey">Field key</param>
        /// <param name="OldRow">Giá trị key cần để delete</param>
        public static int deleteRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow)
        {
            // Returns ExcuteNonQuery's value, or 0 after a logged SqlException.
            int result = 1;

            try
            {
                SqlCommand cmd = new SqlCommand();

                //Get Data Type
                DataTable TableFields = GetSqlTableFieldList(SqlTableName);
                string[] FieldKeys = SqlTableKey.Split(';');
                // For key list "Id;Line" this becomes "DELETE T WHERE Id=@Id and Line=@Line".
                // Parameters carry no suffix because no SET clause shares the command.
                string SqlStr = "DELETE " + SqlTableName + " WHERE";

                for (int i = 0; i < FieldKeys.Count(); i++)
                {
                    if (i > 0) SqlStr += " and";

                    DataRow[] CheckCol = FindColumnRows(TableFields, FieldKeys[i]);

                    if (CheckCol.Count() > 0)
                    {
                        SqlStr = SqlStr + " " + FieldKeys[i] + "=@" + FieldKeys[i];

                        switch (CheckCol[0]["datatype"].ToString().ToUpper())
                        {
                            case "SMALLDATETIME":
                                // A smalldatetime key is sent as Char(8) yyyyMMdd text, and DBNull
                                // passes through unchanged. There is no DATETIME case here, so
                                // datetime keys go through the default branch as ToString() text.
                                cmd.Parameters.Add("@" + FieldKeys[i], SqlDbType.Char, 8).Value = (OldRow[FieldKeys[i]] != DBNull.Value) ? string.Format("{0:yyyyMMdd}", OldRow[FieldKeys[i]]) : (object)OldRow[FieldKeys[i]];
                                break;
                            case "NUMERIC":
                            case "DECIMAL":
                                cmd.Parameters.Add("@" + FieldKeys[i], SqlDbType.Decimal).Value = OldRow[FieldKeys[i]];
                                break;
                            default:
                                // Other key types, int included, are sent as ToString() text under
                                // the type parsed from the schema name.
                                cmd.Parameters.Add("@" + FieldKeys[i], GetSqlDBType(CheckCol[0]["datatype"].ToString())).Value = OldRow[FieldKeys[i]].ToString();
                                break;
                        }
                    }
                }

                cmd.CommandText = SqlStr;
                result = Sql.ExcuteNonQuery(cmd);
            }
            catch (SqlException sqlE)
            {
                result = 0;
                ErrorLog.CatchMessage(sqlE);
            }

            return result;
        }

        /// <summary>
        /// Lấy cấu trúc table
        /// </summary>
        /// <param name="SqlTable">Tên table</param>
        public static DataTable GetSqlTableFieldList(String SqlTable)
        {
            // Returns one row per column with name, datatype and two sizes. length prefers the
            // character length and nlength the numeric precision, so nvarchar(50) gives 50 in both
            // and decimal(18,2) gives 18 in both. Only table_name is filtered, so same-named
            // tables in different schemas all contribute rows.
            String sqlStr = "select column_name as name, data_type as datatype, isnull(cast(character_maximum_length as int), cast(numeric_precision as int)) as length, isnull(cast(numeric_precision as int), cast(character_maximum_length as int)) as nlength from information_schema.columns " +
                " where table_name = @tablename";

            SqlCommand cmd = new SqlCommand(sqlStr);

            // Brackets are removed and spaces trimmed, so "[Orders]" matches the table_name value
            // "Orders".
            SqlTable = SqlTable.Replace("[", "").Replace("]", "");
            cmd.Parameters.Add("@tableName", SqlDbType.VarChar).Value = SqlTable.Trim();

            // On a SqlException this empty DataTable is returned. Callers then find no schema rows
            // and leave every column out of their statement.
            DataTable Table = new DataTable();
            try
            {
                Table = Sql.ExcuteReader(cmd).Tables[0];

            }
            catch (SqlException sqlE)
            {
                ErrorLog.CatchMessage(sqlE);
            }

            return Table;
        }

        /// <summary>
        /// Lấy kiểu dữ liệu trong sql
        /// </summary>
        /// <param name="StringSqlType">Tên kiểu dữ liệu trong sql dạng string</param>
        public static SqlDbType GetSqlDBType(string StringSqlType)
        {
            string TypeColumn;
            // SqlDbType has no Numeric member, so "numeric" is mapped to decimal first. Other
            // names are parsed ignoring case, for example "nvarchar" to NVarChar and "datetime2"
            // to DateTime2. Names with no member, such as "sysname", make Enum.Parse throw
            // ArgumentException.
            switch (StringSqlType)
            {
                case "numeric":
                    TypeColumn = "decimal";
                    break;
                default:
                    TypeColumn = StringSqlType;
                    break;
            }

            SqlDbType SqlType = (SqlDbType)System.Enum.Parse(typeof(SqlDbType), TypeColumn, true);

            return SqlType;
        }

        /// <summary>
        /// Lấy identity vừa insert vào
        /// </summary>
        /// <param name="SqlTableName">Tên table</param>
        public static int GetValueIdentityCurrent(string SqlTableName)
        {
            int identityValue;
            // IDENT_CURRENT gives the last identity value generated for the named table in any
            // session or scope, so inserts by other connections can change it.
            String sqlStr = "select IDENT_CURRENT(@TableName) as id";

            SqlCommand cmd = new SqlCommand(sqlStr);
            cmd.Parameters.Add("@TableName", SqlDbType.VarChar).Value = SqlTableName;

            DataTable dtCurrentid = new DataTable();
            try
            {
                dtCurrentid = Sql.ExcuteReader(cmd).Tables[0];

            }
            catch (SqlException sqlE)
            {
                ErrorLog.CatchMessage(sqlE);
            }

            // The value is read as text and parsed as Int32, which throws when the text is not an
            // integer within int range.
            identityValue = Int32.Parse(dtCurrentid.Rows[0]["id"].ToString());

            return identityValue;
        }

        /// <summary>
        /// Lấy chiều dài trường trong sql server
        /// </summary>
        /// <param name="TableFields">Cấu trúc Table</param>
        /// <param name="ColumnName">Tên cột</param>
        public static int GetLengthColumn(DataTable TableFields, string ColumnName)
        {
            DataRow[] CheckCol = FindColumnRows(TableFields, ColumnName);
            int FieldLength = 0;

            // Returns 0 when the column is not in the schema rows.
            if (CheckCol.Length == 0)
                return FieldLength;

            // The comparison is case-sensitive on the schema's type name. numeric, decimal and
            // nvarchar read nlength, and every other type reads length.
            switch (CheckCol[0]["datatype"].ToString())
            {
                case "numeric":
                case "decimal":
                case "nvarchar":
                    FieldLength = Int32.Parse(CheckCol[0]["nlength"].ToString());
                    break;
                default:
                    FieldLength = Int32.Parse(CheckCol[0]["length"].ToString());
                    break;
            }

            return FieldLength;
        }

        /// <summary>
        /// Matching is ordinal and ignores case. All matches are returned, since one name can
        /// appear once per schema holding a same-named table.
        /// </summary>
        private static DataRow[] FindColumnRows(DataTable TableFields, string ColumnName)
        {
            return TableFields.Rows.Cast<DataRow>()
                .Where(x => string.Equals(x["name"].ToString(), ColumnName, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }

        /// <summary>
        /// Convert NULL to Not NULL
        /// </summary>
        /// <param name="drAlter">DataRow to alter</param>
        /// <param name="ColumnInfo">Type column of DataRow</param>
        public static void SetNotNullValue(ref DataRow drAlter, DataTable ColumnInfo)
        {
            // A value counts as empty when its ToString() is empty, which covers DBNull and "".
            // Text types then get "", numeric and binary types get 0, and other types such as
            // dates get DBNull.
            string iField;
            string dataType1 = "char;nchar;varchar;nvarchar;text;ntext;sysname";
            string dataType2 = "tinyint;smallint;int;real;money;float;bit;decimal;numeric;smallmoney;bigint;varbinary;binary";

            try
            {
                for (int i = 0; i < drAlter.Table.Columns.Count; i++)
                {
                    if (string.IsNullOrEmpty(drAlter[i].ToString()))
                    {
                        //Get colum name
                        iField = drAlter.Table.Columns[i].ColumnName;

                        // The schema name is trimmed but compared with case, so the row column
                        // must match its spelling exactly.
                        var matches = ColumnInfo.AsEnumerable()
                            .Where(p => p["name"].ToString().Trim() == iField)
                            .Select(lst => lst.Field<string>("datatype"));

                        // Columns unknown to the schema are left unchanged.
                        if (matches.Count() <= 0) continue;

                        string sqlType = matches.First();

                        if (dataType1.Split(';').Contains(sqlType)) drAlter[i] = "";
                        else if (dataType2.Split(';').Contains(sqlType)) drAlter[i] = 0;
                        else drAlter[i] = DBNull.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example a DataColumn rejecting the assigned value, is logged
                // and ends the loop, so later columns stay unchanged.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Renders a command as script text: one DECLARE/SET pair per parameter, then the command
        /// text. A stored procedure gets an exec line instead. Parameter types without a case
        /// below, such as Image or VarBinary, get no DECLARE line.
        /// </summary>
        public static string SqlString(SqlCommand cmd)
        {
            StringBuilder sb = new StringBuilder();
            string sp = "";

            foreach (SqlParameter p in cmd.Parameters)
            {
                // For stored procedures each parameter adds "@p=@p", so the exec line passes the
                // declared variables by name.
                if (cmd.CommandType == CommandType.StoredProcedure) sp += (sp != "" ? "," : "") + string.Format("{0}={0}", p.ParameterName);

                switch (p.SqlDbType)
                {
                    case SqlDbType.Char:
                    case SqlDbType.NChar:
                    case SqlDbType.NVarChar:
                    case SqlDbType.VarChar:
                        // A positive Size gives a declaration such as VarChar(8); otherwise no
                        // length is written.
                        if (p.Size > 0)
                            sb.AppendFormat("DECLARE {0} AS {1}({2})", p.ParameterName, p.SqlDbType, p.Size);
                        else
                            sb.AppendFormat("DECLARE {0} AS {1}", p.ParameterName, p.SqlDbType);
                        sb.AppendLine();
                        // Single quotes are doubled, so it's becomes 'it''s'.
                        sb.AppendFormat("SET {0} = '{1}'", p.ParameterName, p.Value.ToString().Replace("'", "''"));
                        sb.AppendLine();
                        break;
                    case SqlDbType.SmallDateTime:
                        sb.AppendFormat("DECLARE {0} AS SmallDateTime", p.ParameterName);
                        sb.AppendLine();
                        if (p.Value == null || p.Value == DBNull.Value)
                            sb.AppendFormat("SET {0} = NULL", p.ParameterName);
                        else
                            sb.AppendFormat("SET {0} = '{1:yyyyMMdd}'", p.ParameterName, p.Value);
                        sb.AppendLine();
                        break;
                    case SqlDbType.DateTime:
                        sb.AppendFormat("DECLARE {0} AS DATETIME", p.ParameterName);
                        sb.AppendLine();
                        // DateTime.MinValue, the default value, is written as NULL as well as null
                        // and DBNull.
                        if (p.Value == null || p.Value == DBNull.Value || (DateTime)p.Value == default(DateTime))
                            sb.AppendFormat("SET {0} = NULL", p.ParameterName, p.Value);
                        else
                            sb.AppendFormat("SET {0} = '{1:yyyyMMdd HH:mm:ss}'", p.ParameterName, p.Value);
                        sb.AppendLine();
                        break;
                    case SqlDbType.Bit:
                        sb.AppendFormat("DECLARE {0} AS bit", p.ParameterName);
                        sb.AppendLine();
                        // Only a value whose text is "true" in any case becomes 1; everything else
                        // becomes 0.
                        sb.AppendFormat("SET {0} = {1}", p.ParameterName, p.Value.ToString().ToUpper() == "TRUE" ? 1 : 0);
                        sb.AppendLine();
                        break;
                    case SqlDbType.BigInt:
                    case SqlDbType.Float:
                    case SqlDbType.Int:
                    case SqlDbType.Money:
                    case SqlDbType.Real:
                    case SqlDbType.SmallInt:
                    case SqlDbType.SmallMoney:
                    case SqlDbType.TinyInt:
                        sb.AppendFormat("DECLARE {0} AS {1}", p.ParameterName, p.SqlDbType);
                        sb.AppendLine();
                        // Numbers are written with their default ToString(), so the current
                        // culture's number format appears in the script.
                        sb.AppendFormat("SET {0} = {1}", p.ParameterName, p.Value);
                        sb.AppendLine();
                        break;
                    case SqlDbType.Decimal:
                        sb.AppendFormat("DECLARE {0} AS {1}", p.ParameterName, "decimal");
                        sb.AppendLine();
                        sb.AppendFormat("SET {0} = {1}", p.ParameterName, p.Value);
                        sb.AppendLine();
                        break;
                    case SqlDbType.Binary:
                        // A Binary parameter is declared as image.
                        sb.AppendFormat("DECLARE {0} AS {1}", p.ParameterName, "image");
                        sb.AppendLine();
                        sb.AppendFormat("SET {0} = {1}", p.ParameterName, p.Value);
                        sb.AppendLine();
                        break;
                };
            }

            sb.AppendLine("");
            if (cmd.CommandType == CommandType.StoredProcedure)
                sb.AppendLine("exec " + cmd.CommandText + " " + sp);
            else
                sb.AppendLine(cmd.CommandText);

            return sb.ToString();
        }
    }
}
