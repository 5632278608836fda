using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SysLib;

namespace LordeVik
{
    public class ListFunc
    {
        public ListFunc()
        {
        }

        /// <summary>
        /// Ingresa un registro en la base de datos
        /// </summary>
        /// <param name="SqlTableName">Tabla de la base de datos</param>
        /// <param name="newRow">Fila con los valores a guardar</param>
        /// <param name="SysObj">Objeto SysObject</param>
        /// <param name="NonUpdateColumns">Columnas donde no se colocara los valores (columnas autonumericas o con datos calculados)</param>
        /// <returns>True (1) si no hubo error / False (0) si hubo error.</returns>
        public static int inserRowInDataBase(string SqlTableName, DataRow newRow, SysObject SysObj, string NonUpdateColumns)
        {
            int Result = 1;
            try
            {
                string FieldName = string.Empty;
                // Brackets in the table name are doubled so that the name stays one quoted
                // identifier. For example, "Ven]tas" becomes [Ven]]tas].
                string sql = @"INSERT INTO [" + SqlTableName.Replace("]", "]]") + @"](";
                string Fields = string.Empty;
                string Parameter = string.Empty;
                bool Found = false;
                // An empty NonUpdateColumns splits into a single empty entry. Since no column has
                // an empty name, every column is then eligible for the insert.
                string[] NoUpdCols = NonUpdateColumns.Split(';');
                DataTable Tb = GetSqlTableFieldList(SysObj, SqlTableName);
                SqlCommand cmd = new SqlCommand();

                // Defaults are filled in before any parameter is built, so the values bound below
                // are the ones that have already been adjusted.
                SetNotNullValue(ref newRow, Tb);

                DataRow[] RowCollFields = Tb.AsEnumerable().Cast<DataRow>().ToArray();
                // Only columns of the in-memory row that also appear in the table's metadata
                // become part of the INSERT. Any other columns of the row are silently left out.
                for (int i = 0; i <= (((DataRow)newRow).Table.Columns.Count - 1); i++)
                {
                    FieldName = ((DataRow)newRow).Table.Columns[i].ColumnName;
                    Found = false;
                    for (int x = 0; (!Found && x < NoUpdCols.Count<string>()); x++)
                        if (FieldName == NoUpdCols[x]) { Found = true; }
                    if (!Found)
                    {
                        DataRow RowFilter = RowCollFields.FirstOrDefault(X => X.Field<string>("name") == FieldName);
                        if (RowFilter != null)
                        {
                            string _type = RowFilter["stype"].ToString().ToUpper();
                            if (_type != null)
                            {
                                if (_type == "xx_sm_date")
                                {
                                    // A date column with no value is skipped entirely, which
                                    // leaves the value to the column's database default.
                                    if (newRow[FieldName] == DBNull.Value || newRow[FieldName] == null)
                                        continue;
                                    cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), SqlDbType.SmallDateTime)).Value = ((DateTime)newRow[FieldName]);
                                }
                                else if (_type == "xx_sm_decimal" || _type == "xx_sm_numeric")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), SqlDbType.Decimal)).Value = newRow[FieldName];
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), GetSqlDBType(RowFilter["stype"].ToString()))).Value = (newRow[FieldName].ToString());
                                }
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), GetSqlDBType(RowFilter["stype"].ToString()))).Value = (newRow[FieldName].ToString());
                            }
                            // The column list and the parameter list are built in the same order,
                            // so the VALUES position matches its column. A comma goes in front of
                            // every item except the first.
                            Fields = Fields + (Fields.Count<char>() > 0 ? ", " : "") + "[" + FieldName + "]";
                            Parameter = Parameter + (Parameter.Count<char>() > 0 ? ", " : "") + "@" + FieldName;
                        }
                    }
                }
                sql = sql + Fields;
                sql = sql + @") VALUES (";
                sql = sql + Parameter;
                sql = sql + @")";
                // If no column qualified, the text ends up as "INSERT INTO [T]() VALUES ()". SQL
                // Server rejects that.
                cmd.CommandText = sql;
                Result = SysObj.ExecSqlCommand(cmd);
            }
            catch (SqlException Ex)
            {
                Result = 0;
                SmErrorLib.ErrorInformation _errSql = new SmErrorLib.ErrorInformation(Ex);
            }
            return Result;
        }

        /// <summary>
        /// Ingresa un registro usando no mas la base de datos, tabla y la datatable en memoria
        /// </summary>
        /// <param name="SqlTableName">Tabla de la base de datos</param>
        /// <param name="newRow">Fila con los valores a guardar</param>
        /// <param name="SysObj">Objeto SysObject</param>
        /// <returns></returns>
        public static int inserRowInDataBase(string SqlTableName, DataRow newRow, SysObject SysObj)
        {
            return inserRowInDataBase(SqlTableName, newRow, SysObj, "");
        }

        /// <summary>
        /// Actualiza un registro en la base de datos en base a un campo llave y sus valores.
        /// </summary>
        /// <param name="SqlTableName">Tabla de la base de datos</param>
        /// <param name="SqlTableKey">Nombre del campo llave a ser usado para buscar el registro a actualizar (Ejemplo: "Codigo" o con multiples campos "Codigo;Fecha")</param>
        /// <param name="OldRow">Fila con los valores originales antes de que se hagan cambios</param>
        /// <param name="EditRow">Fila con los valores nuevos o actualizados</param>
        /// <param name="SysObj">Objeto SysObject</param>
        /// <param name="NonUpdateColumns">Columnas donde no se colocara los valores (columnas autonumericas o con datos calculados)</param>
        /// <returns>True (1) si no hubo error / False (0) si hubo error.</returns>
        public static int updateRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow, DataRow EditRow, SysObject SysObj, string NonUpdateColumns)
        {
            int Result = 1;
            try
            {
                string FieldName = string.Empty;
                string sql = @"UPDATE [" + SqlTableName.Replace("]", "]]") + @"] Set ";
                string Parameter = string.Empty;
                string NoUpdCols = NonUpdateColumns;
                // As with the insert, an empty string here excludes no column.
                string[] UpdCols = NoUpdCols.Split(';');
                bool Found = false;
                DataTable Tb = GetSqlTableFieldList(SysObj, SqlTableName);
                SqlCommand cmd = new SqlCommand();

                for (int i = 0; i <= (((DataRow)EditRow).Table.Columns.Count - 1); i++)
                {
                    FieldName = ((DataRow)EditRow).Table.Columns[i].ColumnName;
                    Found = false;
                    for (int x = 0; (!Found && x < UpdCols.Count<string>()); x++)
                        if (FieldName == UpdCols[x]) { Found = true; }
                    if (!Found)
                    {
                        // Obtenemos los datos desde la base de datos.
                        DataRow[] Row = Tb.Select("name = '" + FieldName + "'");
                        if (Row.Count<DataRow>() > 0)
                        {
                            // Each SET item takes the form "[Col] = @Col", separated by commas.
                            Parameter = Parameter + (Parameter.Count<char>() > 0 ? ", " : "") + "[" + FieldName + "] = ";
                            string _type = Row[0]["stype"].ToString().ToUpper();
                            if (_type != null)
                            {
                                if (_type == "xx_sm_date")
                                {
                                    if (EditRow[FieldName] != DBNull.Value)
                                        cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), SqlDbType.VarChar, 8)).Value = "^" + EditRow[FieldName];
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), SqlDbType.VarChar, 8)).Value = DBNull.Value;
                                }
                                else if (_type == "xx_sm_datetime")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), SqlDbType.DateTime, 8)).Value = (EditRow[FieldName] == DBNull.Value ? DBNull.Value : EditRow[FieldName]);
                                }
                                else if (_type == "xx_sm_decimal" || _type == "xx_sm_numeric")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), SqlDbType.Decimal)).Value = EditRow[FieldName];
                                }
                                else if (_type == "VARBINARY" || _type == "BINARY" || _type == "IMAGE")
                                {
                                    // _type is upper-cased above; the bytes (or DBNull) go as they are.
                                    cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), GetSqlDBType(Row[0]["stype"].ToString()))).Value = EditRow[FieldName];
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), GetSqlDBType(Row[0]["stype"].ToString()))).Value = (EditRow[FieldName].ToString());
                                }
                            }
                            else { cmd.Parameters.Add(new SqlParameter("@" + FieldName.ToString(), GetSqlDBType(Row[0]["stype"].ToString()))).Value = (EditRow[FieldName].ToString()); }
                            Parameter = Parameter + "@" + FieldName + " ";
                        }
                    }
                }
                sql = sql + Parameter;
                // SqlTableKey may hold several key columns separated by ';'. Each one adds an
                // equality test, and the tests are joined with AND.
                string[] KeySet = SqlTableKey.Split(';');
                sql = sql + " WHERE ";
                for (int i = 0; i < KeySet.Count<string>(); i++)
                {
                    if (i > 0) { sql = sql + " AND "; }
                    DataRow[] Row = Tb.Select("name = '" + KeySet[i] + "'");
                    if (Row.Count<DataRow>() > 0)
                    {
                        // Key parameters carry an "_Old" suffix so they do not collide with the
                        // SET parameter for the same column. This lets a key column be updated
                        // while the row is still found by its original value.
                        sql = sql + "[" + KeySet[i] + "] " + "= @" + KeySet[i] + "_Old";
                        string _type = Row[0]["stype"].ToString().ToUpper();
                        if (_type != null)
                        {
                            if (_type == "xx_sm_date")
                            {
                                // The WHERE values come from OldRow, not EditRow, so the row is
                                // located as it was before the edit.
                                if (OldRow[KeySet[i]] != DBNull.Value)
                                    cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString() + "_Old", SqlDbType.VarChar, 8)).Value = "^" + OldRow[KeySet[i]];
                                else
                                    cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString() + "_Old", SqlDbType.VarChar, 8)).Value = DBNull.Value;
                            }
                            else if (_type == "xx_sm_datetime")
                            {
                                cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString() + "_Old", SqlDbType.DateTime, 8)).Value = (OldRow[KeySet[i]] == DBNull.Value ? DBNull.Value : OldRow[KeySet[i]]);
                            }
                            else if (_type == "xx_sm_decimal" || _type == "xx_sm_numeric")
                            {
                                cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString() + "_Old", SqlDbType.Decimal)).Value = OldRow[KeySet[i]];
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString() + "_Old", GetSqlDBType(Row[0]["stype"].ToString()))).Value = (OldRow[KeySet[i]]);
                            }
                        }
                        else { cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString() + "_Old", GetSqlDBType(Row[0]["stype"].ToString()))).Value = (OldRow[KeySet[i]]); }
                    }
                }

                cmd.CommandText = sql;
                // The command built above runs the UPDATE. Its result is what gets returned.
                Result = SysObj.ExecSqlCommand(cmd);
            }
            catch (SqlException Ex)
            {
                Result = 0;
                SmErrorLib.ErrorInformation _errSql = new SmErrorLib.ErrorInformation(Ex);
            }
            return Result;
        }

        /// <summary>
        /// Actualiza un registro en la base de datos en base a un campo llave y sus valores, pero no requiere los parámetros para NonUpdateColumns
        /// </summary>
        /// <param name="SqlTableName">Tabla de la base de datos</param>
        /// <param name="SqlTableKey">Nombre del campo llave a ser usado para buscar el registro a actualizar (Ejemplo: "Codigo" o con multiples campos "Codigo;Fecha")</param>
        /// <param name="OldRow">Fila con los valores originales antes de que se hagan cambios</param>
        /// <param name="EditRow">Fila con los valores nuevos o actualizados</param>
        /// <param name="SysObj">Objeto SysObject</param>
        /// <returns>True (1) si no hubo error / False (0) si hubo error.</returns>
        public static int updateRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow, DataRow editRow, SysObject SysObj)
        {
            return updateRowInDatabaseByKey(SqlTableName, SqlTableKey, OldRow, editRow, SysObj, "");
        }

        /// <summary>
        /// Elimina un registro en base a su llave primaria asociada.
        /// </summary>
        /// <param name="SqlTableName">Tabla de la base de datos</param>
        /// <param name="SqlTableKey">Nombre del campo llave a ser usado para buscar el registro a eliminar (Ejemplo: "Codigo" o con multiples campos "Codigo;Fecha")</param>
        /// <param name="OldRow">Fila con los valores originales antes de que se eliminen</param>
        /// <param name="SysObj">Objeto SysObject</param>
        /// <returns>True (1) si no hubo error / False (0) si hubo error.</returns>
        public static int deleteRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow, SysObject SysObj)
        {
            int Result = 1;
            try
            {
                SqlCommand cmd = new SqlCommand();
                DataTable Tb = GetSqlTableFieldList(SysObj, SqlTableName);
                string[] KeySet = SqlTableKey.Split(';');
                // The key columns go into the WHERE clause joined with AND. The values come from
                // OldRow, so the row removed is the one as it was originally read.
                string sql = @"delete from [" + SqlTableName.Replace("]", "]]") + @"] WHERE ";
                for (int i = 0; i < KeySet.Count<string>(); i++)
                {
                    if (i > 0) { sql = sql + " AND "; }
                    DataRow[] Row = Tb.Select("name = '" + KeySet[i] + "'");
                    if (Row.Count<DataRow>() > 0)
                    {
                        // Key parameters here have no suffix, because a DELETE has no SET list
                        // they could clash with.
                        sql = sql + "[" + KeySet[i] + "] " + "= @" + KeySet[i] + "";
                        string _type = Row[0]["stype"].ToString().ToUpper();
                        if (_type != null)
                        {
                            switch (_type)
                            {
                                case "xx_sm_date":
                                    // A null key value is passed through unchanged. Any other
                                    // value gets the prefix and is sent as Char(8).
                                    cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString(), SqlDbType.Char, 8)).Value = OldRow[KeySet[i]] == DBNull.Value ? OldRow[KeySet[i]] : "^" + OldRow[KeySet[i]];
                                    break;
                                case "xx_sm_decimal":
                                case "xx_sm_numeric":
                                    cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString(), SqlDbType.Decimal)).Value = (OldRow[KeySet[i]]);
                                    break;
                                default:
                                    cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString(), GetSqlDBType(Row[0]["stype"].ToString()))).Value = (OldRow[KeySet[i]].ToString());
                                    break;
                            }
                        }
                        else { cmd.Parameters.Add(new SqlParameter("@" + KeySet[i].ToString(), GetSqlDBType(Row[0]["stype"].ToString()))).Value = (OldRow[KeySet[i]].ToString()); }
                    }
                }
                cmd.CommandText = sql;
                Result = SysObj.ExecSqlCommand(cmd);
            }
            catch (SqlException Ex)
            {
                Result = 0;
                SmErrorLib.ErrorInformation _errSql = new SmErrorLib.ErrorInformation(Ex);
            }
            return Result;
        }

        /// <summary>
        /// Obtener la lista de un campo detallado de una tabla en particular.
        /// </summary>
        /// <param name="SysObj">Objeto de tipo SysObject</param>
        /// <param name="SqlTable">Tabla SQL</param>
        /// <returns>DataTable con información del campo</returns>
        public static DataTable GetSqlTableFieldList(SysObject SysObj, string SqlTable)
        {
            // The query reads column metadata from the legacy catalog views: type name, byte
            // length, precision, scale and nullability. The extended property value comes back as
            // a caption.
            string tSQL =
@"SELECT
  syscolumns.id 
, sysobjects.name AS TableName
, syscolumns.xtype
, st.name AS stype
, syscolumns.name AS name
, syscolumns.length
, syscolumns.prec
, syscolumns.scale
, syscolumns.isnullable
, st.name AS datatype
, sys.extended_properties.value AS CaptionField
FROM syscolumns
INNER JOIN sysobjects ON sysobjects.id = syscolumns.id
  JOIN systypes AS st 
    ON syscolumns.xusertype = st.xusertype 
     LEFT OUTER JOIN sys.extended_properties 
    ON sys.extended_properties.major_id = syscolumns.id 
   AND sys.extended_properties.minor_id = syscolumns.colid 
WHERE sysobjects.name = @TABLENAME
AND syscolumns.name <> 'XLAB'
";
            SqlCommand cmd = new SqlCommand(tSQL);
            // The name is compared with sysobjects.name, which holds it unquoted, so any brackets
            // are removed first. For example, "[Ventas]" becomes "Ventas".
            SqlTable = SqlTable.Replace("[", "").Replace("]", "");
            cmd.Parameters.Add(new SqlParameter("@TABLENAME", SqlDbType.VarChar)).Value = SqlTable.Trim();
            DataTable Tb = new DataTable();
            try
            {
                // If the query raises a SqlException, the error is recorded and an empty DataTable
                // is returned. Callers then find no matching columns.
                Tb = SysObj.ReturnDataSet(cmd).Tables[0];
            }
            catch (SqlException Ex)
            {
                SmErrorLib.ErrorInformation _errSql = new SmErrorLib.ErrorInformation(Ex);
            }
            return Tb;
        }

        /// <summary>
        /// Obtener el tipo de dato de SQL correspondiente a un SqlDbType.
        /// (Ejemplo: Si pasamos el tipo "varchar" nos dará SqlDbType.VarChar).
        /// </summary>
        /// <param name="StringSqlType">Tipo de datos SQL</param>
        /// <returns>El tipo de dato SQL correspondiente</returns>
        public static SqlDbType GetSqlDBType(string StringSqlType)
        {
            string SqlType;
            switch (StringSqlType)
            {
                // SqlDbType has no Numeric member, so "numeric" is mapped to Decimal, which has
                // the same storage.
                case ("numeric"):
                    SqlType = "decimal";
                    break;
                default:
                    SqlType = StringSqlType;
                    break;
            }
            // The parse ignores case, so "varchar" and "VarChar" both work. A type name that has
            // no SqlDbType member makes Enum.Parse throw ArgumentException.
            SqlDbType _type = (SqlDbType)Enum.Parse(typeof(SqlDbType), SqlType, true);
            return _type;
        }

        /// <summary>
        /// Obtener el valor de último registro autonumérico actual de la tabla indicada.
        /// </summary>
        /// <param name="SqlTableName">Tabla donde se quiere obtener el valor autonumérico actual</param>
        /// <param name="SysObj">Objeto SysObject</param>
        /// <returns>Valor int del ultimo valor guardado en el autonumerico</returns>
        public static int GetValueIdentityCurrent(string SqlTableName, SysObject SysObj)
        {
            int Result;
            // IDENT_CURRENT returns the last identity value generated for the table in any session
            // or scope. It is not limited to this connection's own inserts.
            string tSQL = @"SELECT IDENT_CURRENT(@TABLENAME)";
            SqlCommand cmd = new SqlCommand(tSQL);
            cmd.Parameters.Add(new SqlParameter("@TABLENAME", SqlDbType.VarChar)).Value = SqlTableName;
            DataTable Tb = new DataTable();
            try
            {
                Tb = SysObj.ReturnDataSet(cmd).Tables[0];
            }
            catch (SqlException Ex)
            {
                SmErrorLib.ErrorInformation _errSql = new SmErrorLib.ErrorInformation(Ex);
            }

            Result = Convert.ToInt32(Tb.Rows[0][""].ToString());
            return Result;
        }

        /// <summary>
        /// Obtiene el largo de una columna en particular.
        /// </summary>
        /// <param name="TableFields">Tabla con los campos detallados</param>
        /// <param name="ColumnName">Campo a obtener su largo</param>
        /// <returns>El largo de la columna indicada -1 si es tipo MAX</returns>
        public static int GetLengthColumn(DataTable TableFields, string ColumnName)
        {
            // The name is placed inside a DataTable filter expression. A name containing a quote
            // would break the filter.
            DataRow[] rows = TableFields.Select("name = '" + ColumnName + "'");
            int Length = 0;
            // An unknown column yields 0, not an exception.
            if (rows.Length == 0) { return Length; }
            else
            {
                switch (rows[0]["stype"].ToString())
                {
                    // For numeric types the precision, meaning the total number of digits, is
                    // returned instead of the storage size. For example, decimal(18,2) gives 18.
                    case ("numeric"):
                    case ("decimal"):
                    case ("float"):
                        Length = Convert.ToInt32(rows[0]["prec"].ToString());
                        break;
                    default:
                        // Other types return syscolumns.length, which is in bytes. For example,
                        // nvarchar(50) gives 100 and varchar(50) gives 50.
                        Length = Convert.ToInt32(rows[0]["length"].ToString());
                        break;
                }
                return Length;
            }
        }

        /// <summary>
        /// Colocar el valor por defecto en caso de que el campo a guardar no tenga valor determinado
        /// </summary>
        /// <param name="drAlter">Fila con los valores a modificar</param>
        /// <param name="ColumnInfo">Tabla con la informacion de la estructura de las columnas de la tabla</param>
        public static void SetNotNullValue(ref DataRow drAlter, DataTable ColumnInfo)
        {
            // Both lists end with ';', so their Split results also contain an empty entry.
            string NonSettableFields = "FCREACION;HRCREACION;USRCREACION;FMODIFICA;HRMODIFICA;USRMODIFICA;";
            string DefaultSettableFields = "CODIGO;MARCA;ESTADO;";
            string FieldName;
            try
            {
                for (int i = 0; i <= (drAlter.Table.Columns.Count - 1); i++)
                {
                    // A DBNull value and an empty string are both treated as "no value", because
                    // DBNull.ToString() returns an empty string.
                    if (string.IsNullOrEmpty(drAlter[i].ToString()))
                    {
                        string ColName = drAlter.Table.Columns[i].ColumnName;
                        IEnumerable<string> query = from row in ColumnInfo.AsEnumerable() where row["name"].ToString().Trim() == ColName select row.Field<string>("stype");
                        if (query.Count() > 0)
                        {
                            FieldName = query.First();
                            // These fields are set to an empty string. Everything not listed in
                            // either set becomes DBNull.
                            if (NonSettableFields.Split(';').Contains(FieldName)) { drAlter[i] = ""; }
                            else
                            {
                                if (DefaultSettableFields.Split(';').Contains(FieldName))  /*Campo con valor por defecto 0*/
                                    drAlter[i] = 0;
                                else //Null
                                    drAlter[i] = DBNull.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the filling partway through. Columns already processed keep
                // their new values.
                SmErrorLib.ErrorInformation _err = new SmErrorLib.ErrorInformation(ex);
            }
        }

        /// <summary>
        /// Convierte la llamada SQL en un texto devolviendo el SQL a como debería ejecutarse manualmente.
        /// </summary>
        /// <param name="cmd">CommandSql a procesar el texto</param>
        /// <returns>El texto del comando Sql con su formato correcto</returns>
        public static string SqlString(SqlCommand cmd)
        {
            // This builds a script that can be pasted into a query window. Each parameter becomes
            // a DECLARE/SET pair, followed by the command text.
            StringBuilder cmdText = new StringBuilder();
            string Variables = "";
            foreach (SqlParameter item in cmd.Parameters)
            {
                if (cmd.CommandType == CommandType.StoredProcedure)
                {
                    // For stored procedures the parameter names are also collected,
                    // comma-separated, for the EXEC line.
                    Variables += (Variables == "" ? "" : ",") + "@" + item.ParameterName;
                }
                switch (item.SqlDbType)
                {
                    case SqlDbType.NVarChar:
                    case SqlDbType.VarChar:
                    case SqlDbType.Char:
                    case SqlDbType.NChar:
                        // A character type with no Size is declared without a length. In T-SQL
                        // that means a length of 1, so a longer value would be truncated in the
                        // script.
                        if (item.Size > 0)
                            cmdText.AppendFormat("DECLARE @{0} {1}({2});", item.ParameterName, item.SqlDbType, item.Size);
                        else
                            cmdText.AppendFormat("DECLARE @{0} {1};", item.ParameterName, item.SqlDbType);
                        cmdText.AppendLine();
                        // Single quotes are doubled so the value stays one literal. For example,
                        // O'Neil becomes 'O''Neil'.
                        cmdText.AppendFormat("SET @{0} = '{1}';", item.ParameterName, item.Value.ToString().Replace("'", "''"));
                        cmdText.AppendLine();
                        break;
                    case SqlDbType.DateTime:
                    case SqlDbType.SmallDateTime:
                        cmdText.AppendFormat("DECLARE @{0} DATETIME;", item.ParameterName);
                        cmdText.AppendLine();
                        // The date is written using the current culture's DateTime.ToString
                        // format. The server may read that format differently from the original
                        // value.
                        cmdText.AppendFormat("SET @{0} = '{1}';", item.ParameterName, item.Value);
                        cmdText.AppendLine();
                        break;
                    case SqlDbType.Bit:
                        cmdText.AppendFormat("DECLARE @{0} BIT;", item.ParameterName);
                        cmdText.AppendLine();
                        // Only a value whose text is "true", in any case, becomes 1. Anything
                        // else, including DBNull, becomes 0.
                        cmdText.AppendFormat("SET @{0} = {1};", item.ParameterName, item.Value.ToString().ToUpper() == "TRUE" ? 1 : 0);
                        cmdText.AppendLine();
                        break;
                    case SqlDbType.BigInt:
                    case SqlDbType.TinyInt:
                    case SqlDbType.SmallInt:
                    case SqlDbType.Int:
                    case SqlDbType.Money:
                    case SqlDbType.SmallMoney:
                    case SqlDbType.Real:
                    case SqlDbType.Float:
                        cmdText.AppendFormat("DECLARE @{0} {1};", item.ParameterName, item.SqlDbType);
                        cmdText.AppendLine();
                        cmdText.AppendFormat("SET @{0} = {1};", item.ParameterName, item.Value);
                        cmdText.AppendLine();
                        break;
                    case SqlDbType.Decimal:
                        cmdText.AppendFormat("DECLARE @{0} {1};", item.ParameterName, "decimal");
                        cmdText.AppendLine();
                        // The decimal is declared without precision or scale, which T-SQL treats
                        // as decimal(18,0). The script may therefore round values that have
                        // fractions.
                        cmdText.AppendFormat("SET @{0} = {1};", item.ParameterName, item.Value);
                        cmdText.AppendLine();
                        break;
                    case SqlDbType.Binary:
                        cmdText.AppendFormat("DECLARE @{0} {1};", item.ParameterName, "image");
                        cmdText.AppendLine();
                        cmdText.AppendFormat("SET @{0} = {1};", item.ParameterName, item.Value);
                        cmdText.AppendLine();
                        break;
                }
            }
            cmdText.Append("");
            if (cmd.CommandType == CommandType.StoredProcedure)
            {
                // The parameters are passed by position, in the order they were added to the
                // command.
                cmdText.Append("EXEC " + cmd.CommandText + " " + Variables);
            }
            else
                cmdText.Append(cmd.CommandText);

            return cmdText.ToString();
        }
    }
}
