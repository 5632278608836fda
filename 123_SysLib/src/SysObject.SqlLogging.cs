/*
 * Turns database commands into readable text for logging and checks bulk-copy data before it is
 * written. One SqlString overload rebuilds a parameterised SqlCommand as a runnable T-SQL script
 * of Declare/Set lines followed by the EXEC or command text. The other overload compares the
 * longest string value in each mapped column of a DataTable with the destination column lengths,
 * read through ExecSqlDataSet. AddUserLog sends one user action through ExecSql and reports any
 * failure in a message box rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace SysLib
{
    public partial class SysObject : System.MarshalByRefObject, IDisposable
    {

        /// <summary>
        /// 將SQLCommand語法轉換成字串
        /// </summary>
        public string SqlString(SqlCommand cmd)
        {
            StringBuilder sb = new StringBuilder();
            // Collects the parameter names that follow EXEC at the end; it only grows for
            // stored-procedure commands.
            string sProc = "";
            foreach (SqlParameter item in cmd.Parameters)
            {
                #region Create Exec String
                if (cmd.CommandType == CommandType.StoredProcedure)
                {
                    sProc += (sProc.Equals("") ? " " : "");
                    sProc += " " + item.ParameterName;
                }
                #endregion

                #region Run
                // Parameters whose type has no case below still join the EXEC name list but get no
                // Declare or Set line.
                switch (item.SqlDbType)
                {
                    //Char:
                    case SqlDbType.Char:
                    case SqlDbType.NChar:
                        // A positive Size adds a length, e.g. Size 10 on a Char parameter gives
                        // "Declare @code Char(10)"; Size 0 leaves the type bare.
                        if (item.Size > 0)
                        {
                            sb.AppendFormat("Declare {0} {1}({2})", item.ParameterName, item.SqlDbType, item.Size);
                        }
                        else
                        {
                            sb.AppendFormat("Declare {0} {1}", item.ParameterName, item.SqlDbType);
                        }

                        sb.AppendLine();

                        // Single quotes are doubled so the literal stays valid, e.g. O'Brien
                        // becomes 'O''Brien'; a null value becomes an empty literal ''.
                        sb.AppendFormat("Set {0}='{1}'", item.ParameterName, item.Value == null ? "" : item.Value.ToString().Replace("'", "''"));
                        sb.AppendLine();
                        break;
                    //Varchar:
                    case SqlDbType.NVarChar:
                    case SqlDbType.VarChar:


                        if (item.Size > 0)
                        {
                            sb.AppendFormat("Declare {0} {1}({2})", item.ParameterName, item.SqlDbType, item.Size);
                        }
                        else
                            sb.AppendFormat("Declare {0} {1}", item.ParameterName, item.SqlDbType);

                        sb.AppendLine();

                        sb.AppendFormat("Set {0}='{1}'", item.ParameterName, item.Value == null ? "" : item.Value.ToString().Replace("'", "''"));

                        sb.AppendLine();
                        break;
                    //DateTime:
                    case SqlDbType.DateTime:
                    case SqlDbType.SmallDateTime:
                        sb.AppendFormat("Declare {0} datetime", item.ParameterName);
                        sb.AppendLine();

                        // Only a real, non-default date is quoted; null, DBNull or
                        // DateTime.MinValue fall to the unquoted branch below.
                        if (item.Value != null && item.Value != DBNull.Value && (DateTime)item.Value != new DateTime())
                        {
                            sb.AppendFormat("Set {0}='{1}'", item.ParameterName, item.Value);
                        }
                        else
                        {
                            sb.AppendFormat("Set {0}={1}", item.ParameterName, item.Value);
                        }
                        sb.AppendLine();

                        break;


                    // bit ::
                    case SqlDbType.Bit:
                        sb.AppendFormat("Declare {0} BIT", item.ParameterName);
                        sb.AppendLine();

                        // Writes 1 only when the value's text, lowercased, is "true" (a bool true
                        // prints "True"), and 0 for anything else.
                        sb.AppendFormat("Set {0}={1}", item.ParameterName, (item.Value.ToString().ToLower() == "true") ? 1 : 0);
                        sb.AppendLine();
                        break;

                    //Int:
                    case SqlDbType.BigInt:
                    case SqlDbType.Float:
                    case SqlDbType.Int:
                    case SqlDbType.Money:
                    case SqlDbType.Real:
                    case SqlDbType.SmallInt:
                    case SqlDbType.SmallMoney:
                    case SqlDbType.TinyInt:
                        // Numeric values are written without quotes, using the enum name as the
                        // SQL type, e.g. "Declare @qty Int" then "Set @qty=5".
                        sb.AppendFormat("Declare {0} {1}", item.ParameterName, item.SqlDbType);
                        sb.AppendLine();

                        sb.AppendFormat("Set {0}={1}", item.ParameterName, item.Value);
                        sb.AppendLine();
                        break;

                    case SqlDbType.Decimal:
                        // Decimal is always declared as (16,3), whatever precision the parameter
                        // carries.
                        sb.AppendFormat("Declare {0} {1}(16,3)", item.ParameterName, item.SqlDbType.ToString());
                        sb.AppendLine();

                        // Null, DBNull or a value with empty text is written as 0 so the Set line
                        // stays a valid assignment.
                        sb.AppendFormat("Set {0}={1}", item.ParameterName, (item.Value == null || item.Value == DBNull.Value || String.IsNullOrEmpty(item.Value.ToString())) ? "0" : item.Value);
                        sb.AppendLine();
                        break;

                    case SqlDbType.Binary:
                        sb.AppendFormat("Declare {0} {1}(50)", item.ParameterName, item.SqlDbType.ToString());
                        sb.AppendLine();

                        sb.AppendFormat("Set {0}={1}", item.ParameterName, item.Value);
                        sb.AppendLine();
                        break;
                }
                #endregion
            }

            // A blank line separates the declarations from the statement that uses them.
            sb.AppendLine("");

            if (cmd.CommandType == CommandType.StoredProcedure)
                sb.AppendLine("EXEC " + cmd.CommandText + " " + sProc);  //寫入sql，便於分析sql使用
            else
            {
                sb.AppendLine(cmd.CommandText);
            }

            return sb.ToString();
        }

        public string SqlString(DataTable tbClient, SqlBulkCopy BulkCmd)
        {
            string msg = string.Empty;
            // The message starts with the destination table name; every later finding is appended
            // on its own line.
            msg = string.Format("將資料 Bulk 至 {0} {1}", BulkCmd.DestinationTableName, System.Environment.NewLine);

            #region 檢查有無資料
            // With no columns or no rows there is nothing to check, so only the heading and a "no
            // results" note are returned.
            if (tbClient.Columns.Count <= 0 || tbClient.Rows.Count <= 0)
            {
                msg += "未收到任何結果！" + System.Environment.NewLine;
                return msg;
            }
            #endregion

            int ii = 0;
            // Only source columns named in the bulk copy's column mappings are checked below;
            // unmapped columns are skipped.
            List<string> oriNamelist = new List<string>();
            for (ii = 0; ii < BulkCmd.ColumnMappings.Count; ii++)
                oriNamelist.Add(Convert.ToString(BulkCmd.ColumnMappings[ii].SourceColumn));

            try
            {
                // Reads the destination table's column names and lengths from syscolumns, in
                // column order.
                SqlCommand Rdcmd = new SqlCommand("Select name, length as Length from syscolumns where id = object_id(@DataBase) order by colid");
                Rdcmd.Parameters.Add("@DataBase", SqlDbType.NVarChar).Value = BulkCmd.DestinationTableName;

                DataTable tbDes = this.ExecSqlDataSet(Rdcmd).Tables[0];

                tbDes.Columns.Add("Remark", typeof(string));

                // Stays true while no mismatch is found; it decides whether the "validated" line
                // is added at the end.
                bool bDataErr = true;
                for (ii = 0; ii < tbClient.Columns.Count; ii++)
                {
                    string colName = Convert.ToString(tbClient.Columns[ii]);
                    if (oriNamelist.Contains(colName))
                    {
                        if (tbClient.Columns[colName].DataType == typeof(string) || tbClient.Columns[colName].DataType == typeof(char))  //再檢查型態若是字串類型
                        {
                            // Length is measured on each value's text, so DBNull counts as 0, e.g.
                            // values "ab" and "abcd" give maxLen 4.
                            int maxLen = tbClient.AsEnumerable().Max(row => row[colName].ToString().Length);
                            int index = tbDes.Columns.IndexOf(colName);
                            // A column missing from the destination, or a longest value over the
                            // stored length, adds a mismatch line, e.g. maxLen 12 against Length
                            // 10.
                            if (index < 0 || maxLen > Convert.ToByte(tbDes.Rows[index]["Length"]))
                            {
                                bDataErr = false;
                                msg += string.Format(@"資料[欄位:{0}, 最大長度:{1} <> 目的資料{0}長度:{2}] 不符合！{3}", colName, maxLen,
                                    tbDes.Columns.IndexOf(colName), System.Environment.NewLine);
                            }
                        }
                    }
                }

                if (bDataErr)
                    msg += "資料驗証正確！" + System.Environment.NewLine;
            }
            catch (Exception ex)
            {
                // Errors go to a message box together with the column reached, and the message
                // built so far is still returned.
                MessageBox.Show(ex + System.Environment.NewLine + Convert.ToString(tbClient.Columns[ii]));
            }

            return msg;
        }

        /// <summary>
        /// 將AddUserLog 起來，避免finally引起的兩次寫入異常
        /// </summary>
        public void AddUserLog(string User_name, string Menu_id, string Action)
        {
            try
            {
                // Passes the user name, menu id and action as Char parameters and runs them
                // through ExecSql.
                SqlCommand cmd = new SqlCommand("[IMOS_PLMO_ADD_USER_LOG]");
                cmd.Parameters.Add("@User_name", SqlDbType.Char).Value = User_name;
                cmd.Parameters.Add("@Menu_id", SqlDbType.Char).Value = Menu_id;
                cmd.Parameters.Add("@Action", SqlDbType.Char).Value = Action;
                this.ExecSql(cmd);
            }
            catch (Exception ex)
            {
                // Failures are shown to the user and not rethrown, so a logging error does not
                // stop the caller.
                MessageBoxResult message = MessageBox.Show(ex.ToString());
            }
        }


        public string[] GetId()
        {
            return MyClientSponsor.LoadSettingLines();
        }

        public int GetCurrentId(int count)
        {
            return SmEncrypt.SafeModulo(count);
        }



    }
}
