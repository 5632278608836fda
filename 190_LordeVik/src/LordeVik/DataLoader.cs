/*
 * Converts SqlDataReader results into DataTable and DataSet objects, and fetches a single row by
 * key. LoadDataTableStruct builds only the column layout of the current result from its schema
 * table. DataReaderToDataSet walks every result set and adds one filled table per set.
 * GetSqlFieldValue builds a SELECT, runs it through SysObject.GetSqlDataSet, and returns the first
 * row of the first table or null. Its four-argument overload selects all columns.
 */
using Sm;
using System;
using System.Data;
using System.Data.SqlClient;
using SysLib;
using System.ComponentModel;
namespace LordeVik
{
    public class DataLoader
    {
        public delegate void LoadFinish(object sender, EventArgs e);
        public event LoadFinish FinishEvent;

        private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// Reads no rows: each column takes its name and CLR type from the ColumnName and DataType
        /// schema rows, so the table stays empty when a schema exists.
        /// </summary>
        public static DataTable LoadDataTableStruct(SqlDataReader reader)
        {
            DataTable dt = reader.GetSchemaTable();
            DataTable temp = new DataTable();
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string columnName = (string)dt.Rows[i]["ColumnName"];
                    var column = new DataColumn(columnName, (Type)dt.Rows[i]["DataType"]);
                    temp.Columns.Add(column);
                }
            }

            else
            {
                // With no schema, a single ERROR column holds the reader's first field value in
                // one row.
                DataColumn column;
                column = new DataColumn("ERROR");
                temp.Columns.Add(column);
                DataRow row = temp.NewRow();
                row.SetField(0, reader.GetValue(0));
                temp.Rows.Add(row);
            }
            return temp;
        }

        public static DataSet DataReaderToDataSet(SqlDataReader reader)
        {
            DataSet dataSettemp = new DataSet();

            // A do-while handles the current result set before NextResult advances, so each set
            // becomes its own table, in order.
            do
            {
                DataTable dt = reader.GetSchemaTable();
                DataTable temp = new DataTable();
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string columnName = (string)dt.Rows[i]["ColumnName"];
                        var column = new DataColumn(columnName, (Type)dt.Rows[i]["DataType"]);
                        temp.Columns.Add(column);
                    }

                    // The table is added before it is filled; the rows read afterwards still
                    // belong to that same table object.
                    dataSettemp.Tables.Add(temp);
                    while (reader.Read())
                    {
                        DataRow row = temp.NewRow();
                        // Values are copied by ordinal, which matches the columns because they
                        // were created in schema order.
                        for (int p = 0; p < reader.FieldCount; p++)
                        {
                            row.SetField(p, reader.GetValue(p));
                        }
                        temp.Rows.Add(row);
                    }
                }

                else
                {
                    // With no schema, a one-column Message table holding the first field value
                    // stands in for the result set.
                    DataColumn column;
                    column = new DataColumn("Message");
                    temp.Columns.Add(column);
                    dataSettemp.Tables.Add(temp);

                    DataRow row = temp.NewRow();
                    row.SetField(0, reader.GetValue(0));
                    temp.Rows.Add(row);
                }
            }
            while (reader.NextResult()); //if there is another Table continue with the while loop

            return dataSettemp;
        }

        public static DataRow GetSqlFieldValue(SysObject SysObj, string SqlTable, string Fields, string PrimaryKey,
            string sValue)
        {
            var SqlCommand = new SqlCommand();
            var dt = new DataTable();
            // Fields is appended directly after SELECT, so it must begin with a space. Only sValue
            // is passed as a parameter; the table, fields and key are inserted as text.
            var SqlStatement = "SELECT" + Fields + " FROM " + SqlTable + " WHERE " + PrimaryKey + " = @Value";

            SqlCommand.CommandText = SqlStatement;
            SqlCommand.Parameters.Add("@Value", SqlDbType.NChar).Value = sValue;

            try
            {
                // After a caught SqlException, dt is still the empty table created above, so the
                // method returns null, just as it does when there is no match.
                dt = SysObj.GetSqlDataSet(SqlCommand).Tables[0];
            }

            catch (SqlException e)
            {
                SmErrorLib.ErrorLog.CatchMessage(e);
            }

            if (dt.Rows.Count == 0)
            {
                return null;
            }

            else
            {
                // Only the first row is returned, even when several rows match.
                return dt.Rows[0];
            }

        }

        public static DataRow GetSqlFieldValue(SysObject SysObj, string SqlTable, string PrimaryKey, string sValue)
        {
            // " * " supplies the leading space Fields needs, giving "SELECT * FROM ...".
            return GetSqlFieldValue(SysObj, SqlTable, " * ", PrimaryKey, sValue);
        }

    }
}
