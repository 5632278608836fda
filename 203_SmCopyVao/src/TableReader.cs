/*
 * Runs a SqlCommand on a connection opened in the constructor and copies its result sets into
 * DataTables. Read converts the current result set, ReadNext first moves to the next one, and
 * Close closes the connection and disposes the reader. The expected order is construct, Read,
 * ReadNext until it returns null, then Close. The connection string comes from
 * GetConnectionString, which appends a timeout when none is present. ColumnNameCollection joins
 * column names into semicolon-separated strings, including a "[name]=[name]" mapping form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows;

namespace SmCopyVao
{
    using JalroTra;

    class ColumnNameCollection : List<string>
    {
        public override string ToString()
        {
            // Each name gets a leading ";", and Substring(1) drops the first one, so ["A","B"]
            // becomes ";A;B" and then "A;B".
            if (Count==0)return "";
            string s = "";
            foreach (string c in ToArray()) s += ";" + c;
            return s.Substring(1);
        }

        public string ToMapingColumn()
        {
            if (Count == 0) return "";
            string s = "";
            // Names are trimmed here but not in ToString, so "A " becomes "[A]=[A]".
            foreach (string c in ToArray()) s += string.Format(";[{0}]=[{0}]", c.Trim());
            return s.Substring(1);
        }

        public static ColumnNameCollection CreateFromDataColumn(DataColumnCollection columns)
        {
            var r = new ColumnNameCollection();
            foreach (DataColumn c in columns)
                r.Add(c.ColumnName);
            return r;
        }
    }

    public class TableReader
    {
        private SqlDataReader DataReader = null;
        private SqlConnection Connection = null;

        public TableReader(SqlCommand cmd)
        {
            Connection = new SqlConnection(GetConnectionString());
            Connection.Open();
            cmd.Connection = Connection;
            DataReader = cmd.ExecuteReader();
        }

        public DataTable Read()
        {
            DataTable tbSchema = DataReader.GetSchemaTable();
            DataTable tbData = null;

            tbData = new DataTable();
            tbSchema = DataReader.GetSchemaTable();

            // A null schema means the reader has no columns to copy, so the caller gets null
            // instead of a table.
            if (tbSchema == null) return null;

            //添加列
            foreach (DataRow schemaRow in tbSchema.Rows)
            {
                // The first schema column holds the column name, and the CLR type is resolved from
                // the full name stored in DataType.
                tbData.Columns.Add(schemaRow[0].ToString(), System.Type.GetType(schemaRow["DataType"].ToString()));
            }

            //逐条读取数据库内容并添加到新的DataTable对象
            object[] values = tbData.NewRow().ItemArray;

            while (DataReader.Read())
            {
                DataReader.GetValues(values);
                tbData.Rows.Add(values);
            }

            return tbData;
        }

        public DataTable ReadNext()
        {
            // Returns null once no result sets remain, which ends a caller's ReadNext loop.
            if (!DataReader.NextResult()) return null;

            DataTable tbData = new DataTable();

            DataTable tbSchema = DataReader.GetSchemaTable();

            if (tbSchema==null) return null;
            
            //添加列
            foreach (DataRow schemaRow in tbSchema.Rows)
            {
                tbData.Columns.Add(schemaRow[0].ToString(), System.Type.GetType(schemaRow["DataType"].ToString()));
            }

            //逐条读取数据库内容并添加到新的DataTable对象
            object[] values = tbData.NewRow().ItemArray;

            while (DataReader.Read())
            {
                DataReader.GetValues(values);
                tbData.Rows.Add(values);
            }

            return tbData;
        }


        public void Close()
        {
            // Returns without doing anything when no connection was created.
            if (Connection == null) return;
            Connection.Close();
            DataReader.Dispose();
        }

        public static string GetConnectionString()
        {
            string s = "";
            System.Data.DataSet set = new System.Data.DataSet();
            try
            {
                s = StartupBase.SysObj.M_ConnectString;
                // The check is case-insensitive, so a string already holding "Timeout" in any
                // casing is left unchanged.
                if (!s.ToUpper().Contains("TIMEOUT")) s += ";Connect Timeout=6000";
            }
            catch (Exception e1)
            {
                // Any failure reading the configured string is logged to the log file and produces
                // an empty connection string.
                File.AppendAllText(StartUp.logFile, string.Format("Error on GetConnectionString: {0}", e1.Message));
                return "";
            }
            return s;
        }
    }
}
