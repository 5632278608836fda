using System;
using System.Linq;
using System.Text;
using SysLib;
using System.Data;
using System.Data.SqlClient;

namespace LordeVik
{
  public class ListFunc
  {
    /// <summary>
    /// Вставляет новую запись в таблицу базы данных. Вводить только объекты не null
    /// </summary>
    /// <param name="SqlTableName">Имя таблицы в Sql с указанием имени базы данных</param>
    /// <param name="newRow">Вставляемая запись</param>
    /// <param name="SysObj">Системный объект для доступа к данным</param>
    /// <param name="NonUpdateColumns">Список имен столбцов, которые не вставляются: line1;line2</param>
    /// <returns>Возвращает номер ошибки, если номер больше 0</returns>
    public static int inserRowInDataBase(string SqlTableName, DataRow newRow, SysObject SysObj, string NonUpdateColumns)
    {
      // Stays 1 when an SqlException is caught, which callers read as an error. Only SqlException
      // is caught; other exceptions reach the caller.
      int result = 1;
      try
      {
        // строка с именем отредактированных столбцов
        string strUpdateCaption = string.Empty;
        // Номер столбца, которыйй не будет редактироваться
        string[] nonColumns = NonUpdateColumns.Split(';');
        // Описание строки sql - комманда для процедуры вызова вставки строки
        string strSelectCmd = "INSERT INTO " + " dbo." + SqlTableName + " (";
        string strFieldsList = "";
        string strValuesList = "";
        // Получить описание типов столбцов таблицы
        DataTable TableFields = ListFunc.GetSqlTableFieldList(SysObj, SqlTableName);
        // Подготовить параментры для процедуры вставки 
        SqlCommand cmd = new SqlCommand();
        // Заполнить структуру данными 
        LordeVik.ListFunc.SetNotNullValue(ref newRow, TableFields);
        // Создать массив столбцов, которые могут содержать данные
        DataRow[] AllowRows = TableFields.Rows.Cast<DataRow>().ToArray();
        // Выполнить цикл по всем ячейкам строки строки
        for (int i = 0; i < newRow.Table.Columns.Count; i++)
        {
          strUpdateCaption = newRow.Table.Columns[i].ColumnName;
          bool fieldfilter = false;
          // Проверить, надо ли пропускать колонку редактирования
          for (int k = 0; !fieldfilter && k < nonColumns.Count(); k++)
          {
            if (strUpdateCaption.Equals(nonColumns[k]))
            {
              fieldfilter = true;
              break;
            }
          }

          if (!fieldfilter)
          {
            // Columns with no description in TableFields are left out of the command without
            // error. The name comparison is case-sensitive.
            DataRow selectedByName = AllowRows.FirstOrDefault(row => row["name"].ToString().Equals(strUpdateCaption));

            if (selectedByName != null)
            {
              string sqltype = selectedByName["type"].ToString().Trim();
              switch (sqltype)
              {
                // Даты
                case "smalldatetime":
                  {
                    if (newRow[strUpdateCaption] == System.DBNull.Value || newRow[strUpdateCaption] == null)
                    {
                      // This continue applies to the outer for loop, so a null date also skips the
                      // list appends below. The column is left out of the INSERT and the server
                      // fills it.
                      continue;
                    }
                    // The time part is dropped and only the date is stored.
                    DateTime dateValue = (DateTime)newRow[strUpdateCaption];
                    cmd.Parameters.Add("@" + strUpdateCaption, SqlDbType.SmallDateTime).Value = dateValue.Date;
                    break;
                  }

                case "datetime":
                  {
                    if (newRow[strUpdateCaption] == System.DBNull.Value || newRow[strUpdateCaption] == null)
                    {
                      continue;
                    }
                    cmd.Parameters.Add("@" + strUpdateCaption, SqlDbType.DateTime).Value = (DateTime)newRow[strUpdateCaption];
                    break;
                  }

                // Вещественный
                case "decimal":
                case "numeric":
                  {
                    cmd.Parameters.Add("@" + strUpdateCaption, SqlDbType.Decimal).Value = newRow[strUpdateCaption];
                    break;
                  }

                default:
                  {
                    // The value is sent as text for the server to convert. A null cell is sent as
                    // NULL.
                    cmd.Parameters.Add("@" + strUpdateCaption, ListFunc.GetSqlDBType(selectedByName["type"].ToString())).Value = newRow[strUpdateCaption] == System.DBNull.Value ? (object)System.DBNull.Value : newRow[strUpdateCaption].ToString();
                    break;
                  }
              }

              // Fields and values are appended in the same order, so the nth column pairs with the
              // nth parameter.
              strFieldsList = strFieldsList + (strFieldsList.Equals("") ? "" : ", ") + strUpdateCaption;
              strValuesList = strValuesList + (strValuesList.Equals("") ? "" : ", ") + "@" + strUpdateCaption;
            }
          }
        }
        // Сжать строки с названиями столбцов и их значениями
        strSelectCmd = strSelectCmd + strFieldsList;
        strSelectCmd = strSelectCmd + ") " + " VALUES (";
        strSelectCmd = strSelectCmd + strValuesList;
        strSelectCmd = strSelectCmd + ") ";
        cmd.CommandText = strSelectCmd;
        // записать записи удачно
        result = SysObj.ExecuteCommandSql(cmd);
      }
      catch (SqlException e)
      {
        SysObject.ErrorReportSqlExeption(e);
      }
      return result;
    }
    /// <summary>
    /// Перегрузка выше описанного метода Если возвращается ответ больше 0 есть ошибка
    /// </summary>
    /// <param name="SqlTableName"> Имя таблицы </param>
    /// <param name="newRow"> Table.DataRow </param>
    /// <param name="SysObj"> SysObj </param>
    public static int inserRowInDataBase(string SqlTableName, DataRow newRow, SysObject SysObj)
    {
      return inserRowInDataBase(SqlTableName, newRow, SysObj, "");
    }
    /// <summary>
    /// Редактировать значения в таблице, адресуясь по ключу
    /// </summary>
    public static int updateRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow, DataRow EditRow, SysObject SysObj, string NonUpdateColumns)
    {
      int result = 1;
      try
      {
        string strUpdateCaption = string.Empty;

        string strUpdateCmd = "UPDATE " + " dbo." + SqlTableName + " SET ";    // SET column1 = @column1, column2 = @column2, ...          
        string strCmd = "";
        // Номер столбца, которыйй не будет редактироваться
        string[] nonColumns = NonUpdateColumns.Split(';');

        // Получить описание типов столбцов таблицы
        DataTable TableFields = ListFunc.GetSqlTableFieldList(SysObj, SqlTableName);
        // Подготовить параментры для процедуры вставки 
        SqlCommand cmd = new SqlCommand();
        // Выполнить цикл по всем ячейкам строки строки
        for (int i = 0; i < EditRow.Table.Columns.Count; i++)
        {
          strUpdateCaption = EditRow.Table.Columns[i].ColumnName;

          bool fieldfilter = false;
          // Проверить, надо ли пропускать колонку редактирования
          for (int k = 0; !fieldfilter && k < nonColumns.Count(); k++)
          {
            if (strUpdateCaption.Equals(nonColumns[k]))
            {
              fieldfilter = true;
              break;
            }
          }

          if (!fieldfilter)
          {
            //поиск  в таблице информации о колонке
            DataRow[] selectedByName = TableFields.Select("name='" + strUpdateCaption + "'");

            // Сформировать параметр обновления записи
            int countSelectedByKey = selectedByName.Count();
            if (countSelectedByKey > 0)
            {
              // The SET entry is added before the type switch. Every described column not listed
              // in NonUpdateColumns is updated, key columns included.
              strCmd = strCmd + (strCmd.Equals("") ? "" : ", ") + strUpdateCaption + "=@" + strUpdateCaption;

              string sqltype = selectedByName[0]["type"].ToString().Trim();
              switch (sqltype)
              {
                case "smalldatetime":
                  {
                    cmd.Parameters.Add("@" + strUpdateCaption, SqlDbType.SmallDateTime).Value = EditRow[strUpdateCaption];
                    break;
                  }

                // Даты
                case "datetime":
                  {
                    // Unlike the insert, a DBNull date is kept in SET and written as NULL.
                    cmd.Parameters.Add("@" + strUpdateCaption, SqlDbType.DateTime, 8).Value = EditRow[strUpdateCaption] == System.DBNull.Value ? System.DBNull.Value : EditRow[strUpdateCaption];
                    break;
                  }

                case "decimal":
                case "numeric":
                  {
                    cmd.Parameters.Add("@" + strUpdateCaption, SqlDbType.Decimal).Value = EditRow[strUpdateCaption];
                    break;
                  }

                // Типизированные поля
                default:
                  {
                    cmd.Parameters.Add("@" + strUpdateCaption, ListFunc.GetSqlDBType(selectedByName[0]["type"].ToString())).Value = EditRow[strUpdateCaption] == System.DBNull.Value ? (object)System.DBNull.Value : EditRow[strUpdateCaption].ToString();
                    break;
                  }
              }
            }
          }
        }

        strUpdateCmd = strUpdateCmd + strCmd;

        // Keys are ';'-separated column names, and each becomes one AND term of the WHERE clause.
        string[] SqlKey = SqlTableKey.Split(';');

        // Добавить ключевые параметры
        strUpdateCmd = strUpdateCmd + " WHERE ";

        for (int i = 0; i < SqlKey.Count(); i++)
        {
          if (i > 0)
          {
            strUpdateCmd = strUpdateCmd + " AND ";
          }

          DataRow[] selectedByName = TableFields.Select("name='" + SqlKey[i] + "'");
          // Сформировать параметр обновления записи
          int countSelectedByKey = selectedByName.Count();
          if (countSelectedByKey > 0)
          {
            // Новый ключевой параметр 
            strUpdateCmd = strUpdateCmd + " " + SqlKey[i] + " = @" + SqlKey[i] + "_OLD";

            string sqltype = selectedByName[0]["type"].ToString().Trim();
            switch (sqltype)
            {
              case "smalldatetime":
                {
                  cmd.Parameters.Add("@" + SqlKey[i] + "_OLD", SqlDbType.SmallDateTime).Value = OldRow[SqlKey[i]];
                  break;
                }
              // Даты
              case "datetime":
                {
                  cmd.Parameters.Add("@" + SqlKey[i] + "_OLD", SqlDbType.DateTime, 8).Value = OldRow[SqlKey[i]] == System.DBNull.Value ? System.DBNull.Value : OldRow[SqlKey[i]];
                  break;
                }

              case "decimal":
              case "numeric":
                {
                  cmd.Parameters.Add("@" + SqlKey[i] + "_OLD", SqlDbType.Decimal).Value = OldRow[SqlKey[i]];
                  break;
                }

              // Типизированные поля
              default:
                {
                  cmd.Parameters.Add("@" + SqlKey[i] + "_OLD", ListFunc.GetSqlDBType(selectedByName[0]["type"].ToString())).Value = OldRow[SqlKey[i]];
                  break;
                }
            }
          }
        }

        cmd.CommandText = strUpdateCmd;

        result = SysObj.ExecuteCommandSql(cmd);
      }
      catch (SqlException e)
      {
        SysObject.ErrorReportSqlExeption(e);
      }

      return result;
    }
    /// <summary>
    /// Перегрузкааа выше описанного метода. Если ответ больше 0, это значит, что есть ошибка в запросе
    /// </summary>
    public static int updateRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow, DataRow editRow, SysObject SysObj)
    {
      return updateRowInDatabaseByKey(SqlTableName, SqlTableKey, OldRow, editRow, SysObj, "");
    }
    /// <summary>
    /// Удаляет запись из таблицы, адресуясь по ключу
    /// </summary>
    public static int deleteRowInDatabaseByKey(string SqlTableName, string SqlTableKey, DataRow OldRow, SysObject SysObj)
    {
      int result = 1;
      try
      {
        string strCmd = "";
        SqlCommand cmd = new SqlCommand();

        // Получить описание типов столбцов таблицы
        DataTable TableFields = ListFunc.GetSqlTableFieldList(SysObj, SqlTableName);

        string[] SqlKey = SqlTableKey.Split(';');

        strCmd = "DELETE FROM " + " dbo." + SqlTableName + " WHERE ";

        for (int i = 0; i < SqlKey.Count(); i++)
        {
          if (i > 0)
          {
            strCmd = strCmd + " AND ";
          }

          DataRow[] selectedByName = TableFields.Select("name='" + SqlKey[i] + "'");

          // Сформировать параметр обновления записи
          int countSelectedByKey = selectedByName.Count();
          if (countSelectedByKey > 0)
          {
            strCmd = strCmd + " " + SqlKey[i] + " = @" + SqlKey[i];

            string sqltype = selectedByName[0]["type"].ToString().Trim();
            switch (sqltype)
            {
              case "smalldatetime":
                {
                  cmd.Parameters.Add("@" + SqlKey[i], SqlDbType.SmallDateTime).Value = OldRow[SqlKey[i]];
                  break;
                }

              case "datetime":
                {
                  cmd.Parameters.Add("@" + SqlKey[i], SqlDbType.DateTime).Value = OldRow[SqlKey[i]];
                  break;
                }

              case "decimal":
              case "numeric":
                {
                  cmd.Parameters.Add("@" + SqlKey[i], SqlDbType.Decimal).Value = OldRow[SqlKey[i]];
                  break;
                }

              // Типизированные поля
              default:
                {
                  // Datetime keys have their own case above. Other types are typed by
                  // GetSqlDBType, and the value is sent as text.
                  cmd.Parameters.Add("@" + SqlKey[i], ListFunc.GetSqlDBType(selectedByName[0]["type"].ToString())).Value = OldRow[SqlKey[i]].ToString();
                  break;
                }
            }
          }
        }

        cmd.CommandText = strCmd;
        result = SysObj.ExecuteCommandSql(cmd);
      }
      catch (SqlException e)
      {
        SysObject.ErrorReportSqlExeption(e);
      }

      return result;
    }
    /// <summary>
    /// Определяет свойства колонок таблицы БД
    /// </summary>
    /// <param name="SysObj"></param>
    /// <returns>Описание колонок таблицы</returns>
    public static DataTable GetSqlTableFieldList(SysObject SysObj, string SqlTable)
    {
      string strCmd = "spReh_GetSqTableFields";
      SqlCommand cmd = new SqlCommand(strCmd);

      // The procedure takes the bare table name in upper case, e.g. "dbo.Orders" becomes "ORDERS".
      // Callers read the name, type and length columns of the result.
      SqlTable = SqlTable.Replace("dbo.", "").Replace("[dbo]", "");

      cmd.Parameters.Add("@TABLENAME", SqlDbType.VarChar).Value = SqlTable.ToUpper();

      DataTable TableFields = new DataTable();
      try
      {
        // Получить описание типов столбцов таблицы
        TableFields = SysObj.ExecuteSqlProcedure(cmd).Tables[0];
      }
      catch (SqlException e)
      {
        // On SqlException an empty table with no columns is returned.
        SysObject.ErrorReportSqlExeption(e);
      }
      return TableFields;
    }
    /// <summary>
    /// Переводит строковый тип в SQL значение
    /// </summary>
    /// <param name="StringSqlType">Строковое значение типа данных в столбце</param>
    /// <returns>Тип данных SQL</returns>
    public static SqlDbType GetSqlDBType(string StringSqlType)
    {
      // "datetime" is parsed as SmallDateTime. Other names parse case-insensitively, e.g.
      // "varchar" gives VarChar. A name with no SqlDbType member throws ArgumentException, which
      // the write methods do not catch.
      string converted = StringSqlType == "datetime" ? "smallDateTime" : StringSqlType;
      SqlDbType SqlType = (System.Data.SqlDbType)Enum.Parse(typeof(System.Data.SqlDbType), converted, true);

      return SqlType;
    }
    /// <summary>
    /// Возвращает последнее значение идентификационного поля (IDENTITY) в таблице
    /// </summary>
    /// <param name="SqlTableName">Имя таблицы</param>
    /// <param name="SysObj">Системный объект доступа к данным</param>
    public static int GetValueIdentityCurrent(string SqlTableName, SysObject SysObj)
    {
      int result;
      // идентификационный запрос к таблице
      string strCmd = "SELECT IDENT_CURRENT ( @TABLENAME )";
      // создать команду для запроса INDENITY
      SqlCommand cmd = new SqlCommand(strCmd);
      // инициализировать его значением Имени таблицы
      cmd.Parameters.Add("@TABLENAME", SqlDbType.VarChar).Value = SqlTableName;
      // создать набор данных для результата запроса
      DataTable TableReceiveData = new DataTable();
      try
      {
        // Выполнить процедуру. 
        TableReceiveData = SysObj.ExecuteSqlProcedure(cmd).Tables[0];
      }
      catch (SqlException e)
      {
        // Запись ошибки в отчетный файл
        SysObject.ErrorReportSqlExeption(e);
      }
      // IDENT_CURRENT returns a numeric value, which is read here through its text. It returns
      // NULL for an unknown table or one without an identity, and then Convert.ToInt32 throws
      // FormatException on the empty text. Values above Int32.MaxValue throw OverflowException.
      result = Convert.ToInt32(TableReceiveData.Rows[0][0].ToString());

      return result;
    }
    /// <summary>
    /// Определяет размер поля из таблицы
    /// </summary>
    /// <param name="TableFields">Таблица типов данных столбцов достоверного источника данных</param>
    /// <param name="ColumnName">Название колонки</param>
    public static int GetLengthColumn(DataTable TableFields, string ColumnName)
    {
      // Returns 0 when the column is not described. Otherwise it returns the length column, read
      // through its text.
      int result = 0;
      DataRow[] sr = TableFields.Select("name='" + ColumnName + "'");
      if (sr.Length == 0) return result;
      string sqltype = null;
      if ((sqltype = sr[0]["type"].ToString()) != null)
      {
        if (sqltype == "VARCHAR" || sqltype == "CHAR" || sqltype == "NVARCHAR")
        {
          result = Convert.ToInt32(sr[0]["length"].ToString());
        }
        else
        {
          result = Convert.ToInt32(sr[0]["length"].ToString());
        }
      }
      else
      {
        result = Convert.ToInt32(sr[0]["length"].ToString());
      }

      return result;
    }
    /// <summary>
    /// Заменяет null значения в таблицах Sql def значениями.
    /// </summary>
    /// <param name="drAlter">Запись, которая будет обработана по типам DataRow</param>
    /// <param name="ColumnInfo">Описание типов полей в записи</param>
    public static void SetNotNullValue(ref DataRow drAlter, DataTable ColumnInfo)
    {
      // Алфавитные данные
      string strCharType = "VARCHAR;CHAR;NVARCHAR";
      // Целочисленные данные
      string strIntegerType = "INT;TINYINT;DECIMAL;SMALLINT";

      try
      {
        for (int i = 0; i < drAlter.Table.Columns.Count; i++)
        {
          if (string.IsNullOrEmpty(drAlter[i].ToString()))
          {
            string strNameColumn = drAlter.Table.Columns[i].ColumnName;

            // Выделить строку из коллекции, которая описывает определенный тип данных
            var item = from allcolumns in ColumnInfo.AsEnumerable()
                       where allcolumns["name"].ToString().ToUpper().Equals(strNameColumn)
                       select allcolumns.Field<String>("type");

            // Если есть такая запись 
            if (item.Count<string>() > 0)
            {
              // Получить строку, которая описывает определенный тип данных
              string itemdata = item.First();

              // Алфавитные данные поля в созданной записи [Таблица DataTable] установить пустую строку
              if (strCharType.Split(';').Contains(itemdata))
              {
                // Строковое поле
                drAlter[i] = "";
              }
              else
              {
                // Если тип поля определяется типом цифровых данных
                bool claimInt = strIntegerType.Split(';').Contains(itemdata);
                if (claimInt)
                {
                  drAlter[i] = 0;
                }
                else
                {
                  drAlter[i] = System.DBNull.Value;
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        // Any exception, such as assigning "" to a non-string DataColumn, is reported here. It
        // ends the loop, leaving the cells before it already changed.
        SmErrorLib.ErrorLib.ReportUserError(e);
      }
    }
    /// <summary>
    /// Создаёт строку с данными sql-запроса
    /// </summary>
    /// <param name="cmd">Комманда</param>
    /// <returns>Строку для SQL запроса</returns>
    public static string SqlString(SqlCommand cmd)
    {
      // Builds a script for running the command by hand. It writes one DECLARE and SET per
      // parameter, then the command text or an EXEC of the procedure.
      StringBuilder sb = new StringBuilder();

      string storedProcCmdExec = "";
      foreach (SqlParameter parameter in cmd.Parameters)
      {
        if (cmd.CommandType == CommandType.StoredProcedure)
        {
          // Each parameter is passed by name to itself, e.g. "@Id=@Id", matching the variables
          // declared below.
          storedProcCmdExec = storedProcCmdExec + (storedProcCmdExec.Equals("") ? "" : ", ") + string.Format("{0}={0}", parameter.ParameterName);
        }

        // Parameters of types not listed here, e.g. Date or UniqueIdentifier, get no DECLARE,
        // though a stored procedure call still names them.
        switch (parameter.SqlDbType)
        {
          case SqlDbType.Char:
          case SqlDbType.NChar:
          case SqlDbType.NVarChar:
          case SqlDbType.VarChar:
            if (parameter.Size > 0)
            {
              sb.AppendFormat("DECLARE {0} {1}({2})", parameter.ParameterName, parameter.SqlDbType, parameter.Size);
            }
            else
            {
              sb.AppendFormat("DECLARE {0} {1}", parameter.ParameterName, parameter.SqlDbType);
            }
            sb.AppendLine();
            // Single quotes are doubled so the text stays a valid literal, e.g. it's becomes
            // 'it''s'.
            sb.AppendFormat("SET {0}='{1}'", parameter.ParameterName, parameter.SqlValue.ToString().Replace("'", "''"));
            sb.AppendLine();
            break;
          case SqlDbType.DateTime:
          case SqlDbType.SmallDateTime:
            sb.AppendFormat("DECLARE {0} DateTime", parameter.ParameterName);
            sb.AppendLine();
            // Both date types are declared DateTime, and the value text follows the current
            // culture's date format.
            sb.AppendFormat("SET {0}='{1}'", parameter.ParameterName, parameter.SqlValue);
            sb.AppendLine();
            break;
          case SqlDbType.Bit:
            sb.AppendFormat("DECLARE {0} Bit", parameter.ParameterName);
            sb.AppendLine();
            // SqlValue text "True" gives 1. Anything else, including Null, gives 0.
            sb.AppendFormat("SET {0}={1}", parameter.ParameterName, parameter.SqlValue.ToString().Trim().Equals("True") ? 1 : 0);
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
            sb.AppendFormat("DECLARE {0} {1}", parameter.ParameterName, parameter.SqlDbType);
            sb.AppendLine();
            sb.AppendFormat("SET {0}={1}", parameter.ParameterName, parameter.SqlValue);
            sb.AppendLine();
            break;
          case SqlDbType.Decimal:
            // Declared as Decimal(10, 3) whatever the parameter's precision and scale.
            sb.AppendFormat("DECLARE {0} {1}", parameter.ParameterName, "Decimal(10, 3)");
            sb.AppendLine();
            sb.AppendFormat("SET {0}={1}", parameter.ParameterName, parameter.SqlValue);
            sb.AppendLine();
            break;
          case SqlDbType.Binary:
            sb.AppendFormat("DECLARE {0} {1}", parameter.ParameterName, "Binary(8)");
            sb.AppendLine();
            sb.AppendFormat("SET {0}={1}", parameter.ParameterName, parameter.SqlValue);
            sb.AppendLine();
            break;
        }
      }

      sb.AppendLine("");

      if (cmd.CommandType == CommandType.StoredProcedure)
      {
        sb.AppendLine("EXEC " + cmd.CommandText + " " + storedProcCmdExec);
      }
      else
      {
        sb.AppendLine(cmd.CommandText);
      }
      return sb.ToString();
    }
  }
}
