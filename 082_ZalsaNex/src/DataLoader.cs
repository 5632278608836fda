using System;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using DalnoLio;
using SmErrorLib;

namespace ZalsaNex
{
    public class DataLoader
    {
        private BackgroundWorker bw = new BackgroundWorker();
        public event LoadFinish FinishEvent;

        public delegate void LoadFinish(object sender, EventArgs e);

        public DataLoader()
        {

        }

        /// <summary>
        /// Builds the column layout of the current result without reading any rows.
        /// </summary>
        public static DataTable LoadDataTableStruct(SqlDataReader reader)
        {
            DataTable dtSchema = reader.GetSchemaTable();
            DataTable returnTable = new DataTable();
            if (dtSchema != null)
            {
                // Our return DataTable will use the ColumnName as the name for its columns, and DataType as the data type for each column

                // Loop through the schema table rows - each row represents one column for our DataTable
                for (int ColumnCounter = 0; ColumnCounter < dtSchema.Rows.Count; ++ColumnCounter)
                {
                    // Grab the current row
                    DataRow schemaRow = dtSchema.Rows[ColumnCounter];

                    // Grab the column name (from the "ColumnName" field in the schema row)
                    string columnName = (string)schemaRow["ColumnName"];

                    // Create a new column (we'll add this to our DataTable later)
                    DataColumn newColumn = new DataColumn(columnName, (Type)schemaRow["DataType"]);

                    // Add the new column to our DataTable
                    returnTable.Columns.Add(newColumn);
                }
            }
            else
            {
                // A result with no columns, such as an UPDATE, gets one untyped "RowsAffected"
                // column holding the reader's affected-row count.
                DataColumn newColumn = new DataColumn("RowsAffected");
                returnTable.Columns.Add(newColumn);
                DataRow newrow = returnTable.NewRow();
                // The untyped column defaults to string, so a count of 3 is stored as "3".
                newrow[0] = reader.RecordsAffected;
                returnTable.Rows.Add(newrow);
            }
           
           
            // Return the new DataTable
            return returnTable;
        }

        /// <summary>
        /// Every result set becomes one table in reader order, so Tables[0] is the first result.
        /// </summary>
        public static DataSet DataReaderToDataSet(SqlDataReader reader)
        {
            DataSet ds = new DataSet();
            
            // Loop through the collection of result sets
            do
            {
                // Create a place to store the schema for this table
                DataTable dtSchema = reader.GetSchemaTable();
                DataTable returnTable = new DataTable();
                // Column names come straight from the schema, so two result columns with the same
                // name make Columns.Add throw.
                if (dtSchema != null)
                {
                    // Our return DataTable will use the ColumnName as the name for its columns, and DataType as the data type for each column

                    // Loop through the schema table rows - each row represents one column for our DataTable
                    for (int ColumnCounter = 0; ColumnCounter < dtSchema.Rows.Count; ++ColumnCounter)
                    {
                        // Grab the current row
                        DataRow schemaRow = dtSchema.Rows[ColumnCounter];

                        // Grab the column name (from the "ColumnName" field in the schema row)
                        string columnName = (string)schemaRow["ColumnName"];

                        // Create a new column (we'll add this to our DataTable later)
                        DataColumn newColumn = new DataColumn(columnName, (Type)schemaRow["DataType"]);

                        // Add the new column to our DataTable
                        returnTable.Columns.Add(newColumn);
                    }

                    ds.Tables.Add(returnTable);


                    // Loop through the data for the result set
                    while (reader.Read())
                    {
                        // Grab each piece of data in this row
                        DataRow newrow = returnTable.NewRow();
                        // Reader field i matches the i-th schema row, so values land in the column
                        // created for it.
                        for (int i = 0; i < reader.FieldCount; i++)
                            newrow[i] = reader.GetValue(i);

                        // Add this row to our DataTable
                        returnTable.Rows.Add(newrow);
                    }
                }
                else
                {
                    // Statements with no result columns still add a table, which keeps later
                    // tables in step with their result sets.
                    DataColumn newColumn = new DataColumn("RowsAffected");
                    returnTable.Columns.Add(newColumn);
                    ds.Tables.Add(returnTable);
                    DataRow newrow = returnTable.NewRow();
                    newrow[0] = reader.RecordsAffected;
                    returnTable.Rows.Add(newrow);
                }

                // Continue loop until we have emptied the collection of result sets
            } while (reader.NextResult());
            return ds;
        }

        /// <summary>
        /// Table, field list and key are inserted as SQL text; only the key value is sent as a
        /// parameter.
        /// </summary>
        public static DataRow GetSqlFieldValue(String SqlTable, String Fields, String PrimaryKey, String sValue)
        {
            SqlCommand cmd = new SqlCommand();
            DataTable tbl = new DataTable();
            String sSQL = "select " + Fields + " from " + SqlTable + " where " + PrimaryKey + " = @value";
            cmd.CommandText = sSQL;
            cmd.Parameters.Add("@value", SqlDbType.NChar).Value = sValue;
            try
            {
                // On a SqlException tbl stays the empty table, so a failed query also returns null
                // below.
                tbl = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException e)
            {
                ErrorLog.CatchMessage(e);
            }
            // Only the first matching row is returned; further matches are ignored.
            if (tbl.Rows.Count == 0) return null;
            else return tbl.Rows[0];
        }

        public static DataRow GetSqlFieldValue(String SqlTable, String PrimaryKey, String sValue)
        {
            // "*" selects every column of the table.
            return GetSqlFieldValue(SqlTable, "*", PrimaryKey, sValue);
        }

   }
}
